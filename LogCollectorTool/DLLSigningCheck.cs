/*
 * Verifies the Authenticode signature of a library in the Resources folder beside the executable
 * and maps the outcome to an LCT_STATUS. checkDLLSigning copies a file-info struct, the action
 * GUID and a trust-data struct into native memory and calls WinVerifyTrust with no UI. It then
 * reads back the state handle that call leaves behind. On success, getSignerName uses that handle
 * to log the signer. A second WinVerifyTrust call with the close action releases the state. The
 * finally block frees every native buffer whatever the outcome.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    /// <summary>
    /// Checks the Authenticode signature of a library in the Resources folder beside the
    /// executable before it is loaded.
    /// </summary>
    class DLLSigningCheck
    {
        private Logger messageLogger = new Logger();

        /// <summary>
        /// Values from the WinTrust and CryptoAPI headers, passed to the native calls unchanged.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const UInt32 WTD_UI_NONE = 2;
        private const UInt32 WTD_REVOKE_NONE = 0;
        private const UInt32 WTD_CHOICE_FILE = 1;
        private const UInt32 WTD_STATEACTION_VERIFY = 1;
        private const UInt32 WTD_STATEACTION_CLOSE = 2;
        private const UInt32 CERT_NAME_SIMPLE_DISPLAY_TYPE = 4;
        private const int TRUST_E_NOSIGNATURE = unchecked((int)0x800B0100);
        private const int TRUST_E_SUBJECT_FORM_UNKNOWN = unchecked((int)0x800B0003);
        private const int TRUST_E_PROVIDER_UNKNOWN = unchecked((int)0x800B0001);

        /// <summary>
        /// Field order and widths must match the native WINTRUST_FILE_INFO, because StructureToPtr
        /// copies this struct field by field into pFile.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public UInt32 cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Must mirror the native WINTRUST_DATA exactly. WinVerifyTrust reads and writes this
        /// layout in pData, and cbStruct tells it which version it was given.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public UInt32 cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public UInt32 dwUIChoice;
            public UInt32 fdwRevocationChecks;
            public UInt32 dwUnionChoice;
            /// <summary>
            /// The union member used when dwUnionChoice is WTD_CHOICE_FILE. It points at the
            /// marshaled WINTRUST_FILE_INFO.
            /// </summary>
            public IntPtr pFile;
            public UInt32 dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public UInt32 dwProvFlags;
            public UInt32 dwUIContext;
            public IntPtr pSignatureSettings;
        }

        private static class NativeMethods
        {
            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern int WinVerifyTrust(IntPtr hWind, IntPtr pgActionID, IntPtr pWVTData);

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, Int32 idxSigner, bool fCounterSigner, Int32 idxCounterSigner);

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, Int32 idxCert);

            /// <summary>
            /// Writes the certificate name into str, at most cch characters including the
            /// terminator.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern UInt32 CertGetNameString(IntPtr CertContext, UInt32 lType, UInt32 lFlags, IntPtr pTypeParameter, StringBuilder str, UInt32 cch);
        }

        /// <summary>
        /// LCT_DLL_VALID when the library carries a signature that Windows trusts,
        /// LCT_DLL_NOT_SIGNED when it carries none, and LCT_DLL_INVALID_SIGNATURE for any other
        /// verdict (altered file, untrusted or expired certificate, unreadable file).
        /// </summary>
        public LCT_STATUS checkDLLSigning(String dllName)
        {
            String dllPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", dllName);

            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            // The size is taken from the marshaled layout, not the managed one, since that is what
            // the native code reads.
            fileInfo.cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = dllPath;

            // Native buffers, because WinVerifyTrust takes pointers to the file info, the action
            // GUID and the trust data.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            IntPtr pGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
            try
            {
                // The path string is marshaled to a native LPWStr here. DestroyStructure in the
                // finally block frees it.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pGuid, false);

                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));
                // No dialog is shown and no revocation check is requested. The verdict comes from
                // the signature and chain alone.
                data.dwUIChoice = WTD_UI_NONE;
                data.fdwRevocationChecks = WTD_REVOKE_NONE;
                data.dwUnionChoice = WTD_CHOICE_FILE;
                data.pFile = pFile;
                data.dwStateAction = WTD_STATEACTION_VERIFY;
                Marshal.StructureToPtr(data, pData, false);

                int result = NativeMethods.WinVerifyTrust(IntPtr.Zero, pGuid, pData);
                // The verify call writes hWVTStateData into native memory, so the managed copy is
                // refreshed. Without this, the close call and getSignerName would get a zero
                // handle.
                data = (WINTRUST_DATA)Marshal.PtrToStructure(pData, typeof(WINTRUST_DATA));
                // The HRESULT is logged as eight hex digits, so every verdict, including an
                // unrecognized one, shows in the log.
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", dllName + " :: WinVerifyTrust :: 0x" + result.ToString("X8"));

                LCT_STATUS status;
                if (result == 0)
                {
                    // The signer is read only when the verify call returned 0, i.e. the file is
                    // trusted.
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", dllName + " :: Signed by :: " + getSignerName(data.hWVTStateData));
                    status = LCT_STATUS.LCT_DLL_VALID;
                }
                else if (result == TRUST_E_NOSIGNATURE || result == TRUST_E_SUBJECT_FORM_UNKNOWN || result == TRUST_E_PROVIDER_UNKNOWN)
                {
                    status = LCT_STATUS.LCT_DLL_NOT_SIGNED;
                }
                else
                {
                    status = LCT_STATUS.LCT_DLL_INVALID_SIGNATURE;
                }

                // Releases the state data kept by the verify call.
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                // The struct now carries the state handle and the close action. The second call
                // frees the state the verify call kept.
                Marshal.StructureToPtr(data, pData, true);
                NativeMethods.WinVerifyTrust(IntPtr.Zero, pGuid, pData);
                return status;
            }
            finally
            {
                // This frees the native string that StructureToPtr allocated for pcwszFilePath;
                // FreeHGlobal alone would leave it allocated.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(pGuid);
                Marshal.FreeHGlobal(pData);
            }
        }

        /// <summary>
        /// Name of the first signer's certificate, read from the state data of a verify call.
        /// </summary>
        private String getSignerName(IntPtr hStateData)
        {
            // The chain is walked as state data, then the first signer (index 0, not a
            // countersigner), then its first certificate.
            IntPtr pProvData = NativeMethods.WTHelperProvDataFromStateData(hStateData);
            IntPtr pSgnr = NativeMethods.WTHelperGetProvSignerFromChain(pProvData, 0, false, 0);
            IntPtr pProvCert = NativeMethods.WTHelperGetProvCertFromChain(pSgnr, 0);
            // With no certificate there is no name to read, so the log shows an empty signer.
            if (pProvCert == IntPtr.Zero)
            {
                return "";
            }
            // CRYPT_PROVIDER_CERT starts with a DWORD size, then the certificate context pointer.
            IntPtr pCertContext = Marshal.ReadIntPtr(pProvCert, IntPtr.Size);
            // The builder's capacity is passed as cch, so the native call never writes past it.
            StringBuilder name = new StringBuilder(256);
            NativeMethods.CertGetNameString(pCertContext, CERT_NAME_SIMPLE_DISPLAY_TYPE, 0, IntPtr.Zero, name, (UInt32)name.Capacity);
            return name.ToString();
        }
    }
}
