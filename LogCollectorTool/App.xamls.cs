/*
 * Starts the WPF application either as an interactive tool (no command-line arguments) or as a
 * helper launched by another program that passes key=value arguments. OnStartup builds the table
 * of allowed values, parses and validates the arguments into static fields, then takes a named
 * mutex so a second instance shuts down. Parsing, validation and startup failures end the process
 * with an LCT_STATUS exit code. For source app lca it renames the log file after the process id,
 * deletes old output files and runs an elevation check; for cct it switches to a different log
 * file name. The static getters and setters hold these settings for the rest of the program, and
 * OnExit releases the mutex.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Data.SqlTypes;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        /// <summary>
        /// Command-line arguments captured in OnStartup; empty when the program is started
        /// directly.
        /// </summary>
        public static String[] args;
        private MainWindow.Logger messageLogger = new MainWindow.Logger();
        /// <summary>
        /// Allowed values keyed by sourceapp, hostname and environment; null until
        /// InitParameterMapping runs, so the Validate methods must not be called before it.
        /// </summary>
        public Dictionary<String, List<String>> sourceAppAndHostnameDict;
        /// <summary>
        /// Selected target environment; SetEnvironment maps only the strings stage and prod onto
        /// it.
        /// </summary>
        public enum LCT_ENV
        {
            PROD = 1,
            STG = 2
        }

        /// <summary>
        /// Named mutex taken in OnStartup; createdNew records whether this process created it,
        /// which decides both the single-instance check and whether OnExit releases it.
        /// </summary>
        private static System.Threading.Mutex mut = null;
        private static Boolean createdNew = false;
        /// <summary>
        /// True only when no arguments were passed; together with a user-agreement value of yes it
        /// decides whether the main window is shown.
        /// </summary>
        private static bool showUI = false;
        /// <summary>
        /// An empty string here and in silentSend means the argument was not given, which
        /// ValidateParameters rejects unless the source app is lca, where both are forced.
        /// </summary>
        private static string showUserAgreement = "";
        private static string silentSend = "";
        private static string configFilePath = "";
        private static string hostname = "";
        private static string sourceApp = "";
        private static string IMSToken = "";
        /// <summary>
        /// Defaults to prod, so a launch without an ENV argument still passes the environment
        /// check.
        /// </summary>
        private static string env = "prod";
        /// <summary>
        /// Default log file name; OnStartup replaces it with the process id for lca or a fixed name
        /// for cct.
        /// </summary>
        private static String logFileName = "AdobeLogCollectorTool.log";
        private static String logFileDir = "";
        /// <summary>
        /// Stays no unless the elevation check in OnStartup reports true for an lca launch.
        /// </summary>
        private static String elevationMode = "no";
        public static LCT_ENV lctEnv = LCT_ENV.PROD;

        public App()
        {
            messageLogger.LogMessage("================ Started New Session =============", "");
            messageLogger.LogMessage("Product Version :: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), "");

            // The three handlers below only log; the dispatcher and task handlers also mark the
            // exception handled so the process keeps running.
            this.DispatcherUnhandledException += OnDispatcherUnhandledException;

            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The AppDomain event offers no way to cancel termination, so this handler can only
            // record the exception.
            messageLogger.LogMessage("AppDomainUnhandledException:: ", (e.ExceptionObject as Exception).ToString());
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking it handled stops WPF from ending the application for exceptions thrown on
            // the UI thread.
            e.Handled = true;
            messageLogger.LogMessage("DispatcherUnhandled:: ", e.Exception.ToString());
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // SetObserved keeps an unobserved faulted task from being escalated by the runtime.
            e.SetObserved();
            messageLogger.LogMessage("UnobservedTaskException:: ", e.Exception.ToString());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Only the process that created the mutex owns it, since it was requested with initial
            // ownership, so a second instance must not release it.
            if (createdNew)
                mut.ReleaseMutex();

            // if launched from CCT, close the process
            if (GetSourceApp().Equals("cct") && ShutdownMode == ShutdownMode.OnLastWindowClose)
            {
                // Ends the process outright with exit code 1 instead of returning through the
                // normal WPF shutdown; the cct comparison relies on SourceApp having been
                // lowercased during parsing.
                Environment.Exit(1);
            }
        }

        public static Boolean ShowUI()
        {
            return showUI;
        }

        public static string GetlogFileDir()
        {
            return logFileDir;
        }

        public static void SetlogFileDir(String logFileDir)
        {
            App.logFileDir = logFileDir;
        }

        public static string GetElevationMode()
        {
            return elevationMode;
        }

        public static void SetElevationMode(String elevationmode)
        {
            App.elevationMode = elevationmode;
        }

        public static string GetlogFilenName()
        {
            return logFileName;
        }

        public static void SetlogFilenName(String logFileName)
        {
            App.logFileName = logFileName;
        }

        public static string GetShowUserAgreement()
        {
            return showUserAgreement;
        }

        public static void SetShowUserAgreement(String showUserAgreement)
        {
            App.showUserAgreement = showUserAgreement;
        }

        public static string GetSilentSend()
        {
            return silentSend;
        }

        public static void SetSilentSend(String silentSend)
        {
            App.silentSend = silentSend;
        }

        public static string GetConfigFilePath()
        {
            return configFilePath;
        }

        public static void SetConfigFilePath(String configFilePath)
        {
            App.configFilePath = configFilePath;
        }

        public static string GetHostName()
        {
            return hostname;
        }

        public static void SetHostName(String hostname)
        {
            App.hostname = hostname;
        }

        public static string GetSourceApp()
        {
            return sourceApp;
        }

        public static void SetSourceApp(String sourceApp)
        {
            App.sourceApp = sourceApp;
        }

        /*
         * method to read IMS token from token file path
         */
        public static void SetIMSToken(String tokenFilePath)
        {
            try
            {
                // Reads only the first line; an empty path, a missing file, an empty first line or
                // an empty file (ReadLine gives null, so Length throws) all reach the catch and
                // end the process with the token-not-found code.
                if (tokenFilePath.Length > 0 && System.IO.File.Exists(tokenFilePath))
                {
                    StreamReader objStreamreader = new StreamReader(tokenFilePath);
                    string token = objStreamreader.ReadLine();
                    if (token.Length == 0)
                    {
                        throw new Exception();
                    }
                    IMSToken = token;
                    // The reader is closed before the delete so its file handle no longer blocks
                    // it.
                    objStreamreader.Close();
                    try
                    {
                        // The token file is removed once read; a failed delete is ignored and the
                        // token stays set.
                        File.Delete(tokenFilePath);
                    }
                    catch (Exception)
                    {
                        //Swollow Exception
                    }
                }
                else
                {
                    throw new Exception();
                }

            }
            catch (Exception)
            {
                Environment.Exit((int)LCT_STATUS.ERROR_LCA_IMS_TOKEN_NOT_FOUND);
            }
        }

        public static string GetIMSToken()
        {
            return IMSToken;
        }

        public static string GetEnvironment()
        {
            return env;
        }

        public static void SetEnvironment(String env)
        {
            App.env = env;
            // Any other value is still stored in env but leaves lctEnv unchanged, e.g. qa keeps
            // PROD unless STG was set earlier.
            switch (env)
            {
                case "stage":
                    lctEnv = LCT_ENV.STG;
                    break;
                case "prod":
                    lctEnv = LCT_ENV.PROD;
                    break;
                default:
                    break;
            }
        }

        private void deleteFilesOfDirectory(String dir)
        {
            // Directory.GetFiles is outside the try, so a missing directory or an empty path
            // throws to the caller; only per-file delete errors are logged and skipped.
            String[] lctFiles = Directory.GetFiles(dir, "*_AdobeLogs_*-win-ACPL.zxp*");
            foreach (String f in lctFiles)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception e)
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Error in deleting old log file with path :: " + f + " exception is :: " + e.ToString());
                }
            }
        }

        private Boolean ValidateHostName(String hostnamePassed)
        {
            // Case-insensitive linear match against the allowed list; the three Validate methods
            // differ only in which key they read.
            foreach (String hostnameInArr in sourceAppAndHostnameDict["hostname"])
            {
                if (hostnamePassed.ToLower() == hostnameInArr.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean ValidateEnvironment(String envPassed)
        {
            foreach (String envInArr in sourceAppAndHostnameDict["environment"])
            {
                if (envPassed.ToLower() == envInArr.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean ValidateSourceApp(String sourceAppPassed)
        {
            foreach (String sourceAppInArr in sourceAppAndHostnameDict["sourceapp"])
            {
                if (sourceAppPassed.ToLower() == sourceAppInArr.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        private void InitParameterMapping()
        {
            // Builds a new table on each call, replacing any previous one; these lists are what
            // the Validate methods compare against.
            sourceAppAndHostnameDict = new Dictionary<String, List<String>>();
            List<String> appstoreList = new List<String>();
            appstoreList.Add("lca");
            appstoreList.Add("cct");
            List<String> hostnameList = new List<String>();
            hostnameList.Add("ACPL");
            List<String> envList = new List<String>();
            envList.Add("stage");
            envList.Add("prod");
            sourceAppAndHostnameDict.Add("sourceapp", appstoreList);
            sourceAppAndHostnameDict.Add("hostname", hostnameList);
            sourceAppAndHostnameDict.Add("environment", envList);
        }

        private void printArgument()
        {
            // Each value is wrapped in brackets so an empty setting shows as [] in the log.
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Show User Agreement :: [" + GetShowUserAgreement() + "]");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Send Silently :: [" + GetSilentSend() + "]");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Config File Path :: [" + GetConfigFilePath() + "]");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Source Application :: [" + GetSourceApp() + "]");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "HostName :: [" + GetHostName() + "]");
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Env :: [" + GetEnvironment() + "]");
        }

        private void ParseArgumentFromCLI(String[] args)
        {
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Splits at the first equals sign only, so a value may itself contain one:
                    // CONFIGFILE="C:\a=b.cfg" gives the key CONFIGFILE and the value "C:\a=b.cfg".
                    // An argument with no equals sign has no parameter[1], and the index error
                    // ends parsing through the catch.
                    String[] parameter = args[i].Split(new char[] { '=' }, 2);
                    // Keys match case-insensitively; user-agreement, silent-send, source-app and
                    // environment values are lowercased, while the config path and hostname keep
                    // their case.
                    if (parameter[0].ToLower() == "SHOWUSERAGREEMENT".ToLower())
                    {
                        SetShowUserAgreement(ExtractValueFromParameter(parameter[1]).ToLower());
                    }
                    else if (parameter[0].ToLower() == "SILENTSEND".ToLower())
                    {
                        SetSilentSend(ExtractValueFromParameter(parameter[1]).ToLower());
                    }
                    else if (parameter[0].ToLower() == "CONFIGFILE".ToLower())
                    {
                        SetConfigFilePath(ExtractValueFromParameter(parameter[1]));
                    }
                    else if (parameter[0].ToLower() == "HOSTNAME".ToLower())
                    {
                        SetHostName(ExtractValueFromParameter(parameter[1]));
                    }
                    else if (parameter[0].ToLower() == "SOURCEAPP".ToLower())
                    {
                        SetSourceApp(ExtractValueFromParameter(parameter[1]).ToLower());
                    }
                    else if (parameter[0].ToLower() == "ENV".ToLower())
                    {
                        SetEnvironment(ExtractValueFromParameter(parameter[1]).ToLower());
                    }
                    else
                    {
                        // The first unrecognized key aborts the whole parse; later arguments are
                        // not read.
                        throw new Exception("Argument Format not valid.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the loop, including a missing value, is logged with its stack
                // trace before the process exits with the parsing status code.
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", e.Message + " StackTrace :: " + e.StackTrace);
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Exiting Application");
                Environment.Exit((int)LCT_STATUS.LCT_PARSING_EXCEPTION);
            }

            // Reached only when every argument parsed.
            printArgument();
        }

        /*
         * method to extract the values as they are double quoted ex: silentSend="yes"
         */
        private String ExtractValueFromParameter(String rawValue)
        {
            // Removes every double quote, not just surrounding ones, then trims: "yes" becomes yes
            // and a"b becomes ab.
            return rawValue.Replace("\"", "").Trim();
        }

        private void ValidateParameters()
        {
            // An lca launch needs no user-agreement or silent-send arguments because they are
            // forced to no and yes; it must instead supply an existing config file, a hostname
            // from the allowed list (case-insensitive) and a valid environment, checked in that
            // order, each failure exiting with its own status code.
            if (GetSourceApp() != "" && ValidateSourceApp(GetSourceApp())
                && GetSourceApp() == "lca")
            {
                SetShowUserAgreement("no");
                SetSilentSend("yes");

                if (GetConfigFilePath() == "" || !File.Exists(GetConfigFilePath()))
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Invalid Config File Path.");
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Shutting Down Application.");
                    Environment.Exit((int)LCT_STATUS.ERROR_LCA_CONFIG_FILE_INVALID);
                }
                if (GetHostName() == "" || !ValidateHostName(GetHostName()))
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Not a valid Hostname.");
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Shutting Down Application.");
                    Environment.Exit((int)LCT_STATUS.ERROR_LCA_HOSTNAME_INVALID);
                }
                if (GetEnvironment() == "" || !ValidateEnvironment(GetEnvironment()))
                {
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " Invalid Environment.");
                    messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Shutting Down Application.");
                    Environment.Exit((int)LCT_STATUS.ERROR_LCA_INVALID_ENVIRONMENT);
                    return;
                }
            }
            else if (GetShowUserAgreement() == "" || GetSilentSend() == "" || GetEnvironment() == "" || !ValidateEnvironment(GetEnvironment()))
            {
                // Reached for every other launch, including cct, an unknown source app or none at
                // all; these need non-empty user-agreement and silent-send values and an allowed
                // environment, and the source app itself is not checked.
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Invalid Arguments");
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Shutting Down Application.");
                Environment.Exit((int)LCT_STATUS.LCT_UA_SS_ENV_PARAMETERS_NOT_FOUND);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The table must exist before ValidateParameters reads it.
            InitParameterMapping();

            args = e.Args;
            // With no arguments the window is shown and no validation runs; with any arguments,
            // parsing and validation may end the process before the mutex below is created.
            if (args.Length == 0)
            {
                /*
                 * case where LCT is executed directly
                 *      show UI in this case
                 *      SourceApp=Adobe Log Collector
                 * */
                showUI = true;
            }
            else
            {
                /*
                 * case where LCT is executed from any other application
                 * 1. LCA
                 * 2. CCT
                 * parse the arguments and validate it
                 * */
                showUI = false;

                ParseArgumentFromCLI(args);
                ValidateParameters();
            }

            // Requests initial ownership of a named mutex shared across processes; createdNew is
            // false when another process already created it.
            mut = new System.Threading.Mutex(true, "Log Collector Tool", out createdNew);
            if (!createdNew)
            {
                // A second instance started directly or by cct gets a message box and its own exit
                // code; an lca launch is only logged, with a different code and no dialog.
                if (!GetSourceApp().ToLower().Equals("LCA".ToLower()))
                {
                    MessageBox.Show("Application instance is already running");
                    Application.Current.Shutdown((int)LCT_STATUS.LCT_INSTANCE_ALREADY_RUNNING);
                    return;
                }
                else
                {
                    if(GetSourceApp().ToLower().Equals("LCA".ToLower()))
                    {
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Another instance is already running.");
                        Application.Current.Shutdown((int)LCT_STATUS.ERROR_LCA_ANOTHER_INSTANCE_RUNNING);
                        return;
                    }
                }
            }
            else
            {
                //Check if app launched from LCA
                if (GetSourceApp().ToLower().Equals("LCA".ToLower()))
                {
                    // SetlogFilenName receives the process id string, e.g. 4321, in place of the
                    // default name.
                    String pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    messageLogger.LogMessage("Invocation mode of tool is LCA redirecting to ", GetlogFileDir() + "\\" + pid + "<zxpname>.zxp");

                    SetlogFilenName(pid);

                    // objLogger is created after the name change and repeats the session header
                    // that the constructor logged through messageLogger.
                    MainWindow.Logger objLogger = new MainWindow.Logger();
                    objLogger.LogMessage("================ Started New Session =============", "");
                    objLogger.LogMessage("Product Version :: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), "");
                    printArgument();

                    //Delete any previous log file so that last session is fresh
                    deleteFilesOfDirectory(GetlogFileDir());

                    // The elevation check runs only for lca; true sets elevation mode to yes and
                    // startup continues, while an exception ends the process with the
                    // elevated-privilege code.
                    try
                    {
                        CheckElevation objCheckElevation = new CheckElevation();
                        if (objCheckElevation.checkElevationPrivilege())
                        {
                            objLogger.LogMessage("Elevation :: Check :: ", "Application exit");
                            SetElevationMode("yes");
                        }
                    }
                    catch (Exception ex)
                    {
                        objLogger.LogMessage("Elevation :: Privilege check fail  :: ", ex.ToString() + " Application exit");
                        Environment.Exit((int)LCT_STATUS.ERROR_LCA_ELEVATED_PRIVILEGE);
                    }
                }
                else
                {
                    //Check if app launched from CCT
                    if (GetSourceApp().ToLower().Equals("CCT".ToLower()))
                    {
                        // For cct only the log file name changes; no elevation check or file
                        // cleanup happens.
                        messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "Invocation mode of tool is CCT hence redirecting logs to " + GetlogFileDir() + "\\Adobe Cloud Docs Cache Cleaner Tool.log");
                        SetlogFilenName("Adobe Cloud Docs Cache Cleaner Tool.log");
                        MainWindow.Logger objLogger = new MainWindow.Logger();
                        objLogger.LogMessage("================ Started New Session =============", "");
                        objLogger.LogMessage("Product Version :: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), "");
                        printArgument();
                    }
                }
                MainWindow mw = new MainWindow();
                // The window is shown for a direct launch or when the user agreement was
                // requested; otherwise MainWindow_Loaded_Wrapper runs without showing it, which is
                // the path lca always takes because its user-agreement value is forced to no.
                if (ShowUI() || GetShowUserAgreement() == "yes")
                {
                    mw.Show();
                }
                else
                {
                    mw.MainWindow_Loaded_Wrapper();
                }
            }
        }
    }
}
