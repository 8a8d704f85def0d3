using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;

namespace LogCollectorTool
{
    public class IMSLibWrapper
    {
        /*the loggin mechanism in IMS lib does not allow user to specify a file
        The DLL creates a log file itself - typically alonside the dll
        IMSLib.log*/
        private MainWindow.Logger messageLogger = new MainWindow.Logger();

        private string token = "_noval";

        private MainWindow.LCT_STATUS? cbStatus = null;

        // Kept in a field, as native code calls it after the fetch call returns.
        private HTTPCallbackFn cbfn;

        #region GlobalVaraiblesForCB
        public string getToken()
        {
            while (token.Equals("_noval")) { Thread.Sleep(10); }
            return token;
        }
        public MainWindow.LCT_STATUS? getStatusForCB()
        {
            while(cbStatus == null){ Thread.Sleep(10); }
            return cbStatus;
        }
        #endregion
        public static class IMSConsts 
        {
            public static void changeIMSVaraibles()
            {
                client_id = "YOUR_CLIENT_ID";
                client_secret = "YOUR_CLIENT_SECRET";
                ims_url = "https://ims-prod07.adobelogin.com";
                device_id = "YOUR_DEVICE_ID";
                ims_uri = "ims-prod07.adobelogin.com";
                client_context = "lct_prod_v4";
            }

            //Values for producton environment
            public static string client_id = "YOUR_CLIENT_ID";
            public static string client_secret = "YOUR_CLIENT_SECRET";
            public static string ims_url = "https://ims-prod07.adobelogin.com";
            public static string device_id = "YOUR_DEVICE_ID";

            //Variables for IMS_REF
            public static string ims_uri = "ims-prod07.adobelogin.com";
            public static string client_context = "lct_prod_v4";
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr IMS_createRefEx([MarshalAs(UnmanagedType.LPStr)] string inClientContext, [MarshalAs(UnmanagedType.LPStr)] string inIMSEndpoint);

        public class IMSRef
        {
            //This subclass is just for understanding.
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int IMS_releaseRef(IntPtr imsRef);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IMS_STATUS IMS_registerClientToGroup(IntPtr inRef, [MarshalAs(UnmanagedType.LPStr)] string inClientId, IMS_Buddy_Group groupId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IMS_STATUS IMS_deregisterClientToGroup(IntPtr inRef, [MarshalAs(UnmanagedType.LPStr)] string inClientId, IMS_Buddy_Group groupId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IMS_STATUS IMS_fetchDefaultUserInfoForClientId(IntPtr inRef, [MarshalAs(UnmanagedType.LPStr)] string inClientId, ref IntPtr outUserData);

        public enum IMS_Buddy_Group{ IMS_BUDDY_GROUP_AAM = 0 , IMS_MAX_GROUP_ID}
        public enum IMS_Data_Type { IMS_TYPE_ACCOUNTS = 0 , IMS_TYPE_PROXY_DATA = IMS_TYPE_ACCOUNTS + 1, IMS_TYPE_DEVICE_ID = IMS_TYPE_PROXY_DATA + 1, IMS_TYPE_DEFAULT_USER_DATA = IMS_TYPE_DEVICE_ID + 1, IMS_TYPE_UNKNOWN_DATA = 0xFFFF };

        public enum IMS_STATUS
        {
            IMS_SUCCESS = 0,						          // Seccessful IMS call.
                                                              // General codes.	
            IMS_ERROR_FAILURE = 1,					          // An error has occured.
            IMS_ERROR_INVALID_ARGUMENTS = 2,                  // Invalid input.
            IMS_ERROR_CANCEL = 20,                            // Cancelled by User (Cancel button or Sign-out).
            IMS_ERROR_TIMEOUT = 21,                           // Network timeout.
            IMS_ERROR_HTTPFAILURE = 22,                       // Various HTTP failures, see the error text for more details.
            IMS_ERROR_SSLFAILURE = 23,                        // SSL Certificate validation failure, caused by using IMS_OPTION_CLIENT_CERT_INFO in IMS_createRef() and IMS_createRefEx().
            IMS_ERROR_AUTH_PROXY_REQUIRED = 24,               // IMS was unable to connect to the back-end directly and a HTTP proxy authentication info is required.
                                                              // Use IMS_setProxyInfo() to update the proxy authentication info and call IMS_fetchAccessToken() again.
            IMS_ERROR_AUTH_PROXY_FAILED = 25,                 // IMS was unable to connect to the back-end through the proxy. The authentication info provided is invalid or insufficient.
                                                              // Use IMS_setProxyInfo() to update the proxy authentication info and call IMS_fetchAccessToken() again.
            IMS_ERROR_IN_ACCESS_IDP = 26,                     // IMS was trying to access IDP. Failed in this process. Caller should check for internet connection etc.
            IMS_ERROR_ANOTHER_REQUEST_IN_PROCESS = 40,        // Cannot proceed with requested operation as another similar operation is in progress.

            // Client's user data management. 
            IMS_ERROR_IN_READ_USER_DATA = 60,                 // Failed to read client's user data.
            IMS_ERROR_IN_SAVE_USER_DATA = 61,                 // Falled to save client's user data.
            IMS_ERROR_IN_REMOVE_USER_DATA = 62,               // Failed to delete client's user data.
            IMS_ERROR_USER_DATA_NOT_PRESENT = 63,             // Client's user data was not found.

            // Device token management.
            IMS_ERROR_IN_READ_DEVICE_TOKEN = 64,              // Failed to read device token record.
            IMS_ERROR_IN_SAVE_DEVICE_TOKEN = 65,              // Failed to save device token record.
            IMS_ERROR_IN_REMOVE_DEVICE_TOKEN = 66,            // Failed to delete device token record.
            IMS_ERROR_DEVICE_TOKEN_NOT_PRESENT = 67,          // Device token record was not found.
            IMS_ERROR_INVALID_DEVICE_TOKEN = 68,              // Invalid device token. Need to invoke fetchAccessToken() or getAuthorization().

            // User records for Clients.
            IMS_ERROR_CLIENTID_NOT_PRESENT = 69,              // Client data record was not found.
            IMS_ERROR_IN_FETCH_USER_ACCOUNTS = 70,            // Failed to fetch user records for client-id.
            IMS_ERROR_IN_SAVE_USER_FOR_CLIENTID = 71,         // Failed to save user records for client-id.
            IMS_ERROR_DEVICE_ID_NOT_PRESENT = 72,             // Device-ID issue - pls call IMS-Client-API-PWA's IMS_setDeviceID() prior to any IMS call.
            IMS_ERROR_DEFAULT_USER_FOR_CLIENTID_NOT_PRESENT = 73, // No default user data for client-id.
            IMS_ERROR_NO_USER_RECORDS_PRESENT = 74,           // No user data for client-id.

            // Erros related to http response from IDP. See ETLAuthError::error and ETLAuthError::error_description.
            IMS_ERROR_ACCESS_DENIED = 80,
            IMS_ERROR_INVALID_REQUEST = 81,
            IMS_ERROR_INVALID_CLIENT = 82,
            IMS_ERROR_INVALID_GRANT = 83,
            IMS_ERROR_UNAUTHORIZED_CLIENT = 84,
            IMS_ERROR_UNSUPPORTED_RESPONSE_TYPE = 85,
            IMS_ERROR_INVALID_SCOPE = 86,
            IMS_ERROR_UNSUPPORTED_GRANT_TYPE = 87,
            IMS_ERROR_BAD_REQUEST = 88,
            IMS_ERROR_INVALID_CREDENTIALS = 89,

            // Various errors while communicating with IDP.
            IMS_ERROR_IN_GET_AUTH_DATA_FROM_IDP = 100,
            IMS_ERROR_IN_GET_DEVICE_TOKEN_FROM_IDP = 101,
            IMS_ERROR_IN_GET_REFRESH_TOKEN_FROM_IDP = 102,
            IMS_ERROR_IN_GET_ACCESS_TOKEN_FROM_IDP = 103,
            IMS_ERROR_IN_GET_PROFILE_DATA_FROM_IDP = 104,

            // Errors occurred while TOU acceptance and processing.
            IMS_ERROR_TOU_CHANGED = 120,			          // User has accepted the TOU, but the TOU verison has changed in meantime.
            IMS_ERROR_IN_REVOKE_DEVICE_TOKEN = 121,           // Failed to revoke device token.
            IMS_ERROR_TOU_NOT_CURRENT = 122,		          // Latest TOU version is not set in PDB.
            IMS_ERROR_EVS_INVALID = 123,			      // Entitlement not valid, user does not have required entitlement to the application
            IMS_ERROR_ACCT_ACT_REQ = 124,			      // Account activation required, user has Single Adobe ID that needs activation
            IMS_ERROR_ACCT_DISABLED = 125,			      // Adobe Account is Disabled
            IMS_ERROR_SUBS_ACT_REQ = 126,                     // Adobe Subscription activation required
            IMS_ERROR_SUBS_NO_SUB = 127,                      // User doesn't have Adobe Subscription (Indirect reseller user missing subscription)

            IMS_ERROR_NO_BUDDY_GROUP_FOR_CLIENT = 150,        // IMS_registerClientToGroup was not called for client prior to this call.
            IMS_ERROR_CLIENT_REGISTERED_FOR_OTHER_GROUP = 151,// Client is registered to some other group, not the one that caller indicated.
            IMS_ERROR_GROUP_ENTRY_NOT_PRESENT = 152,          // No entry for this group - unknown error.
            IMS_ERROR_IN_SAVE_GROUP_DATA = 153,               // Failed to save in file.
            IMS_ERROR_CNAME_ENTRY_NOT_PRESENT = 154,          // cname not present
            IMS_ERROR_IN_SAVE_BACKOFF_DATA = 155,             // Failed to save backoff data in file

            IMS_UNKNOWN_ERROR = 0xFFFF						  // An unknown system error
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IMS_STATUS IMS_fetchAccessToken2(IntPtr inRef, [MarshalAs(UnmanagedType.LPStr)] string inXMLData, MulticastDelegate inCallbackFn);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IMS_STATUS IMS_fetchAccessToken(IntPtr imsRef, [MarshalAs(UnmanagedType.LPStr)] string inClientId, [MarshalAs(UnmanagedType.LPStr)] string inClientSecret, [MarshalAs(UnmanagedType.LPStr)] string inUserAccountGuid, [MarshalAs(UnmanagedType.LPStr)] string inServiceAccountGuid, [MarshalAs(UnmanagedType.LPStr)] string inScope, HTTPCallbackFn httpCallBack);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void HTTPCallbackFn(IMS_STATUS inStatus, [MarshalAs(UnmanagedType.LPStr)] string inDetails, IntPtr inClientContext);

        public void callbackHandler(IMS_STATUS inStatus, [MarshalAs(UnmanagedType.LPStr)] string inDetails, IntPtr inClientContext)
        {
            if (inStatus == IMS_STATUS.IMS_SUCCESS)
            {
                string[] CB_response = inDetails.Split(',');
                foreach (string response_element in CB_response)
                {
                    if (response_element.Contains("access_token"))
                    {
                        token = response_element.Substring(response_element.LastIndexOf(':')+2);
                        token = token.Substring(0, token.Length - 1);
                        break;
                    }
                }
                cbStatus = MainWindow.LCT_STATUS.CB_SUCCESS;
            }
            else
            {
                cbStatus = MainWindow.LCT_STATUS.CB_ERROR;
            }
        }
        public MainWindow.LCT_STATUS imsFnFactory<T>(string managedFnName, out T delegate_FunctionPtr) where T : class
        {
            //Loading the IMSLib.DLL in the memory, and acquire a handle to it, so that it can be freed later.
            //Intendently hard coding the Resources directory, to enable signin through installer.EXE
            delegate_FunctionPtr = default(T);
            try {
                //The signature is checked before loading, on the same full path that is then loaded.
                DLLSigningCheck checkDLLSig = new DLLSigningCheck();
                MainWindow.LCT_STATUS DLLSigStatus = checkDLLSig.checkDLLSigning("IMSLib.DLL");
                if (DLLSigStatus != MainWindow.LCT_STATUS.LCT_DLL_VALID)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "DLL Error :: DLL Signing Check failed, either not signed or invalid signature");
                    return DLLSigStatus;
                }
                IntPtr imsLibHandle = NativeMethods.LoadLibrary(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "IMSLib.DLL"));
                if (imsLibHandle != IntPtr.Zero)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "IMSLib DLL loaded successfully");
                    IntPtr functionPointer = NativeMethods.GetProcAddress(imsLibHandle, managedFnName);
                    delegate_FunctionPtr = Marshal.GetDelegateForFunctionPointer(functionPointer, typeof(T)) as T;
                    return MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS;
                }
                else
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", ":  IMSLib Dll Not Found");
                    return MainWindow.LCT_STATUS.LCT_IMS_DLL_NOT_PRESENT;
                }
            }
            catch (Exception exp)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Exception caught." + exp.ToString());
                return MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_EXCEPTION;
            }
        }

        public MainWindow.LCT_STATUS createIMSRef(out IntPtr imsRef_Ptr)
        {
            IMS_createRefEx createRefEx = null;
            imsRef_Ptr = IntPtr.Zero;
            MainWindow.LCT_STATUS imsfnstatus = imsFnFactory<IMS_createRefEx>("IMS_createRefEx", out createRefEx);
            if (imsfnstatus == MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS)
            {
                imsRef_Ptr = createRefEx(IMSConsts.client_context, IMSConsts.ims_uri);
                return imsfnstatus;
            }
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ","[createIMSRefAndRegToGrp] :: Factory couldn't create IMS_createRefEx function");
            return imsfnstatus;
        }

        public MainWindow.LCT_STATUS checkSignInUser()
        {
            IntPtr imsRef_Ptr = IntPtr.Zero;
            try
            {
                bool isIMSReachable = false;
                int retryNetCheckIMSCounter = 0;
                while (!isIMSReachable && retryNetCheckIMSCounter < 3)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Checking if IMS Reachable");
                    if (Utils.isIMSReachable()) { isIMSReachable = true; }
                    else { MessageBox.Show("Internet Connection is Required.\nPlease check your connection and try again."); messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Waiting for " + 10000.ToString() + "ms"); Thread.Sleep(10000); retryNetCheckIMSCounter++; }
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "IMS Reachable :: " + isIMSReachable);
                }
                if (!isIMSReachable) { messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "No connectivity found."); return MainWindow.LCT_STATUS.LCT_NO_CONNECTIVITY; }

                bool isAPIPReachable = false;
                retryNetCheckIMSCounter = 0;
                while ((!isAPIPReachable) && retryNetCheckIMSCounter < 3)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Checking if APIP Reachable");
                    if (Utils.isApipReachable()) { isAPIPReachable = true; }
                    else { MessageBox.Show("Internet connection is required.\nPlease check your connection and try again."); messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Waiting for " + 10000.ToString() + "ms"); Thread.Sleep(10000); retryNetCheckIMSCounter++; }
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "APIP Reachable :: " + isAPIPReachable);
                }
                if (!isAPIPReachable) { messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "No connectivity found"); return MainWindow.LCT_STATUS.LCT_NO_CONNECTIVITY; }

                MainWindow.LCT_STATUS createRef_ReturnStatus = createIMSRef(out imsRef_Ptr);
                if (createRef_ReturnStatus == MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS)
                {
                    IMS_registerClientToGroup registerClientToGroup = null;
                    MainWindow.LCT_STATUS imsfnstatus = imsFnFactory("IMS_registerClientToGroup", out registerClientToGroup);
                    if (imsfnstatus == MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS)
                    {
                        IMS_STATUS regClntGrp_ReturnStatus = registerClientToGroup(imsRef_Ptr, IMSConsts.client_id, IMS_Buddy_Group.IMS_BUDDY_GROUP_AAM);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ","IMSLib Register Group Info :: " + regClntGrp_ReturnStatus.ToString());
                        if (regClntGrp_ReturnStatus == IMS_STATUS.IMS_SUCCESS)
                        {
                            #region IMS_fetchDefaultUserInfoForClientId
                            IMS_fetchDefaultUserInfoForClientId ims_fetchDefaultUserInfoForClientIdfptr = null;

                            imsfnstatus = imsFnFactory("IMS_fetchDefaultUserInfoForClientId", out ims_fetchDefaultUserInfoForClientIdfptr);
                            if (imsfnstatus == MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS)
                            {
                                IntPtr outUserData = IntPtr.Zero;
                                IMS_STATUS status = ims_fetchDefaultUserInfoForClientIdfptr(imsRef_Ptr, IMSConsts.client_id, ref outUserData);
                                if (status == IMS_STATUS.IMS_SUCCESS)
                                {
                                    XDocument xDoc = XDocument.Parse(Marshal.PtrToStringAnsi(outUserData));
                                    string guid = xDoc.Descendants("UserID").Single().Value;
                                    #region IMS_fetchAccessToken
                                    string xml_data = @"<pwaArgs>
                                                            <clientId>{0}</clientId>
                                                            <clientSecret>{1}</clientSecret>
                                                            <userGUID>{2}</userGUID>
                                                            <saoGUID></saoGUID>
                                                            <scope>openid, AdobeID</scope>
                                                            <locale></locale>
                                                          </pwaArgs>";
                                    xml_data = string.Format(xml_data, IMSConsts.client_id, IMSConsts.client_secret, guid);
                                    cbfn = new HTTPCallbackFn(callbackHandler);
                                    IMS_fetchAccessToken2 ims_fetchAccessTokenfptr = null;
                                    imsfnstatus = imsFnFactory("IMS_fetchAccessToken2", out ims_fetchAccessTokenfptr);
                                    if (imsfnstatus == MainWindow.LCT_STATUS.LCT_FUNCTION_CREATION_SUCCESS)
                                    {
                                        status = ims_fetchAccessTokenfptr(imsRef_Ptr, xml_data, cbfn);

                                        // A call that fails at once never calls back, so there is nothing to wait for.
                                        MainWindow.LCT_STATUS? callbackStatus = status == IMS_STATUS.IMS_SUCCESS ? getStatusForCB() : null;
                                        if (callbackStatus == MainWindow.LCT_STATUS.CB_ERROR)
                                        {
                                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ","IMSLib fetAccessToke callback status ::" + callbackStatus.ToString());
                                            return MainWindow.LCT_STATUS.CB_ERROR;
                                        }

                                        if (status == IMS_STATUS.IMS_SUCCESS)
                                        {
                                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "IMSLib fetAccessToke Info :: " + status.ToString());
                                            return MainWindow.LCT_STATUS.LCT_IMS_ACCESS_TOKEN_PRESENT;
                                        }
                                        else
                                        {
                                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "IMSLib fetAccessToke Info :: " + status.ToString());
                                            return MainWindow.LCT_STATUS.LCT_IMS_ACCESS_TOKEN_NOT_PRESENT;
                                        }
                                    }
                                    else
                                    {
                                        return imsfnstatus;
                                    }
                                    #endregion
                                }
                                else if (status == IMS_STATUS.IMS_ERROR_DEFAULT_USER_FOR_CLIENTID_NOT_PRESENT)
                                {
                                    return MainWindow.LCT_STATUS.LCT_IMS_DEFAULT_USER_NOT_PRESENT;
                                }
                                else
                                {
                                    return MainWindow.LCT_STATUS.LCT_IMS_SERVER_ERROR;
                                }
                            }
                            else if (imsfnstatus == MainWindow.LCT_STATUS.LCT_DLL_NOT_SIGNED || imsfnstatus == MainWindow.LCT_STATUS.LCT_DLL_INVALID_SIGNATURE)
                            {
                                return imsfnstatus;
                            }
                            else
                            {
                                return MainWindow.LCT_STATUS.LCT_IMS_CLIENT_EXCEPTION;
                            }
                            #endregion
                        }
                        else
                        {
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType?.ToString() + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "IMSLib  Info :: Registration to group failure");
                            return MainWindow.LCT_STATUS.LCT_IMS_CLIENT_EXCEPTION;
                        }

                    }
                    return imsfnstatus;
                }
                else { return createRef_ReturnStatus; }
            }
            catch (Exception)
            {
                return MainWindow.LCT_STATUS.LCT_IMS_CLIENT_EXCEPTION;
            }
        }

        private static class NativeMethods
        {
            //https://stackoverflow.com/questions/3080445/catch-exception-from-unmanaged-code-invoked-from-managed-code-this-exception-ma/10316839#10316839
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);

            [DllImport("kernel32.dll")]
            public static extern bool SetDllDirectory(string lpPathName);
            //https://learn.microsoft.com/en-us/previous-versions/troubleshoot/winautomation/platform/common/reverify-digital-signature-in-windows
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int WinVerifyTrust(IntPtr hWind, IntPtr pgActionID, IntPtr pWVTData);
            //https://learn.microsoft.com/en-us/windows/win32/seccrypto/wthelperprovdatafromstatedata
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);
            //fetching signer cert. retrieves a pointer to a signer structure
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, Int32 idxSigner, bool fCounterSigner, Int32 idxCounterSigner);
            //get the cert from a link created in the chain using WTHelperGetProvSignerFromChain
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, Int32 idxCert);
            //(CertContext,lType,lFlags,pTypeParameter, (string) psz name, (int) length of psz name)
            [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern UInt32 CertGetNameString(IntPtr CertContext, UInt32 lType, UInt32 lFlags, IntPtr pTypeParameter, System.Text.StringBuilder str, UInt32 cch);

        }
    }
}
