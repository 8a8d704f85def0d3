/*
 * Sets up the main window, which writes to a shared log file and then opens one of two pages in
 * its frame when it loads. The nested Logger works out the log folder, passes it to App, and
 * appends timestamped lines to a single file. A Logger field is created with the window, so the
 * log path is fixed before any UI code runs. On load, the App settings decide between the user
 * agreement page and the confirmation page.
 */
using LogCollectorTool.BrowserHandler;
using System.Windows;
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace LogCollectorTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public static class LCTConsts
        {
            public static string lctRestURL = "https://logcollector.example/";
            public static string p12_password = "<p12-password>";
            public static string LCA_LOGCOLLECTION_FOLDER_NAME = "LogCollectorLCA";
            public static string LCA_LOGCOLLECTION_ZXP_FOLDER_NAME = "LogCollectorLCA_ZXP";
        }

        /// <summary>
        /// Every member has an explicit value, so casting to int gives stable codes: 51 to 66 are
        /// one group of errors, and 100 onward is a second group that skips 135 to 139.
        /// </summary>
        public enum LCT_STATUS
        {
            ERROR_LCA_SOURCE_INVALID = 51,
            ERROR_LCA_HOSTNAME_INVALID = 52,
            ERROR_LCA_CONFIG_FILE_INVALID = 53,
            ERROR_LCA_IMS_TOKEN_NOT_FOUND = 54,
            ERROR_LCA_LOGTRANSPORT_DLL_MISSING = 55,
            ERROR_LCA_UNABLE_TO_COLLECT_LOG = 56,
            ERROR_LCA_UNABLE_TO_UPLOAD = 57,
            ERROR_LCA_ZXP_EXCEPTION = 58,
            ERROR_LCA_DLL_NOT_SIGNED = 59,
            ERROR_LCA_LT_EXCEPTION = 60,
            ERROR_LCA_UNKNOWN_EXCEPTION = 61,
            ERROR_LCA_ANOTHER_INSTANCE_RUNNING = 62,
            ERROR_LCA_INVALID_ENVIRONMENT = 63,
            ERROR_LCA_ELEVATED_PRIVILEGE = 64,
            ERROR_LCA_TIMEOUT = 65,
            ERROR_LCA_PATH_MISSING = 66,

            LCT_IMS_DEFAULT_USER_PRESENT = 100,
            LCT_IMS_DEFAULT_USER_NOT_PRESENT = 101,
            LCT_IMS_SERVER_ERROR = 102,
            LCT_IMS_CLIENT_EXCEPTION = 103,
            LCT_IMS_BUDDYGROUP_ERROR = 104,
            LCT_IMS_DLL_NOT_PRESENT = 105,
            LCT_IMS_ACCESS_TOKEN_PRESENT = 106,
            LCT_IMS_ACCESS_TOKEN_NOT_PRESENT = 107,
            LCT_FUNCTION_CREATION_SUCCESS = 108,
            LCT_FUNCTION_CREATION_EXCEPTION = 109,
            LCT_ZXP_EXCEPTION = 110,
            LCT_ZXP_SUCCESS = 111,
            LCT_ZXP_DLL_NOT_PRESENT = 112,
            UPLOAD_ERROR = 113,
            UPLOAD_SUCCESS = 114,
            UPLOAD_EXCEPTION = 115,
            CB_NULL = 116,
            CB_SUCCESS = 117,
            CB_ERROR = 118,
            FOLDER_IN_USE_EXCEPTION = 119,
            NETWORK_ERROR = 120,
            LCT_LT_EXCEPTION = 121,
            LCT_NO_CONNECTIVITY = 122,
            LCT_DLL_NOT_SIGNED = 123,
            LCT_DLL_INVALID_SIGNATURE = 124,
            LCT_DLL_VALID = 125,
            LCT_LT_DLL_NOT_FOUND = 126,
            LCT_UA_SS_ENV_PARAMETERS_NOT_FOUND = 127,
            LCT_INSTANCE_ALREADY_RUNNING = 128,
            LCT_PARSING_EXCEPTION = 129,
            LCT_UA_CANCEL = 130,
            LCT_CONFIRMATION_CANCEL = 131,
            LCA_ZXP_CREATED = 132,
            ERROR_LCT_CONFLICTING_PROCESS = 133,
            ERROR_LCT_COPY_EXCEPTION = 134,
            NGL_ERROR_EMPTY_APPCONFIG = 140,
            NGL_ERROR_NULL_CONTROLLER = 141,
            NGL_UNKNOWN_ERROR = 142,
            NGL_ERROR_PARAMETER_MISMATCH = 143,
            NGL_ERROR_PIPE_CLIENT_TIMEOUT = 144,
            NGL_ERROR_PIPE_CLIENT_UNKNOWN = 145,
            NGL_ERROR_PIPE_CLIENT_CREATION = 146,
            NGL_ERROR_MISMATCH_EXECTUTABLE = 147,
            NGL_ERROR_PROCESS_HANDLE = 148,
            ERROR_LCT_NATIVE_NOT_FOUND = 149,
            NGL_FETCH_IMS_TOKEN_SUCCESS = 150,
            CONFIGURED_FOR_ELEVATION = 151,
            ERROR_CREATING_ZIPFILE = 152,
            LCT_FILE_MOVE_EXCEPTION = 153,
            LCT_USER_CANCELLED_WORKFLOW = 154,
        }

        public class Logger
        {
            /// <summary>
            /// Static, so it is shared by all Logger instances: the most recently built Logger sets
            /// the file that every instance writes to.
            /// </summary>
            static string logfileName;
            public Logger()
            {
                // The target folder is LocalApplicationData\Temp\Lct.
                string logDirPath = Path.Combine(Environment.GetFolderPath(Environment.

                SpecialFolder.LocalApplicationData), "Temp", "Lct");

                // If the folder can't be created, the code falls back to the parent Temp folder
                // without creating it.
                try
                {
                    Directory.CreateDirectory(logDirPath);
                }
                catch (Exception)
                {
                    logDirPath = Path.Combine(Environment.GetFolderPath(Environment.

                    SpecialFolder.LocalApplicationData), "Temp");

                }
                // The chosen folder is sent to App, which also supplies the bare file name that is
                // joined to it.
                App.SetlogFileDir(logDirPath);
                logfileName = Path.Combine(logDirPath, App.GetlogFilenName());


            }

            /// <summary>
            /// Uses the given path as it is, with no folder setup, and redirects the shared file
            /// for every Logger.
            /// </summary>
            public Logger(string fileName)
            {
                logfileName = fileName;
            }

            public void LogMessage(string strCategory, string strMessage)
            {
                // FileMode.Append creates the file if it is missing, and each call opens and
                // closes it, so no handle stays open between messages.
                using (StreamWriter w = new StreamWriter(new FileStream(logfileName, FileMode.Append)))
                {
                    // The timestamp keeps hundredths of a second, and category and message are
                    // joined with no separator, so callers end the category with " :: ".
                    w.WriteLine("[{0}] {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff"),

                        strCategory, strMessage);
                }
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so the log folder is chosen before
        /// InitializeComponent.
        /// </summary>
        Logger messageLogger = new Logger();

        public MainWindow()
        {
            InitializeComponent();

            this.Loaded += MainWindow_Loaded;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Passing an empty string to the Win32 SetDllDirectory removes the current directory
            // from the DLL search path.
            NativeMethods.SetDllDirectory("");
        }

        /// <summary>
        /// Runs the load logic without a Loaded event; the handler ignores both arguments, so
        /// passing nulls is harmless.
        /// </summary>
        public void MainWindow_Loaded_Wrapper()
        {
            MainWindow_Loaded(null, null);
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The string comparison is exact and case-sensitive, so only "yes" forces the
            // agreement when ShowUI returns false.
            if (App.ShowUI() || (App.GetShowUserAgreement() == "yes"))
            {
                // The category has the form "DeclaringType :: MethodName :: ".
                messageLogger.LogMessage(MethodBase.

                GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name

                + " :: ", "Showing UserAgreement");
                PagesFrame.NavigationService.Navigate(new UserAgreement());

            }
            else
            {

                messageLogger.LogMessage(MethodBase.GetCurrentMethod().

                DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name

                + " :: ", "Not Showing UserAgreement");

                // Skips the agreement and goes straight to the confirmation page.
                PagesFrame.NavigationService.Navigate(new Confirmation());
            }
        }
    }
}
