using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    /// <summary>
    /// Fetches the sign-in token of the user signed in on this machine through the native helper
    /// Resources\LCTNative.DLL. There is no other way to a token: without the helper the status is
    /// ERROR_LCT_NATIVE_NOT_FOUND and no token is set.
    /// </summary>
    class NGLLibWrapper
    {
        private Logger messageLogger = new Logger();

        private string token = "_noval";

        /// <summary>
        /// Export of the helper. It returns an LCT_STATUS number (NGL_FETCH_IMS_TOKEN_SUCCESS or
        /// one of the NGL_* errors) and hands the token to the callback before it returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate LCT_STATUS LCTNative_fetchIMSToken([MarshalAs(UnmanagedType.LPStr)] string environment, TokenCallbackFn tokenCallBack);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TokenCallbackFn([MarshalAs(UnmanagedType.LPStr)] string accessToken);

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, EntryPoint = "LoadLibrary")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        }

        public string getToken()
        {
            return token;
        }

        public void callbackHandler(string accessToken)
        {
            if (!string.IsNullOrEmpty(accessToken))
            {
                token = accessToken;
            }
        }

        public LCT_STATUS getAccessToken()
        {
            string dllPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "LCTNative.DLL");
            if (!File.Exists(dllPath))
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCTNative not found :: " + dllPath);
                return LCT_STATUS.ERROR_LCT_NATIVE_NOT_FOUND;
            }

            // The signature is checked before LoadLibrary, which runs the library's entry code.
            DLLSigningCheck dllSigningCheck = new DLLSigningCheck();
            LCT_STATUS dllSigningStatus = dllSigningCheck.checkDLLSigning("LCTNative.DLL");
            if (dllSigningStatus != LCT_STATUS.LCT_DLL_VALID)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " DLL Signing Check failed :: " + dllSigningStatus.ToString());
                return dllSigningStatus;
            }

            if (!Utils.isIMSReachable())
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "No connectivity found.");
                return LCT_STATUS.LCT_NO_CONNECTIVITY;
            }

            IntPtr pDll = NativeMethods.LoadLibrary(dllPath);
            if (pDll == IntPtr.Zero)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCTNative could not be loaded :: " + Marshal.GetLastWin32Error());
                return LCT_STATUS.ERROR_LCT_NATIVE_NOT_FOUND;
            }
            IntPtr pFetchToken = NativeMethods.GetProcAddress(pDll, "LCTNative_fetchIMSToken");
            if (pFetchToken == IntPtr.Zero)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCTNative_fetchIMSToken not found in LCTNative");
                return LCT_STATUS.ERROR_LCT_NATIVE_NOT_FOUND;
            }

            try
            {
                LCTNative_fetchIMSToken fetchToken = (LCTNative_fetchIMSToken)Marshal.GetDelegateForFunctionPointer(pFetchToken, typeof(LCTNative_fetchIMSToken));
                TokenCallbackFn tokenCallBack = new TokenCallbackFn(callbackHandler);
                LCT_STATUS status = fetchToken(App.GetEnvironment(), tokenCallBack);
                GC.KeepAlive(tokenCallBack);
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCTNative status :: " + status.ToString());
                if (status == LCT_STATUS.NGL_FETCH_IMS_TOKEN_SUCCESS && token.Equals("_noval"))
                {
                    return LCT_STATUS.LCT_IMS_ACCESS_TOKEN_NOT_PRESENT;
                }
                return status;
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Exception caught." + e.ToString());
                return LCT_STATUS.NGL_UNKNOWN_ERROR;
            }
        }
    }
}
