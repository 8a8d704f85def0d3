/*
 * Drives the log-collection workflow once the user continues, or at once when the user agreement
 * is switched off. onContinue runs Parser.xmlParsingWrapper on a background task and maps the
 * status it returns to a message, an exit code or the next step. For "cct" it also copies the
 * finished ZXP into a temp folder. It then asks IMSLibWrapper about the signed-in user and goes on
 * to Upload or Completion, or shuts the app down. All steps read their settings from App and share
 * one static Logger and one BusySpinner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    public partial class Confirmation : Page
    {
        /// <summary>
        /// Matched as exact process names by Process.GetProcessesByName, which takes names without
        /// the ".exe" extension; the order here is the order in which running ones are listed to
        /// the user.
        /// </summary>
        private static String[] processNameList = { "Fresco", "Photoshop", "XD", "Illustrator" , "XD (Dev)" , "XD (Prerelease)", "Fresco-Dev", "Creative Cloud"};
        /// <summary>
        /// Shared by every instance; each entry is prefixed with the declaring type and method
        /// name, read through reflection at the call site.
        /// </summary>
        static Logger messageLogger = new Logger();
        const int ABNORMAL_EXIT_CODE = 1;
        /// <summary>
        /// Started whenever Continue begins work, but stopped only on the token-present UI path
        /// just before navigating; every other path ends in navigation, exit or shutdown.
        /// </summary>
        BusySpinner wait;

        public Confirmation()
        {
            InitializeComponent();
            wait = new BusySpinner();
            // With the agreement off, the page does not wait for a click and runs the Continue
            // handler at once; null sender and args are fine because the handler never reads them.
            if (App.GetShowUserAgreement() == "no")
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Show UserAgreement is false so, Calling LogCollection directly");
                onContinue(null,null);
            }
        }

        /// <summary>
        /// Returns the entries of processNameList that have at least one running process; an empty
        /// list means none were found. It is called only on the agreement-"yes" branch of
        /// onContinue.
        /// </summary>
        List<String> checkRunningProcess()
        {
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: Checking if Fresco, Photoshop, Illustrator and Xd processes are running");
            List<String> processList = new List<String>();
            foreach (var processName in processNameList)
            {   
                // Each name costs a full process snapshot; only whether the array is non-empty
                // matters, so several instances of one app still add the name once.
                if (Process.GetProcessesByName(processName).Length > 0)
                {
                    processList.Add(processName);
                }
            }
            return processList;
        }
        /// <summary>
        /// Runs on a thread-pool task and turns any exception from Parser into LCT_ZXP_EXCEPTION,
        /// so awaiting the task yields a status instead of throwing for parser failures.
        /// </summary>
        LCT_STATUS logCollection()
        {
            LCT_STATUS status;
            try
            {
                var parser = new Parser();
                status = parser.xmlParsingWrapper();
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Info Failed :: " + e.Message + e.StackTrace);
                return LCT_STATUS.LCT_ZXP_EXCEPTION;
            }
            return status;
        }
  
        /// <summary>
        /// async void, so nothing above it sees its exceptions; the outer catch is their only
        /// handler. Every branch below ends by navigating, shutting down or exiting the process.
        /// </summary>
        async void onContinue(Object sender, RoutedEventArgs e)
        {
            try
            {
                // The "lca" path hides the window and never shows the confirmation UI. Only an
                // invalid config file stops it; any other collection status goes straight to
                // Upload with the token App supplies.
                if (App.GetSourceApp() == "lca")
                {
                    Application.Current.MainWindow.Visibility = Visibility.Hidden;
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Source is LCA. Running LCT without UI");
                    // Created and then started on the default scheduler, so collection runs off
                    // the UI thread; the await resumes on the UI thread, which NavigationService
                    // and MessageBox need.
                    var logCollectionTask = new System.Threading.Tasks.Task<LCT_STATUS>(logCollection);
                    logCollectionTask.Start();
                    await logCollectionTask;
                    if (logCollectionTask.Result == LCT_STATUS.ERROR_LCA_CONFIG_FILE_INVALID)
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "CONFIG FILE INVALID");
                        // Callers read the exit codes, 53 here and 61 in the catch, so their
                        // values must not change.
                        Environment.Exit((int)LCT_STATUS.ERROR_LCA_CONFIG_FILE_INVALID);
                    }
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "SorceApp :: LCA, Uploading Silently");
                    NavigationService.Navigate(new Upload(App.GetIMSToken()));
                    return;
                }
                // The ShowUI path skips the process check. The agreement-"yes" path checks for
                // conflicts, and when neither applies collection starts with no check and no
                // spinner.
                if (App.ShowUI())
                {
                    contButton.IsEnabled = false;
                    wait.Start(spinner);
                }
                else if (App.GetShowUserAgreement() == "yes")
                {
                    contButton.IsEnabled = false;
                    wait.Start(spinner);
                    List<String> runningprocessList = checkRunningProcess();
                    string messagePrefix = "The following processes are running: \n";
                    string messageSuffix = "\nPlease quit the applications before running the tool";
                    // For example, two matches are joined as "A, B" between the prefix and suffix.
                    // MessageBox.Show blocks until dismissed, so the process exits only after the
                    // user closes the box.
                    if (runningprocessList.Count > 0)
                    {
                        string processString = string.Join(", ", runningprocessList);
                        MessageBox.Show(messagePrefix + processString + messageSuffix);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Conflicting Processes found running. Closing LCT with ERROR_LCT_CONFLICTING_PROCESS");
                        Environment.Exit((int)LCT_STATUS.ERROR_LCT_CONFLICTING_PROCESS);
                    }
                }
                var collectLogTask = new System.Threading.Tasks.Task<LCT_STATUS>(logCollection);
                collectLogTask.Start();
                await collectLogTask;
                // Both signature failures end the run. "cct" gets a short signature message; any
                // other source is told the download is corrupted.
                if (collectLogTask.Result == LCT_STATUS.LCT_DLL_INVALID_SIGNATURE || collectLogTask.Result == LCT_STATUS.LCT_DLL_NOT_SIGNED)
                {
                    if (App.GetSourceApp().Equals("cct"))
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: LCT Signature Invalid");
                        MessageBox.Show("DLL Signature not valid.\n");
                        close();
                        return;
                    }
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: LCT Signature Invalid.");
                    MessageBox.Show("Download of Log Collector Tool is corrupted.\nPlease download the tool again.");
                    close();
                    return;
                }
                else if (collectLogTask.Result == LCT_STATUS.LCT_ZXP_EXCEPTION)
                {
                    if (App.GetSourceApp().Equals("cct"))
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: LCT ZXP Invalid.");
                        MessageBox.Show("Excepiton while signing the collected logs zip File.\n");
                        close();
                        return;
                    }
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: LCT ZXP Invalid.");
                    MessageBox.Show("Download of Log Collector Tool is corrupted.\nPlease download the tool again.");
                    close();
                    return;
                }
                else if (collectLogTask.Result == LCT_STATUS.LCT_ZXP_SUCCESS && App.GetSourceApp().Equals("cct"))
                {
                    //copy zxp to temp folder
                    string currentFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "LogCollector") + "\\" + Utils.getZXPFileName() + ".zxp";
                    // Path.GetTempPath returns a path ending in a separator, so plain
                    // concatenation yields a folder directly inside the temp directory.
                    string filePath = Path.GetTempPath() + "CloudDocsCacheCleanerTool";
                    string finalFilePath = filePath + "\\" + Utils.getZXPFileName() + ".zxp";

                    //delete the directory
                    try
                    {
                        // The folder is removed first, recursively, because File.Copy below does
                        // not overwrite, and a ZXP left from an earlier run would make it throw. A
                        // failed delete is logged and the run goes on.
                        if (Directory.Exists(filePath))
                        {
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Dir Already Exist [" + filePath + "]");
                            Directory.Delete(filePath, true);
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Deleted Dir [" + filePath + "]");
                        }
                    }
                    catch (Exception delex)
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Unable to delete dir " + filePath);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", delex.Message + delex.StackTrace);

                    }

                    //create dir in temp
                    try
                    {
                        // Only created when the agreement is "yes"; with "no" the folder does not
                        // exist after the delete, so the copy below is skipped too.
                        if (App.GetShowUserAgreement().ToLower().Equals("yes") && !(Directory.Exists(filePath))) //create temp folder if not existing.
                        {
                            Directory.CreateDirectory(filePath);
                            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Created Dir [" + filePath + "]");
                        }
                    }
                    catch (Exception diex)
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Unable to create dir " + filePath);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", diex.Message + diex.StackTrace);

                    }

                    //copy zxp from "Desktop\LogCollector" folder to Temp\CloudDocsCacheCleanerTool
                    try
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Copying file from [" + currentFilePath + "] to [" + finalFilePath + "]");
                        // If the earlier delete failed and the same file is still there, File.Copy
                        // throws and the catch ends the process with LCT_FILE_MOVE_EXCEPTION.
                        if (App.GetShowUserAgreement().ToLower().Equals("yes") && Directory.Exists(filePath)) //copy zxp in temp folder if existing. else nothing
                        {
                            File.Copy(currentFilePath, finalFilePath);
                        }
                    }
                    catch (Exception copyEx)
                    {
                        // With the agreement "no", the console is told where the ZXP is before the
                        // process exits with the file-move code.
                        if (App.GetShowUserAgreement().ToLower().Equals("no"))
                        {
                            Console.WriteLine("ZXP Present at :: " + currentFilePath);
                        }
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Unable to move file from " + currentFilePath + " to " + finalFilePath);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", copyEx.Message + copyEx.StackTrace);
                        Console.WriteLine("Please re-run the tool.");
                        Environment.Exit((int)LCT_STATUS.LCT_FILE_MOVE_EXCEPTION);
                    }

                    Console.WriteLine("\nZXP " + currentFilePath + " created.");
                    // Silent send "no" ends the run here once the ZXP exists; "yes" falls through
                    // to the sign-in check and upload.
                    if (App.GetSilentSend().Equals("no"))
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: ZXP File Created at " + Utils.getZXPFileName());
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: Completed ZXP Creation");
                        close();
                        return;
                    }
                }
                // The wrapper instance is kept because getToken on the same object supplies the
                // token passed to Upload after a successful check.
                var nglWrapper = new IMSLibWrapper();
                var status = nglWrapper.checkSignInUser();
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Status | " + status);
                // Each failure status below shows its own message and shuts down; the order of the
                // checks does not matter because each compares one exact status.
                if (status == LCT_STATUS.LCT_DLL_NOT_SIGNED || status == LCT_STATUS.LCT_DLL_INVALID_SIGNATURE)
                {
                    MessageBox.Show("LCTNative not signed.\nDownload of Log Collector Tool is corrupted.\nPlease download the tool again.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.ERROR_LCT_NATIVE_NOT_FOUND)
                {
                    MessageBox.Show("LCTNative not found.\nDownload of Log Collector Tool is corrupted.\nPlease download the tool again.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.LCT_NO_CONNECTIVITY)
                {
                    MessageBox.Show("No Connectivity Detected.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.NGL_ERROR_EMPTY_APPCONFIG)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "NGL_ERROR_EMPTY_APPCONFIG");
                    MessageBox.Show("Error occurred in LCTNative.\nPlease try again later.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.NGL_ERROR_NULL_CONTROLLER)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "NGL_ERROR_NULL_CONTROLLER");
                    MessageBox.Show("Error occurred in LCTNative.\nPlease try again later.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.NGL_UNKNOWN_ERROR)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "NGL_UNKNOWN_ERROR");
                    // Message and tip are stored in Utils.Data before navigating, so the
                    // Completion page has them ready. For "cct" with silent send "yes" there is no
                    // Completion page, only a box and shutdown.
                    Utils.Data.setMessage("Please share the ZXP file with Adobe Customer Care.");
                    Utils.Data.setTip("For sharing log file automatically with Adobe Customer Care, Please sign-in to Creative Cloud and rerun the tool.");
                    // Compared case-insensitively here, while the token-missing branch below
                    // compares the same settings case-sensitively.
                    if (App.GetSourceApp().ToLower().Equals("cct") && App.GetSilentSend().ToLower().Equals("yes"))
                    {
                        MessageBox.Show("For sharing log file automatically with Adobe Customer Care, Please sign -in to Creative Cloud and rerun the tool.");
                        close();
                    }
                    else
                    {
                        NavigationService.Navigate(new Completion());
                    }
                    return;
                }
                else if (status == LCT_STATUS.NGL_ERROR_MISMATCH_EXECTUTABLE || status == LCT_STATUS.NGL_ERROR_PARAMETER_MISMATCH
                    || status == LCT_STATUS.NGL_ERROR_PIPE_CLIENT_CREATION || status == LCT_STATUS.NGL_ERROR_PIPE_CLIENT_UNKNOWN
                    || status == LCT_STATUS.NGL_ERROR_PROCESS_HANDLE)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "NGL Error in LCTNAtive process and error is " + status.ToString() 
                        + " and status is : "+ status);
                    MessageBox.Show("Error occurred in LCTNative.\nPlease try again later.");
                    close();
                    return;
                }
                else if (status == LCT_STATUS.LCT_IMS_ACCESS_TOKEN_NOT_PRESENT)
                {
                    // Only "cct" with silent send "yes" stops here. Every other mix goes to
                    // Completion with the share-the-ZXP message, because the ZXP was already
                    // produced.
                    if (App.GetSourceApp().Equals("cct") && App.GetSilentSend().Equals("yes"))
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "LCT_IMS_ACCESS_TOKEN_NOT_PRESENT");
                        MessageBox.Show("Log Collector was unable to fetch IMS Token.\nPlease Login into CCD and try again.");
                        close();
                        return;
                    }
                    else
                    {
                        Utils.Data.setMessage("Please share the ZXP file with Adobe Customer Care.");
                        Utils.Data.setTip("For sharing log file automatically with Adobe Customer Care, Please sign-in to Creative Cloud and rerun the tool.");
                        NavigationService.Navigate(new Completion());
                    }
                    return;
                }
                else if (status == LCT_STATUS.LCT_IMS_ACCESS_TOKEN_PRESENT || status == LCT_STATUS.NGL_FETCH_IMS_TOKEN_SUCCESS)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Default user is present on machine, login not required");
                    // Under ShowUI the spinner is stopped before navigating. Without UI, silent
                    // send "yes" still uploads, and anything else shuts down without uploading.
                    if (App.ShowUI())
                    {
                        wait.Stop(spinner);
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Uploading File");
                        NavigationService.Navigate(new Upload(nglWrapper.getToken()));
                        return;
                    }
                    else if (App.GetSilentSend() == "yes")
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " SilentSend is Yes. Calling Upload");
                        NavigationService.Navigate(new Upload(nglWrapper.getToken()));
                        return;
                    }
                    else
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Closing Application as SilendSend is False");
                        close();
                        return;
                    }
                }
                else
                {
                    // Any status not matched above, including codes added to LCT_STATUS later,
                    // ends here with the generic native-error message.
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", String.Format("Some Exception occurred while fetching token via NGL. Status: {0} ", status));
                    MessageBox.Show("Error occurred in LCTNative.\nPlease try again later.");
                    close();
                    return;
                }
            }
            catch (Exception ex)
            {
                // For "lca" the window is hidden, so the process exits with the unknown-exception
                // code before any dialog. Other sources see a box and a normal shutdown.
                if (App.GetSourceApp() == "lca")
                {
                    messageLogger.LogMessage(this.GetType().Name, " :: " + ex.Message + ex.StackTrace);
                    Environment.Exit((int)LCT_STATUS.ERROR_LCA_UNKNOWN_EXCEPTION);
                }
                MessageBox.Show("Unexpected error occurred.\nPlease try again later.");
                close();
            }
        }

        /// <summary>
        /// Switching to OnExplicitShutdown first makes Shutdown the only thing that ends the app.
        /// Application.Shutdown with no argument exits with code 0, unlike the Environment.Exit
        /// calls that report a status.
        /// </summary>
        void close()
        {
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }
        void onCancel(Object sender, RoutedEventArgs e)
        {
            // "cct" gets a distinct exit code for cancelling; every other source shuts down
            // normally with code 0.
            if (App.GetSourceApp().Equals("cct"))
            {
                Environment.Exit((int)LCT_STATUS.LCT_USER_CANCELLED_WORKFLOW);
            }
            close();
        }
    }
}
