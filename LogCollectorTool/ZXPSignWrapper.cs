using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LogCollectorTool
{
    /// <summary>
    /// Wraps a native signing library loaded at run time from the Resources folder, and writes
    /// packages to a LogCollector folder on the desktop.
    /// </summary>
    class ZXPSignWrapper
    {
        private MainWindow.Logger messageLogger = new MainWindow.Logger();

        private static class NativeMethods
        {
            // LoadLibrary will load the DLL (specified by its file name and path) and return its module handle
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            // GetProcAddress will search a DLL for the function provided and
            // return a handle to the (memory) address of the function
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            // FreeLibrary will decrement the module handle's reference count
            // and unload the DLL from the caller's virtual memory
            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);

            // SetDllDirectory will alter the search order for LoadLibrary

            [DllImport("kernel32.dll")]
            public static extern bool SetDllDirectory(string lpPathName);

            [DllImport("wintrust.dll")]
            public static extern Int32 WinVerifyTrust(IntPtr hWind, IntPtr pgActionID, IntPtr pWVTData);

            [DllImport("wintrust.dll")]
            public static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

            [DllImport("wintrust.dll")]
            public static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, int idxSigner, bool
                 fCounterSigner, int idxCounterSigner);

            [DllImport("wintrust.dll")]
            public static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, int idxCert);

            //CertGetNameString
            [DllImport("crypt32.dll")]
            public static extern uint CertGetNameString(
                IntPtr CertContext,
                uint lType,
                uint lFlags,
                IntPtr pTypeParameter,
                StringBuilder str,
                uint cch);

            //GetLastError
            [DllImport("kernel32.dll")]
            public static extern uint GetLastError();
        }

        /// <summary>
        /// Passed by value to the native call; ZXPSIGN_P12 is 0.
        /// </summary>
        public enum ZXPSIGN_CERT
        {
            ZXPSIGN_P12
        }

        public struct ZCertificateInfo
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string DN;
            [MarshalAs(UnmanagedType.LPStr)]
            public string CN;
            [MarshalAs(UnmanagedType.LPStr)]
            public string OU;
            public int OSTrusted;
            public int revoked;
            public int timestamptStatus;
            public int signingCertValidFrom;
            public int signingCertValidUntil;
        };

        /// <summary>
        /// ZXPSign_sign returns these numbers directly, so the values must match the library's
        /// codes. An unlisted code prints as a plain number in the log.
        /// </summary>
        public enum ZXPSIGN_STATUS
        {
            ZXPSIGN_SUCCESS = 0,                                 /* No error */
            ZXPSIGN_FAILURE = 1,                                 /* Unknown Failure */
            ZXPSIGN_NO_ARGUMENTS = 2,                            /* No cmdline arguments provided */
            ZXPSIGN_INVALID_ARGUMENTS = 3,                       /* Invalid cmdline arguments provided*/

            ZXPSIGN_ERROR_CREATING_FILE = 10,                    /* Error creating output file */
            ZXPSIGN_ERROR_OPENING_FILE = 11,                    /* Error opening file */
            ZXPSIGN_ERROR_READING_FILE = 12,                    /* Error reading file */
            ZXPSIGN_ERROR_CREATING_TEMP_DIR = 13,                /* Error creating temp directory */
            ZXPSIGN_ERROR_INVALID_SYMLINK = 14,                  /* A symlink references a file that lies outside of the temp directory */
            ZXPSIGN_ERROR_SYMLINK_IS_ABSOLUTE = 15,              /* A symlink references a filepath that is absolute */

            ZXPSIGN_ERROR_UNZIPPING = 20,                    /* Error extracting ZXP/ZIP */
            ZXPSIGN_ERROR_ZIPPING = 21,                    /* Error creating ZXP/ZIP */

            ZXPSIGN_ERROR_CERTIFICATE_DATE = 24,    /* unused */
            ZXPSIGN_ERROR_OPENING_CERT = 25,
            ZXPSIGN_ERROR_READING_CERT = 26,
            ZXPSIGN_ERROR_PARSING_CERT = 27,
            ZXPSIGN_ERROR_KEY_NOT_RSA = 28,
            ZXPSIGN_ERROR_BUILDING_CERT_CHAIN = 29,

            ZXPSIGN_ERROR_LOCATING_SIGNATURES_XML = 30,          /* signatures.xml could not be found in extracted ZXP/ZIP */
            ZXPSIGN_ERROR_PARSING_SIGNATURES_XML = 31,           /* Error parsing signatures.xml */
            ZXPSIGN_ERROR_SIGNATURE_ELEMENT_NOT_ALLOWED = 32,    /* A Signature element kan not be added as its parent doesnt exist by schema */
            ZXPSIGN_ERROR_SIGNATURE_ELEMENT_MISSING = 33,          /* A Signature element could not be found when required */
            ZXPSIGN_ERROR_WRITING_SIGNATURES_XML = 34,            /* Error writing signatures.xml */
            ZXPSIGN_ERROR_ZXP_SIGNED_CONTAINS_UNVERIFIABLE_TIMESTAMP = 35,  /* Somewhere in the chain (depth 3), there is a TimeStamp certificate having no chain which lead to trust anchor */
            ZXPSIGN_ERROR_CANNOT_CONTACT_TSA = 36,                          /* ZXPSign is unable to contact TSAs */

            ZXPSIGN_SIGNING_EXCEPTION = 41,                                      /* Unable to sign ZXP properly */
            ZXPSIGN_VERIFICATION_EXCEPTION = 42,                                 /* Unable to verify ZXP properly */
            ZXPSIGN_CRYPTORAPHIC_EXCEPTION = 43,                                 /* Unable to sign/verify ZXP properly, Parsing failed */
            ZXPSIGN_NETWORK_EXCEPTION = 44,                                     /* Network error - when contacting revocation server/TSA */

            ZXPSIGN_VERIFICATION_FAILURE = 50,                   /* ZXP is invalid */
            ZXPSIGN_VERIFICATION_SUCCESS_BUT_CHAIN_ERROR = 51,   /* ZXP is valid but the certificate chain doesnt lead to a trust anchor */
            ZXPSIGN_VERIFICATION_SUCCESS_BUT_CRL_CHECK_FAILED = 52, /* ZXP is valid but revocation check server could not be contacted */

            ZXPSIGN_ERROR_GENERATING_KEY = 61,
            ZXPSIGN_ERROR_CREATING_CERT_REQUEST = 62,
            ZXPSIGN_ERROR_GENERATING_SERIAL = 63,
            ZXPSIGN_ERROR_ADDING_CERT_PROPERTY = 64,
            ZXPSIGN_ERROR_SIGNING_CERT_REQUEST = 65,
            ZXPSIGN_ERROR_CREATING_CERT = 66
        };

        /// <summary>
        /// Cdecl must match the library's export, or the stack is left unbalanced. Strings go out
        /// as ANSI, so characters outside the current code page in paths or the password do not
        /// survive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ZXPSIGN_STATUS ZXPSign_sign(
            [MarshalAs(UnmanagedType.LPStr)] string inputDirectory,
            [MarshalAs(UnmanagedType.LPStr)] string outputZXP,
            ZXPSIGN_CERT certType,
            [MarshalAs(UnmanagedType.LPStr)] string certFile,
            [MarshalAs(UnmanagedType.LPStr)] string certPassword,
            [MarshalAs(UnmanagedType.LPStr)] string timestampURL);

        /// <summary>
        /// Signs the contents of the directory zipPath into
        /// Desktop\LogCollector\&lt;zxpName&gt;.zxp. A failure status from the library returns
        /// LCT_ZXP_EXCEPTION. An exception while loading or signing instead copies
        /// &lt;zipPath&gt;\&lt;zxpName&gt;.zip to the same target and reports success.
        /// </summary>
        public MainWindow.LCT_STATUS zipSign(string zipPath, string zxpName)
        {
            /*=================== Paths ====================*/
            string inputDir = zipPath;

            // Created on demand; failure to create it is reported before any library work starts.
            string outputZXPDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "LogCollector");
            if (!Directory.Exists(outputZXPDir))
                try
                {
                    Directory.CreateDirectory(outputZXPDir);
                }
                catch (Exception)
                {
                    return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
                }
            string outputZXP = Path.Combine(outputZXPDir, zxpName + ".zxp");
            string curExeDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCT Parent Folder Path :: " + curExeDir);
            string certFile = curExeDir + "\\Resources\\logcollector.p12";

            //Dll signing check, before loading: loading runs the library's entry code
            DLLSigningCheck dllSigningCheck = new DLLSigningCheck();
            // The check and the LoadLibrary call below both resolve to Resources\ZXPSignLib.DLL
            // beside the entry executable.
            MainWindow.LCT_STATUS dllSigningStatus = dllSigningCheck.checkDLLSigning("ZXPSignLib.DLL");

            if (dllSigningStatus != MainWindow.LCT_STATUS.LCT_DLL_VALID)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " DLL Error :: DLL Signing Check failed, either not signed or invalid signature");
                // Not-signed and invalid-signature statuses go back to the caller unchanged, not
                // as LCT_ZXP_EXCEPTION.
                return dllSigningStatus;
            }

            /*loading ZXPSign.dll*/
            IntPtr pDllZXPSignLib = NativeMethods.LoadLibrary(curExeDir + "\\Resources\\ZXPSignLib.DLL");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Error while loading ZXPSignLib.DLL -> " + NativeMethods.GetLastError());

            try
            {
                // LoadLibrary returns zero on failure; that path reports LCT_ZXP_EXCEPTION without
                // the zip fallback.
                if (pDllZXPSignLib != IntPtr.Zero)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "ZXP DLL loaded successfully");
                    // get handle to the ZXPSign DLL function "ZXPSign_sign"
                    IntPtr pZXPSignSign = NativeMethods.GetProcAddress(pDllZXPSignLib, "ZXPSign_sign");
                    // Marshalled as a null pointer, so no timestamp URL reaches the signer.
                    string timestampUrl = null;
                    // get a delegate to the DLL function "ZXPSign_sign"
                    ZXPSign_sign ZXPSignsign = (ZXPSign_sign)Marshal.GetDelegateForFunctionPointer(
                            pZXPSignSign, typeof(ZXPSign_sign));
                    // Calling ZXPSignsign method

                    messageLogger.LogMessage("Input Dir :: ", inputDir);
                    messageLogger.LogMessage("OutputZXP :: ", outputZXP);
                    messageLogger.LogMessage("Certificate File :: ", certFile);
                    ZXPSIGN_STATUS zxpSignInfo = ZXPSignsign(inputDir, outputZXP, ZXPSIGN_CERT.ZXPSIGN_P12, certFile, MainWindow.LCTConsts.p12_password, timestampUrl);
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "ZXPSign Signing Info :: " + zxpSignInfo.ToString());
                    if (zxpSignInfo != ZXPSIGN_STATUS.ZXPSIGN_SUCCESS)
                    {
                        // A failure status is not retried and gets no fallback copy.
                        return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
                    }
                }
                else
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "ZXPSign Error :: ZXP Dll Not Found");
                    return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
                }
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "ZXPSign Exception caught." + e.ToString());
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "renaming the zip file to zxp. Marking ZXPSign as success");
                // Expects the zip inside the input directory under the package name; zipPath C:\t
                // with zxpName x gives C:\t\x.zip.
                var destinationFilename = Path.Combine(inputDir, zxpName + ".zip");
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "renaming the zip :: [" + destinationFilename + "] to zxp file :: [" + outputZXP + "]");

                try
                {
                    // Overwrites any earlier output of the same name.
                    File.Copy(destinationFilename, outputZXP, true);
                }
                catch (Exception e1)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Error while copying and renaming file." + e1.ToString());
                    return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
                }
            }

            // Reached after a successful sign or a successful fallback copy.
            return MainWindow.LCT_STATUS.LCT_ZXP_SUCCESS;

        }

        /*
         * Name           : unsignedZXP
         * Description    : This function is used to rename the zip folder to zxp extension and copy it to desktop.
         *  */
        public MainWindow.LCT_STATUS unsignedZXP(string zipPath, string zxpName)
        {
            // Same output folder as zipSign; failure to create it returns LCT_ZXP_EXCEPTION.
            string outputZXPDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "LogCollector");

            if (!Directory.Exists(outputZXPDir))
                try
                {
                    Directory.CreateDirectory(outputZXPDir);
                }
                catch (Exception)
                {
                    return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
                }

            // Recorded with the "-GS" suffix and no extension before the copy, so it is set even
            // when the copy fails.
            Utils.setZXPFileName(zxpName + "-GS");

            // For example, zxpName "abc" gives Desktop\LogCollector\abc-GS.zxp.
            string outputZXP = Path.Combine(outputZXPDir, zxpName + "-GS.zxp");

            try
            {
                // Here zipPath is the zip file itself, not a directory; an existing output file is
                // overwritten.
                File.Copy(zipPath, outputZXP, true);
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Copy fail error :: " + e.Message);
                return MainWindow.LCT_STATUS.LCT_ZXP_EXCEPTION;
            }

            return MainWindow.LCT_STATUS.LCT_ZXP_SUCCESS;
        }
    }
}
