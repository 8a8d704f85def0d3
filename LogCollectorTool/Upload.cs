/*
 * A page that uploads the collected ZXP package through a native transport DLL and then decides
 * what the user or the calling process sees. onUpload runs uploadZip on a background task.
 * uploadZip checks the DLL's signature, loads the DLL, waits for connectivity and calls its
 * exported LCTFileProcessor. The native side calls back into callbackHandler, which reports
 * progress from the static fileSize and partUpload values. When the task finishes, onUpload shows
 * a message, navigates or shuts down for the interactive sources. For the "lca" source it hands
 * the status to CheckUploadStatusLCA, which ends the process with a mapped exit code.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.IO;
using static LogCollectorTool.MainWindow;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static LogCollectorTool.Resources.Resource1;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Markup;
using System.CodeDom.Compiler;

namespace LogCollectorTool
{
    public partial class Upload : System.Windows.Controls.Page, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        Logger messageLogger;
        /// <summary>
        /// Passed unchanged to the native call as its access token. It is "_noval" when the
        /// constructor gets no argument.
        /// </summary>
        string access_token;
        /// <summary>
        /// Static, so the retry count in onUpload is shared by every Upload page in the process.
        /// </summary>
        private static int count = 0;

        /// <summary>
        /// Static part counter read and advanced by callbackHandler. Nothing shown resets it
        /// between uploads.
        /// </summary>
        private static int partUpload = 1;
        private static long fileSize = 0;
        private static String currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        private static String sDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Package file name (the Utils name plus ".zxp"). It is used for the upload path and for
        /// the log file rename, and is exposed through LogPath.
        /// </summary>
        String _logPath = Utils.getZXPFileName() + ".zxp";
        BusySpinner bs;

        /// <summary>
        /// Managed shape of the native LCTFileProcessor export: cdecl, two wide strings, a callback
        /// pointer and a narrow string. The int it returns is read as LCT_RETURN_CODE.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate LCT_RETURN_CODE LCTFileProcessor([MarshalAs(UnmanagedType.LPWStr)] String fileNameWithPath, [MarshalAs(UnmanagedType.LPWStr)] String accessToken, UploadCallbackFn uploadCallBack, [MarshalAs(UnmanagedType.LPStr)] String environemt);

        /// <summary>
        /// Parameterless callback the native side invokes during the upload; callbackHandler is
        /// bound to it.
        /// </summary>
        public delegate void UploadCallbackFn();

        /// <summary>
        /// Members are numbered implicitly from 0 in declaration order, so 0 is success. Reordering
        /// them changes how the native int result is read.
        /// </summary>
        public enum LCT_RETURN_CODE : int
        {
            LCT_RETURN_SUCCESS,
            LCT_RETURN_FILE_DOES_NOT_EXIST,
            LCT_RETURN_LOG_TRANSPORT_INSTANCE_ERROR,
            LCT_RETURN_SPLIT_FILE_ERROR,
            LCT_RETURN_FILE_SENDING_ERROR,
            LCT_RETURN_FAILURE
        };

        /// <summary>
        /// Win32 entry points from kernel32, wintrust and crypt32. uploadZip uses LoadLibrary and
        /// GetProcAddress to bind the transport export at run time.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, EntryPoint = "LoadLibrary")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, SetLastError = true, EntryPoint = "FreeLibrary")]
            public static extern bool FreeLibrary(IntPtr hModule);

            [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, SetLastError = true, EntryPoint = "SetDllDirectory")]
            public static extern bool SetDllDirectory(String lpPathName);

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Auto)]
            public static extern int WinVerifyTrust(
                [In] IntPtr hWind,
                [In] IntPtr pgActionID,
                [In] IntPtr pWVTData);   // Ptr to var of typeWINTRUST_DATA

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Auto)]
            public static extern IntPtr WTHelperProvDataFromStateData(
                    IntPtr hStateData);

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Auto)]
            public static extern IntPtr WTHelperGetProvSignerFromChain(
                [In] IntPtr pProvData,       // Ptr to CRYPT_PROVIDER_DATA
                [In] Int32 idxSigner,        // Index of signer in this prov data
                [In] Boolean fCounterSigner, // Do you want the counter signer?
                [In] Int32 idxCounterSigner);// If fCouterSigner == True,
                                             // then this is the index of the counter signer.
                                             // Set to zero if only one counter signed this
                                             // particular signer.

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Auto)]
            public static extern IntPtr WTHelperGetProvCertFromChain(
                [In] IntPtr pSgnr,
                [In] Int32 idxCert);

            [DllImport("crypt32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
            public static extern UInt32 CertGetNameString(
                [In] IntPtr CertContext,
                [In] UInt32 lType,
                [In] UInt32 lFlags,
                [In] IntPtr pTypeParameter,
                [Out] StringBuilder str,
                [In] UInt32 cch);
        }

        /// <summary>
        /// Sets the page texts from resources and makes the page its own binding source, so
        /// bindings can reach LogPath.
        /// </summary>
        public Upload(String token = "_noval")
        {
            InitializeComponent();
            pageDescription.Text = UploadPageDescription;
            uploadText.Text = UploadPageText;
            uploadCancelText.Text = UploadPageCancelText;
            access_token = token;
            bs = new BusySpinner();
            messageLogger = new Logger();
            DataContext = this;
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", _logPath);
            // Silent mode starts the upload straight from the constructor with null arguments,
            // which onUpload does not read. Because onUpload is async void, the constructor
            // returns at its first await.
            if (App.GetSilentSend() == ("yes") && !App.ShowUI())
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Uploading Logs Silently");
                onUpload(null, null);
            }
        }


        /// <summary>
        /// Runs on whichever thread the native code calls it from, while uploadZip is still blocked
        /// in the native call. It only logs, and prints to the console for the "cct" source.
        /// </summary>
        public void callbackHandler()
        {
            // Each callback counts one part of 700 MiB against the package size. Example: fileSize
            // 1468006400 (1400 MiB), first call: 100 * 700 * 1 * 1048576 / 1468006400 = 50. With
            // fileSize 0 the double division gives Infinity, which the clamp below turns into 100.
            double uploadedPer = 100 * 700 * partUpload * 1024.0 * 1024.0 / fileSize;
            partUpload++;
            if (uploadedPer >= 100)
            {
                uploadedPer = 100;
            }

            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", string.Format("{0:0.##}", uploadedPer));

            // ToLower makes this check accept any casing of "cct"; the other source checks in this
            // file compare exactly.
            if (App.GetSourceApp().ToLower().Equals("cct"))
            {
                Console.WriteLine("Percentage Uploaded... " + string.Format("{0:0.##}", uploadedPer));
            }
        }

        /// <summary>
        /// Returns a status for every outcome and never throws. The outer catch covers path,
        /// signing and loading steps, giving UPLOAD_EXCEPTION. The inner catch covers connectivity,
        /// binding and the native call, giving LCT_LT_EXCEPTION.
        /// </summary>
        private MainWindow.LCT_STATUS uploadZip()
        {
            try
            {
                // exeDirectory holds the entry assembly's folder, where Resources\LCTLogTransport.DLL
                // is expected. baseDirectory holds the desktop folder.
                String exeDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Default package location is Desktop\LogCollector\<name>.zxp. For "lca" it is
                // replaced below by a folder under the temp path.
                String fileToUpload = baseDirectory + @"\LogCollector\" + _logPath;

                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Uploading....");
                if (App.GetSourceApp() == "lca")
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Silently. Since sourceApp is LCA");
                    baseDirectory = Path.GetTempPath();
                    fileToUpload = baseDirectory + "\\" + LCTConsts.LCA_LOGCOLLECTION_ZXP_FOLDER_NAME + "\\" + _logPath;
                }
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " ZXP to Upload :: [" + fileToUpload + "]");

                // The DLL is looked for only in the Resources folder beside the entry assembly.
                String dllPath = Path.Combine(exeDirectory, "Resources", "LCTLogTransport.DLL");
                IntPtr pDll = IntPtr.Zero;
                // The DLL is loaded only after checkDLLSigning returns LCT_DLL_VALID. Any other
                // signing status, such as invalid or unsigned, is returned as is, and onUpload
                // shows the corrupted-download message for those. The check is given only the file
                // name, not dllPath.
                if (File.Exists(dllPath))
                {
                    DLLSigningCheck dllSigningCheck = new DLLSigningCheck();
                    LCT_STATUS dllSigningStatus = dllSigningCheck.checkDLLSigning("LCTLogTransport.DLL");
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Returned from CheckDLLSigning :: " + dllSigningStatus.ToString());
                    if (dllSigningStatus != LCT_STATUS.LCT_DLL_VALID)
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " DLL Signing Check failed, either not signed or invalid signature");
                        return dllSigningStatus;
                    }

                    pDll = NativeMethods.LoadLibrary(dllPath);
                }
                // pDll stays zero both when the file is absent and when LoadLibrary fails. "lca"
                // gets its own status for this so CheckUploadStatusLCA can map it to its exit
                // code.
                if (pDll == IntPtr.Zero)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " LT_DLL_NOT_FOUND");
                    if ((App.GetSourceApp()).Equals("lca"))
                    {
                        return LCT_STATUS.ERROR_LCA_LOGTRANSPORT_DLL_MISSING;
                    }
                    else
                    {
                        return LCT_STATUS.LCT_LT_DLL_NOT_FOUND;

                    }
                }

                try
                {
                    int ctr = 0;

                    // Up to four reachability checks, each failure followed by a 10 second sleep.
                    // Trace: ctr goes 0→1→2→3→4, and the fourth failure returns
                    // LCT_NO_CONNECTIVITY after 40 seconds. The sleeps block the task's thread,
                    // not the UI thread.
                    while (ctr <= 3)
                    {
                        if (Utils.isApipReachable())
                        {
                            break;
                        }

                        ctr += 1;
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "No Connectivity");
                        if (App.GetSourceApp() == "lca")
                        {
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Waiting for " + 10000 + "ms");
                        }
                        Thread.Sleep(10000);
                        if (ctr > 3)
                        {
                            return LCT_STATUS.LCT_NO_CONNECTIVITY;
                        }
                    }

                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Lcts Reachable.");

                    if (pDll != IntPtr.Zero)
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " LogTransport DLL loaded successfully");
                        // If the export is missing, the address is zero and
                        // GetDelegateForFunctionPointer throws. The inner catch turns that into
                        // LCT_LT_EXCEPTION.
                        IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, "LCTFileProcessor");

                        LCTFileProcessor fLCTFileProcessor = (LCTFileProcessor)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(LCTFileProcessor));

                        // The delegate is kept in a local for the length of the synchronous native
                        // call that receives it.
                        UploadCallbackFn uploadCallBack = new UploadCallbackFn(callbackHandler);

                        // Must be set before the native call, since callbackHandler divides by it.
                        // FileInfo.Length throws when the package is missing, and that ends in
                        // LCT_LT_EXCEPTION.
                        fileSize = new System.IO.FileInfo(@fileToUpload).Length;
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: File size is ", fileSize + "Bytes.");
                        // Blocks until the native upload finishes. The environment argument is
                        // passed as null.
                        var result = fLCTFileProcessor(fileToUpload, access_token, uploadCallBack, null);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", result.ToString());

                        // On failure, temp folders are removed only for "lca", so interactive
                        // users keep the ZXP they are told to share. On success they are removed
                        // for every source.
                        if (result != LCT_RETURN_CODE.LCT_RETURN_SUCCESS)
                        {
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Upload unsuccessful " + result.ToString());
                            if (App.GetSourceApp() == "lca")
                            {
                                DeleteTempLogCollectorFoldersZxp();
                            }

                            return LCT_STATUS.UPLOAD_ERROR;
                        }
                        else
                        {
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Upload successful " + result.ToString());
                            DeleteTempLogCollectorFoldersZxp();
                            return LCT_STATUS.UPLOAD_SUCCESS;
                        }

                    }
                    else
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LogTransport Dll Not Found");
                        return LCT_STATUS.LCT_LT_DLL_NOT_FOUND;
                    }
                }
                catch (Exception e)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", e.ToString());
                    return LCT_STATUS.LCT_LT_EXCEPTION;
                }
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Upload failed due to network exception" + e.ToString());
                return LCT_STATUS.UPLOAD_EXCEPTION;
            }
        }

        /// <summary>
        /// Delete all temporary log collector folders
        /// </summary>
        private void DeleteTempLogCollectorFoldersZxp()
        {
            // Removes the two temp working folders. Their names depend on whether the source is
            // "lca".
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Started Deleting. ");

            string tempFolder = Path.GetTempPath();
            // Plain concatenation works because GetTempPath returns a path ending in a separator.
            string lctZxpFolder = tempFolder + "LogCollectool_ZXP";
            string lctTempFolderLogs = tempFolder + "LogCollectool";

            if (App.GetSourceApp() == "lca")
            {
                lctZxpFolder = tempFolder + LCTConsts.LCA_LOGCOLLECTION_ZXP_FOLDER_NAME;
                lctTempFolderLogs = tempFolder + LCTConsts.LCA_LOGCOLLECTION_FOLDER_NAME;
            }
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Folders to Delete :: [" + lctZxpFolder + "] :: [" + lctTempFolderLogs + "]");

            // Each delete has its own try, so a failure on the first folder, such as a missing
            // directory, does not skip the second. Failures are only logged.
            try
            {
                Directory.Delete(lctZxpFolder, true);
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Unable to Delete Folder [" + lctZxpFolder + "]");
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Exception Occurred " + e.Message);
            }

            try
            {
                Directory.Delete(lctTempFolderLogs, true);
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Unable to Delete Folder [" + lctTempFolderLogs + "]");
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Exception Occurred " + e.Message);
            }
        }


        /// <summary>
        /// Event handler for the upload button, also called directly in silent mode.
        /// </summary>
        private async void onUpload(Object sender, System.Windows.RoutedEventArgs e)
        {
            // Disabling the button and hiding cancel stops a second upload from starting while one
            // runs. Only the connectivity retry path enables the button again.
            uploadButton.IsEnabled = false;
            cancelButton.Visibility = Visibility.Hidden;

            if (App.ShowUI())
            {
                bs.Start(spinner);
            }
            // A task started this way runs uploadZip on the thread pool, so the sleeps and the
            // native call do not freeze the UI. The await resumes on the UI thread, and Result is
            // already available there, so reading it does not block.
            Task<LCT_STATUS> task = new Task<LCT_STATUS>(uploadZip);
            task.Start();
            await task;

            // we got back to the synchronization context.
            // Use the result.
            var result = task.Result;

            if (App.ShowUI())
            {
                bs.Stop(spinner);
            }

            // Every "lca" result goes to CheckUploadStatusLCA, which ends the process. The
            // branches below serve the other sources.
            if (App.GetSourceApp() == ("lca"))
            {
                CheckUploadStatusLCA(result);
            }
            else if (result.Equals(LCT_STATUS.UPLOAD_EXCEPTION))
            {
                System.Windows.MessageBox.Show("Unexpected error occurred.\nPlease try again later.");
                close();
            }
            else if ((result.Equals(LCT_STATUS.LCT_DLL_INVALID_SIGNATURE)) || (result.Equals(LCT_STATUS.LCT_DLL_NOT_SIGNED)))
            {
                System.Windows.MessageBox.Show("Download of Log Collector Tool is corrupted.\nPlease download the tool again.");
                close();
            }
            else if (result.Equals(LCT_STATUS.UPLOAD_ERROR))
            {
                // For "cct", each failure shows a message box and shuts down. Other sources are
                // sent to the Completion page with a message, except where a branch closes
                // directly.
                if (App.GetSourceApp().Equals("cct"))
                {
                    System.Windows.MessageBox.Show("Exception in uploading logs. Please re-run the tool or share the ZXP file with Adobe Customer Care.");
                    close();
                }
                else
                {
                    Utils.Data.setMessage("Exception in uploading logs. Please re-run the tool or share the ZXP file with Adobe Customer Care.");
                    NavigationService.Navigate(new Completion());
                }
            }
            else if ((result.Equals(LCT_STATUS.LCT_LT_DLL_NOT_FOUND)))
            {
                // ERROR_LCA_LOGTRANSPORT_DLL_MISSING is returned only for "lca", so for these
                // sources a missing DLL always arrives here as LCT_LT_DLL_NOT_FOUND.
                if (App.GetSourceApp().Equals("cct"))
                {
                    System.Windows.MessageBox.Show("LogTransport.dll not found. \nPlease, Share the ZXP file with Adobe Customer Care.");
                    close();
                }
                else
                {
                    System.Windows.MessageBox.Show("Download of Log Collector Tool is corrupted.\nPlease download the tool again.");
                    close();
                }
            }
            else if (result.Equals(LCT_STATUS.LCT_LT_EXCEPTION))
            {
                System.Windows.MessageBox.Show("Unexpected error occurred.\nPlease try again later.");
                close();
            }
            else if (result.Equals(LCT_STATUS.UPLOAD_SUCCESS))
            {
                if (cancelButton.IsPressed)
                {
                    messageLogger.LogMessage("Upload :: onUpload :: ", "User Action Cancel");
                }
                Utils.Data.setMessage("You will receive a confirmation mail at your registered email ID with the log upload status.");
                NavigationService.Navigate(new Completion());
            }
            else
            {
                // Reached for LCT_NO_CONNECTIVITY and any status not listed above. The third
                // failure (count 2) sends the user to the completion page and ends here.
                if (count < 3)
                {
                    if (count == 2)
                    {
                        System.Windows.MessageBox.Show("No connectivity detected.");
                        Utils.Data.setMessage("Connectivity issue detected. Please share the ZXP file with Adobe Customer Care.");
                        NavigationService.Navigate(new Completion());
                        return;
                    }
                    System.Windows.MessageBox.Show("Internet connection is required.\nPlease check your connection and try again.");
                    uploadButton.IsEnabled = true;
                    count++;
                }
            }
        }

        /// <summary>
        /// Maps each status to a process ending. UPLOAD_EXCEPTION, UPLOAD_ERROR and
        /// LCT_NO_CONNECTIVITY all exit with ERROR_LCA_UNABLE_TO_UPLOAD. Both signing failures exit
        /// with ERROR_LCA_DLL_NOT_SIGNED. Unknown statuses exit with ERROR_LCA_UNKNOWN_EXCEPTION.
        /// Success instead shuts down normally, which gives exit code 0.
        /// </summary>
        private void CheckUploadStatusLCA(LCT_STATUS uploadStatus)
        {
            if (uploadStatus == LCT_STATUS.UPLOAD_EXCEPTION)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "exception occurred while uploading.");
                close((int)LCT_STATUS.ERROR_LCA_UNABLE_TO_UPLOAD);
            }
            else if (uploadStatus == LCT_STATUS.ERROR_LCA_LOGTRANSPORT_DLL_MISSING)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCT_LT_DLL_MISSING");
                close((int)LCT_STATUS.ERROR_LCA_LOGTRANSPORT_DLL_MISSING);
            }
            else if ((uploadStatus == LCT_STATUS.LCT_DLL_INVALID_SIGNATURE) || (uploadStatus.Equals(LCT_STATUS.LCT_DLL_NOT_SIGNED)))
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCT_DLL_INVALID_SIGNATURE or LCT_DLL_NOT_SIGNED");
                close((int)LCT_STATUS.ERROR_LCA_DLL_NOT_SIGNED);
            }
            else if (uploadStatus == LCT_STATUS.UPLOAD_ERROR)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Upload Error");
                close((int)LCT_STATUS.ERROR_LCA_UNABLE_TO_UPLOAD);
            }
            else if (uploadStatus == LCT_STATUS.LCT_LT_EXCEPTION)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCT_LT_EXCEPTION");
                close((int)LCT_STATUS.ERROR_LCA_LT_EXCEPTION);
            }
            else if (uploadStatus == LCT_STATUS.UPLOAD_SUCCESS)
            {
                try // change log file name to zxp name
                {
                    // The copy-then-delete acts as a rename that overwrites any earlier target.
                    // For example, a log named "run.log" becomes "run.log_<package>.zxp" in the
                    // same folder.
                    string fileLocation = App.GetlogFileDir() + "\\" + App.GetlogFilenName();
                    string logFileRenameLocation = fileLocation + "_" + _logPath;

                    if (File.Exists(fileLocation))
                    {
                        File.Copy(fileLocation, logFileRenameLocation, true);
                        File.Delete(fileLocation);
                    }
                    // The stored log name is updated even when the file did not exist, so later
                    // logging goes to the new name.
                    App.SetlogFilenName(App.GetlogFilenName() + "_" + _logPath);
                }
                catch (Exception e)
                {
                    messageLogger.LogMessage("Upload::CheckUploadStatusLCA :: Unnable to rename the log file ", e.ToString());
                }
                // Shutdown runs only after the rename attempt; a rename failure is logged and does
                // not stop it.
                close();
            }
            else if (uploadStatus == LCT_STATUS.LCT_NO_CONNECTIVITY)
            {
                messageLogger.LogMessage("Upload Task :: ", " No Internet Connectivity");
                close((int)LCT_STATUS.ERROR_LCA_UNABLE_TO_UPLOAD);
            }
            else
            {
                messageLogger.LogMessage("Upload Task :: ", " Unknown Exception");
                close((int)LCT_STATUS.ERROR_LCA_UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Setting it raises PropertyChanged so bindings on this page, its own DataContext,
        /// refresh.
        /// </summary>
        public String LogPath
        {
            get { return _logPath; }
            set { _logPath = value; OnPropertyChanged("LogPath"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local before the null check keeps a concurrent unsubscribe from
        /// causing a null invocation. LogPath passes its name explicitly, so CallerMemberName is
        /// not used there.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Orderly WPF shutdown with exit code 0. With explicit mode, only this call ends the
        /// application.
        /// </summary>
        private void close()
        {
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Ends the process at once with the given code, without WPF's shutdown sequence. The
        /// calling process reads the code.
        /// </summary>
        private void close(int exitCode)
        {
            Environment.Exit(exitCode);
        }
        /// <summary>
        /// Leaves the ZXP in place and moves to the Completion page. The application keeps running.
        /// </summary>
        private void onCancel(Object sender, System.Windows.RoutedEventArgs e)
        {
            Utils.Data.setMessage("Please share the ZXP file with Adobe Customer Care.");
            NavigationService.Navigate(new Completion());
        }
    }
}
