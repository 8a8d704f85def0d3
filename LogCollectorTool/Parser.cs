/*
 * Reads an XML collection config, from a given file or an embedded resource, copies the log files
 * and folders it names into a staging folder under the user temp path, and then zips that folder.
 * Parsing is a single forward pass. The child elements of each log set static fields (source path,
 * destination token, flags, pattern lists), and the log's end tag picks one copy method that reads
 * them. Destination tokens are swapped for staging subfolders set up by createDestinationFolder,
 * and every copied path is recorded for an audit CSV. xmlParsingWrapper runs parsing, cleanup and
 * archive creation in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Microsoft.VisualBasic.FileIO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace LogCollectorTool
{
    /// <summary>
    /// All parsing state is static, so every Parser instance and the static copy methods share it.
    /// State left by one parse, such as copiedFileList, stays for the next call in the same
    /// process.
    /// </summary>
    class Parser
    {
        /// <summary>
        /// Logger for the instance methods; each static method creates its own Logger on every
        /// call.
        /// </summary>
        private MainWindow.Logger messageLogger = new MainWindow.Logger();
        #region variables
        /// <summary>
        /// Id attribute of the log element being parsed. It is kept until the log's end tag, names
        /// the destination folder for getFull folder copies, and selects the IMS and customcosy
        /// special cases.
        /// </summary>
        private static string curLogId = "";

        /// <summary>
        /// Staging subfolder paths, filled by createDestinationFolder when the logs element opens.
        /// Until then they are empty, so a destination token would be replaced by an empty string.
        /// </summary>
        private static string destInstallerLogs = "";
        private static string destLocalLogs = "";
        private static string destRoamingLogs = "";
        private static string destsystemTemp = "";
        private static string destuserTemp = "";
        private static string destCoreSyncCustomHookDir = "";

        /// <summary>
        /// Text of the most recent text node. The end tags of root_path, destination_folder and
        /// extended_path read it, so each of those elements must hold its value as direct text.
        /// </summary>
        private static string curElem = "";
        /// <summary>
        /// Resolved source path of the current log. root_path sets it and extended_path appends to
        /// it, so root_path must close first.
        /// </summary>
        private static string curSrcPath = "";
        /// <summary>
        /// Destination exactly as written in the config, still holding a LogCollectorPath_ token;
        /// each copy method maps it to a staging subfolder.
        /// </summary>
        private static string curDestPath = "";
        /// <summary>
        /// True when the folder element's value is FALSE, meaning the source path is one file
        /// rather than a folder.
        /// </summary>
        private static bool isFile = false;

        /// <summary>
        /// Per-log flags, all reset to false when a log element opens. The list wrapper elements
        /// set isLimitExt and the two name flags; restrictFiles with TRUE sets isLimitFiles.
        /// </summary>
        private static bool isLimitExt = false;
        private static bool isLimitFiles = false;
        private static bool isGetFull = false;
        private static bool isRestrictFilesName ;
        private static bool isRestrictFoldersName;
        

        /// <summary>
        /// These lists are cleared only when their wrapper element opens, not at each log, so a
        /// later log without the wrapper keeps the old entries. Every use of a list is guarded by
        /// its flag, so those stale entries are not read.
        /// </summary>
        private static List<string> curRestrictFiles = new List<string>();
        private static List<string> curExtensionList = new List<string>();
        private static List<string> curRestrictFolders = new List<string>();
        /// <summary>
        /// Every source path copied during the run, appended before each copy. It is never cleared,
        /// and WriteAuditFile writes it one entry per line.
        /// </summary>
        private static List<string> copiedFileList = new List<string>();

       
        #endregion



        /// <summary>
        /// Drives one collection run and maps its outcome to a status. A parse exception gives
        /// ERROR_LCA_CONFIG_FILE_INVALID with no archive; otherwise the archive is built.
        /// </summary>
        public MainWindow.LCT_STATUS xmlParsingWrapper()
        {
            // A fresh instance does the parsing, but the state it fills is static and is read
            // afterwards by the static zip methods.
            Parser parser = new Parser();
          

            try
            {
				parser.XmlParsing();
                try
				{
					// For source app lca, in any case, the config file is deleted once it has been
					// parsed. A failed delete is only logged and does not change the status.
					if (App.GetSourceApp().ToLower() == "lca")
					{
						messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: ", "Deleting config file");
						File.Delete(App.GetConfigFilePath());
					}
				}catch(Exception ex)
				{
					messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ::  Error deleting configfile ", ex.Message + ex.StackTrace);
				}
				// In elevation mode the process ends here with CONFIGURED_FOR_ELEVATION, so no
				// archive is made. If the config has an IMS log, parsing stopped at it, so only
				// the token has been read.
				if (App.GetSourceApp().ToLower() == "lca" && App.GetElevationMode() == "yes")
				{
					messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ::  Exiting LCA application  ", "Running in elevation mode");
					Environment.Exit((int)MainWindow.LCT_STATUS.CONFIGURED_FOR_ELEVATION);
				}
			}
            catch (Exception ex)
            {
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", ex.Message + ex.StackTrace);
                // Only exceptions from parsing and the lca cleanup land here. Errors while copying
                // are caught and logged inside the copy methods.
                return MainWindow.LCT_STATUS.ERROR_LCA_CONFIG_FILE_INVALID;
            }
			messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Zip creation started.");
            // This check and the branch below compare the exact string lca, while the checks above
            // lower-case first. A source app written as LCA passes the cleanup above but gets
            // createFinalZip below.
            if (App.GetSourceApp().Equals("lca") && App.GetEnvironment().Equals("stage"))
            {
                // In the stage environment, one fixed file in the userTemp part of the staging
                // folder is removed before zipping. File.Delete does not throw for an absent file
                // in an existing folder; other failures, such as a missing folder, are logged and
                // the run goes on.
                string inputFile = System.IO.Path.GetTempPath() + MainWindow.LCTConsts.LCA_LOGCOLLECTION_FOLDER_NAME + "\\userTemp\\CreativeCloudUserTemp\\ACC\\CEF.log";
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "going to delete file : [" + inputFile + "]");
                try
                {
                    File.Delete(inputFile);
                }
                catch (Exception ex)
                {
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Unable to delete file : [" + inputFile + "]");
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Error Occurred :: " + ex.ToString());
                }
            }
            if (App.GetSourceApp() == "lca")
            {
                // createFinalZXPLCA returns nothing and exits the process itself if zipping fails,
                // so reaching the return means the archive was written.
                createFinalZXPLCA();
                return MainWindow.LCT_STATUS.LCA_ZXP_CREATED;
            }
            else
            {
                // This branch returns the status from the wrapper that createFinalZip calls after
                // zipping.
                MainWindow.LCT_STATUS status = createFinalZip();


                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "ZIP CREATION Ended.");


                return status;
            }
        }

        #region XMLParser
        /// <summary>
        /// Reads an embedded resource named LogCollectorTool.Resources.&lt;filename&gt; as text. A
        /// missing resource yields a null stream, which StreamReader rejects by throwing, and
        /// xmlParsingWrapper then reports an invalid config.
        /// </summary>
        public string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            using (Stream stream = this.GetType().Assembly.
                       GetManifestResourceStream("LogCollectorTool.Resources." + filename))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }

            return result;
        }

        public static void WriteAuditFile()
        {
            // H is an unpadded 24-hour hour, and '_' stands where a time would use ':', so 9:05:07
            // gives T9_05_07.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd'T'H'_'mm'_'ss");
            // Writes one line per copiedFileList entry into the log directory. getFull folder
            // copies add ", All Files in this folder" as a second column, so a line has one or two
            // fields.
            System.IO.File.WriteAllLines(App.GetlogFileDir() + "\\LogCollectorTool_AuditFile_" + timestamp + ".csv", copiedFileList);
        }

        /// <summary>
        /// Streams the config once, top to bottom. Start tags set or reset state, text nodes store
        /// their value, and end tags commit values or run the copy for the log. The order of
        /// elements in the config therefore decides what each copy sees.
        /// </summary>
        public void XmlParsing()
        {
            XmlTextReader reader;
            // The external config is used only for source app lca with a non-empty path; every
            // other case reads the built-in collect_win.xml resource.
            if (App.GetSourceApp() != "" && App.GetSourceApp() == "lca" && App.GetConfigFilePath().Length > 0)
            {
                reader = new XmlTextReader(App.GetConfigFilePath());
            }
            else
            {
                // The embedded default config is read fully into memory and parsed from a string.
                reader = new XmlTextReader(new StringReader(GetResourceTextFile("collect_win.xml")));
            }
            // With no resolver, external DTDs and entities referenced by the config are not
            // fetched.
            reader.XmlResolver = null;

            while (reader.Read())
            {

                switch (reader.NodeType)
                {

                    case XmlNodeType.Element: // The node is an element.
                        // logs must open before any log element. It deletes and recreates the
                        // staging folder and fills the destination fields that the copy methods
                        // map tokens onto.
                        if (reader.Name.Equals("logs"))
                        {
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Create Destination Folder");
                            createDestinationFolder();
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Completion Of Destination Folder");
                        }

                        else if (reader.Name.Equals("log"))
                        {
                            curLogId = reader.GetAttribute("id");
                         
                            if (App.GetSourceApp().ToLower() == "lca" && curLogId.ToString() == "IMS")
                            {
                                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Check for IMS");

                                // For lca, the IMS log's value attribute is stored through App as
                                // the token. The log itself goes on being parsed unless elevation
                                // mode is on.
                                App.SetIMSToken(reader.GetAttribute("value"));
                                if (App.GetElevationMode().Equals("yes"))
                                {
                                    // In elevation mode parsing stops at the IMS log and no later
                                    // log is collected; xmlParsingWrapper then exits the process.
                                    reader.Close();
                                    return;
                                }
                              
                            }
                            // Flags are reset per log so one log's options never carry into the
                            // next. The pattern lists are left as they are and are guarded by
                            // these flags instead.
                            isFile = false;
                            isLimitExt = false;
                            isLimitFiles = false;
                            isGetFull = false;
                            isRestrictFilesName = false;
                            isRestrictFoldersName = false;
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Log Collection for :: [" + curLogId.ToString() + "]");
                        }

                        else if (reader.Name.Equals("folder"))
                        {
                            string folderAttr = reader.GetAttribute("value");
                            string getfull = reader.GetAttribute("getFull");
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "value [" + folderAttr + "] hg [" + getfull + "]");
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "value [" + folderAttr + "] getFull [" + getfull + "]");
                            // value is compared exactly: only FALSE marks a single file, and any
                            // other value, including false, is treated as a folder.
                            if (folderAttr.Equals("FALSE"))
                            {
                                isFile = true;
                                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "File :: [" + isFile.ToString() + "]");
                            }

                            else
                            {
                                isFile = false;
                                // A folder with getFull TRUE is copied whole or walked by
                                // patterns. Without it, copyRestrictedFileList picks files one by
                                // one.
                                if (getfull.Equals("TRUE"))
                                {
                                    isGetFull = true;
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Folder [" + (!isFile).ToString() + "] getFull [" + isGetFull.ToString() + "]");
                                }
                            }
                        }

                        else if (reader.Name.Equals("extensions"))
                        {
                            // Starts a new extension list for this log and turns extension
                            // filtering on, even if no extension entries follow. In that case only
                            // files whose name (or, in the getFull walk, path) contains sentinel
                            // get through.
                            curExtensionList.Clear();
                            isLimitExt = true;
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Clearing previous restriction on extensions");
                        }

                        else if (reader.Name.Equals("extension"))
                        {
                            string extattr = reader.GetAttribute("value");
                            // Values are matched against the file extension with its leading dot
                            // removed and with case kept, so an entry reads log, not .log or LOG.
                            curExtensionList.Add(extattr);
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Adding Extension : " + extattr);
                        }

                        else if (reader.Name.Equals("restrictFiles"))
                        {
                            // TRUE limits copyRestrictedFileList to the five newest files by
                            // creation time; any other value leaves the flag false.
                            if (reader.GetAttribute("value").Equals("TRUE"))
                            {
                                isLimitFiles = true;
                                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "LimitFiles :: [" + isLimitFiles.ToString() + "]");
                            }
                        }

                        else if(reader.Name.Equals("restrictFileNames"))
                        {
                            if(curRestrictFiles.Count != 0)
                            {
                                curRestrictFiles.Clear();
                            }
                            // Turns on name filtering. Entries are substrings of the file name in
                            // copyRestrictedFileList, or '/'-separated folder regex chains in the
                            // getFull walk.
                            isRestrictFilesName = true;
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Clearing previous restriction on files");
                        }

                        else if(reader.Name.Equals("restrictFileName"))
                        {
                            string restrictFileName = reader.GetAttribute("value");
                            curRestrictFiles.Add(restrictFileName);
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Adding restrictFileName : [" + restrictFileName + "]");
                        }

                        else if(reader.Name.Equals("restrictFolderNames"))
                        {
                            if(curRestrictFolders.Count != 0)
                            {
                                curRestrictFolders.Clear();
                            }
                            // Folder restrictions act only when the log also has getFull TRUE;
                            // otherwise each pattern is logged and skipped at the end tag.
                            isRestrictFoldersName = true;
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Clearing previous restriction on folders");
                        }

                        else if (reader.Name.Equals("restrictFolderName"))
                        {
                            string restrictFolderName = reader.GetAttribute("value");
                            // Each entry is a '/'-separated chain of folder-name regexes, and the
                            // folder reached at the end of the chain is copied whole.
                            curRestrictFolders.Add(restrictFolderName);
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Adding restrictFolderName : [" + restrictFolderName + "]");

                        }


                        break;

                    case XmlNodeType.Text:
                        // Only the latest text survives, so each value element must close before
                        // another text node appears. Whitespace between elements arrives as a
                        // different node type and does not overwrite it.
                        curElem = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name.Equals("log"))
                        {
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "getfull: " + isGetFull.ToString() + " limitextension " + isLimitExt.ToString() + " isrestrict " + isRestrictFilesName.ToString() + " isRestrictFoldersName " + isRestrictFoldersName.ToString());
                            // customcosy is collected only when the source app is cct and the user
                            // agreement setting is not yes. It is skipped for any other source
                            // app, and for cct when that setting is yes.
                            if ((curLogId.ToLower().Equals("customcosy") && App.GetSourceApp().ToLower().Equals("cct") && App.GetShowUserAgreement().ToLower().Equals("yes")) || (curLogId.ToLower().Equals("customcosy") && !App.GetSourceApp().ToLower().Equals("cct")))
                            {
                                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Not Doing Anything");
                            }
                            else
                            {

                                if (isGetFull == true)
                                {
                                    // This break leaves the whole switch, not just the if. A
                                    // getFull log that has an extension or file-name rule is
                                    // handled only by the pattern walk below, so folder
                                    // restrictions and copyLogFile are never reached for it. If
                                    // its restrictFileNames list is empty, nothing is copied for
                                    // that log.
                                    if (isLimitExt == true || isRestrictFilesName == true) // only one of them need to be true
                                    {
                                        // Each restrictFileName value is a '/'-separated chain of
                                        // folder regexes walked from the source path. An empty
                                        // value copies matching files straight from the source
                                        // path; a log with no restrictFileNames walks that empty
                                        // value alone, not the list left by an earlier log.
                                        foreach (string restrictPattern in isRestrictFilesName ? curRestrictFiles : new List<string> { "" })
                                        {
                                            copyGetFullRestrictFiles(curSrcPath, restrictPattern, messageLogger);
                                        }
                                        break;
                                    }
                                }
                              
                                
                                // Folder patterns take precedence over a plain getFull copy: a
                                // getFull log with restrictFolderNames copies only the matched
                                // folders, never the whole source path.
                                if (isRestrictFoldersName == true)
                                {
                                    foreach (string restrictPattern in curRestrictFolders)
                                    {
                                        if (isGetFull == true)
                                        {
                                            // Each folder pattern is walked from the log's
                                            // resolved source path.
                                            copyGetFullRestrictFolders(curSrcPath, restrictPattern, messageLogger);
                                        }
                                        else
                                        {
                                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "ERROR :: 'getFull' is not TRUE so ignoring pattern " + restrictPattern);
                                        }
                                    }
                                }

                                else if (isFile == true || isGetFull == true)
                                {
                                    copyLogFile(curSrcPath, curDestPath);
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Log Collection ends");
                                }
                                else
                                {
                                    // Reached for a folder without getFull. Files are picked by
                                    // extension, by name or by both, and with neither rule set
                                    // nothing is copied.
                                    copyRestrictedFileList(curSrcPath);
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Log Collection ends for restricted folder");
                                }

                            }
                        }

                        else if (reader.Name.Equals("root_path"))
                        {
                            // map the Path to actual ENV
                            curSrcPath = mapRootPath(curElem);
                        }

                        else if (reader.Name.Equals("destination_folder"))
                        {
                            // Stored with its token unmapped; mapping happens in each copy method,
                            // after logs has set the staging paths.
                            curDestPath = curElem;
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Destination Path :: " + curDestPath);

                        }

                        else if (reader.Name.Equals("extended_path"))
                        {
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Extended Path :: [" + curElem + "]");
                            // Appended to the mapped root, so root UserTempDir with extended_path
                            // X\Y gives <temp>\X\Y. A rooted extended_path replaces the root
                            // entirely, as Path.Combine does.
                            curSrcPath = Path.Combine(curSrcPath, curElem);
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Source Path :: [" + curSrcPath + "]");
                        }

                        break;
                }
            }
            try
            {
                reader.Close();
            }
            catch (Exception ex)
            {
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ::  Error closing xml parser handle ", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// method to pathname as per the actual Env
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string mapRootPath(string path)
        {
            string rootPath = "";
            if (path.Equals("WindowsTempDir"))
            {
                // Reads the machine-level TEMP variable, not the current user's;
                // GetEnvironmentVariable gives null when it is not set.
                rootPath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            }
            else if (path.Equals("UserTempDir"))
            {
                rootPath = Path.GetTempPath(); // returns the Users/[User-Name]/AppData/Local/Temp/ folder
            }
            else if (path.Equals("UserRoamingDir"))
            {
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Falls back to expanding %appdata% when the special-folder lookup returns empty.
                if (rootPath == String.Empty)
                {
                    rootPath = Environment.ExpandEnvironmentVariables("%appdata%");
                }
            }
            else if (path.Equals("LocalApplicationData"))
            {
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            else if (path.Equals("CoreSyncDirCustomHook"))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    rootPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                    // If ProgramFiles for 64 bit is obtained, it is ProgramFiles(x86) for 32 bit.
                    rootPath += "\\Adobe\\Adobe Creative Cloud\\CoreSync\\customhook";
                }
                else
                {
                    rootPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                    rootPath += "\\Adobe\\Adobe Creative Cloud\\CoreSync\\customhook";
                }

            }

            else if (path.Equals("InstallerLogsDir"))
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    rootPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                    // If ProgramFiles for 64 bit is obtained, it is ProgramFiles(x86) for 32 bit.
                    rootPath += "\\Common Files\\Adobe\\Installers";
                }
                else
                {
                    rootPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                    rootPath += "\\Common Files\\Adobe\\Installers";
                }
            }

            else if (path.Equals("ProgramDataDir"))
            {
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); // This gives ProgramData dir
            }

            // Tokens are compared case-sensitively, and any unknown token, including a case
            // variant of a known one, returns an empty string.
            return rootPath;
        }
        #endregion

        /// <summary>
        /// Method to create the destination folder to copy all the logs
        /// </summary>
        #region CopytoDestination

        public static void createDestinationFolder()
        {
            MainWindow.Logger messageLogger = new MainWindow.Logger();
            // GetTempPath already ends with a separator, so the joined path has a doubled
            // backslash, which Windows path functions accept.
            string path = System.IO.Path.GetTempPath();

			// lca uses the folder name from LCTConsts and other sources use LogCollectool. The zip
			// methods read from these same two folders, so the names must match.
			if (App.GetSourceApp() == "lca")
			{
				path = path + "\\" + MainWindow.LCTConsts.LCA_LOGCOLLECTION_FOLDER_NAME;
			}
			else
			{
				path += "\\LogCollectool";
			}


			// Only the paths are set here. Each subfolder is created later by the copy method that
			// first writes into it.
			destInstallerLogs = path + "\\InstallerLogs";
            destLocalLogs = path + "\\LocalLogs";
            destRoamingLogs = path + "\\RoamingLogs";
            destsystemTemp = path + "\\systemTemp";
            destuserTemp = path + "\\userTemp";
            destCoreSyncCustomHookDir = path + "\\CoreSyncDirCustomHook";


            // Try to create the directory.

            try
            {
                // Removing an earlier staging tree keeps files from a previous run out of this
                // archive.
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                    // Directory.Delete: True to remove directories, subdirectories, and files in path; otherwise, false.
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "That path exists already.");
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Deleting the Directory :: " + path);
                }
                Directory.CreateDirectory(path);

                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "The directory was created successfully at " + Directory.GetCreationTime(path));

            }
            catch (Exception e)
            {
                // A failure is logged and parsing goes on; later copies then create their folders
                // on demand.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "The process failed: " + e.ToString());
            }
        }
        #endregion

        #region fileProcessing

        /// <summary>
        /// method to sort files in decending order of creation datetime
        /// </summary>
        /// <param name="srcPath"></param>
        /// <returns></returns>
        public static FileInfo[] getSortedFileList(string srcPath)
        {
            // An empty array is returned on any error, such as a missing folder, so callers simply
            // see no files.
            FileInfo[] sortedFiles = new FileInfo[0];
            MainWindow.Logger messageLogger = new MainWindow.Logger();
            try
            {
                var directory = new DirectoryInfo(srcPath);
                // Newest creation time comes first, so taking the first five keeps the five most
                // recent files.
                sortedFiles = directory
                    .GetFiles()
                    .OrderByDescending(f => f.CreationTime)
                    .ToArray();
                return sortedFiles;
            }

            catch (Exception e)
            {
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Failed copy : for source ::" + srcPath + " Error[ " + e.ToString() + " ]");
                return sortedFiles;
            }
        }

        /// <summary>
        /// method to copy the log files from source to destination
        /// </summary>
        /// <param name="srcPath">source path</param>
        /// <param name="destPath">destination path</param>
        public static void copyLogFile(string srcPath, string destPath)
        {
            MainWindow.Logger messageLogger = new MainWindow.Logger();
            string tempDestFolderPath = "";
            string fullDestFolderPath = "";
            string curDestFolderName = "";
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: isGetFull is ", isGetFull.ToString() + " and isFile is " + isFile.ToString());
            // Chooses the last path part. A getFull folder goes into a folder named after the log
            // id, and a single file keeps its own name. For a file picked from a restricted folder
            // both flags are false and the name stays empty.
            if (isFile == true || isGetFull == true)
            {
                if (isGetFull == true && isFile == false)
                {
                    curDestFolderName = curLogId;
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", curDestFolderName + "and " + curLogId);
                }
                else
                {
                    curDestFolderName = Path.GetFileName(srcPath); // filename with extension
                }

            }

            // get the mapped destination folder

            if (destPath.IndexOf("LogCollectorPath_systemTemp") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_systemTemp", destsystemTemp);
            }
            else if (destPath.IndexOf("LogCollectorPath_userTemp") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_userTemp", destuserTemp);
            }
            else if (destPath.IndexOf("LogCollectorPath_RoamingLogs") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_RoamingLogs",destRoamingLogs);
            }
            else if (destPath.IndexOf("LogCollectorPath_LocalLogs") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_LocalLogs", destLocalLogs);
            }
            else if (destPath.IndexOf("LogCollectorPath_InstallerLogs") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_InstallerLogs", destInstallerLogs);
            }
            else if (destPath.IndexOf("LogCollectorPath_CoreSyncDirCustomHook") != -1)
            {
                tempDestFolderPath = destPath.Replace("LogCollectorPath_CoreSyncDirCustomHook", destCoreSyncCustomHookDir);
            }
            else
            {
                // With no known token, the mapped prefix stays empty and the copy below still runs
                // with a path built from it.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Not Supported");
            }
            try
            {
                // For getFull with log id ABC and mapped folder D, this gives D\ABC; for a single
                // file a.log, D\a.log; with an empty name, D followed by a separator.
                fullDestFolderPath = tempDestFolderPath + "\\" + curDestFolderName;
                // A source that exists neither as a file nor as a folder is skipped without a log
                // entry.
                if (System.IO.Directory.Exists(srcPath) || System.IO.File.Exists(srcPath))
                {
                    // Creates only the mapped folder, not the final path part; CopyDirectory and
                    // File.Copy create that last part themselves.
                    System.IO.Directory.CreateDirectory(tempDestFolderPath);
                    if (isGetFull == true && isFile == false)
                    {

                        copiedFileList.Add(srcPath + ", All Files in this folder");
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "copy(Full folder) : for source ::" + srcPath + "  and destination :: " + fullDestFolderPath);
                        // Copies the whole tree, overwriting existing files. The audit list gets
                        // one entry for the folder, not one per file.
                        FileSystem.CopyDirectory(srcPath, fullDestFolderPath, true);
                    }
                    else if (isGetFull == false && isFile == false)
                    {
                        copiedFileList.Add(srcPath);
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "copy(Restricted folder) : for source ::" + srcPath + "  and destination :: " + fullDestFolderPath);
                        // Used for files chosen by copyRestrictedFileList; with an empty folder
                        // name, the file lands directly in the mapped folder. File.Copy does not
                        // overwrite, so an existing target throws and is logged below.
                        File.Copy(srcPath, fullDestFolderPath + "\\" + Path.GetFileName(srcPath));
                    }
                    else
                    {
                        copiedFileList.Add(srcPath);
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "copy(file) : for source ::" + srcPath + "  and destination :: " + fullDestFolderPath);
                        // Copies the single file to D\<its own name>, again without overwriting.
                        File.Copy(srcPath, fullDestFolderPath);
                    }
                }
                return;
            }
            catch (Exception e)
            {
                // Copy errors are logged and swallowed, so one failed log does not stop the rest
                // of the config.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Failed copy : for source and destination ::" + srcPath + "and " + fullDestFolderPath + " " + e.ToString());

            }
        }


        /// <summary> method to copy a file with specific extensions upto a limit
        /// </summary>
        /// <param name="srcPath">srcpath</param>
        public static void copyRestrictedFileList(string srcPath)
        {
            MainWindow.Logger messageLogger = new MainWindow.Logger();
            FileInfo[] fileList = new FileInfo[0];
            bool restrictFileToCopy = false;
            // With restrictFiles TRUE, files come newest first; otherwise they come in the order
            // GetFiles returns, which is not guaranteed.
            if (isLimitFiles == true)
            {
                fileList = getSortedFileList(srcPath);
            }

            else
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(srcPath);
                    // A missing or unreadable folder leaves the empty array and is logged.
                    fileList = dirInfo.GetFiles();
                }
                catch (Exception e)
                {
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Failed copy : for source and destination ::" + srcPath + " Error[ " + e.ToString() + " ]");
                }
            }


            if (fileList.Count() > 0)
            {
                // Counts copies from both the extension branch and the name branch.
                int copiedFileCount = 0;
                foreach (var file in fileList)
                {
                    string curfilePath = srcPath + @"\" + file;
                    // Checked before each file, so at most five are copied and the sixth iteration
                    // stops the loop. Skipped files don't count toward the limit.
                    if (isLimitFiles == true && copiedFileCount == 5) // at most 5 files are collected
                    {
                        break;
                    }

                    if (isLimitExt == true)
                    {
                        string currFileExt = file.Extension;
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "File" + curfilePath + "extension is " + currFileExt + " f/t " + isRestrictFilesName.ToString());
                        // Files with sentinel in their name, in any case, skip the extension
                        // branch entirely; the name rule below can still copy them.
                        if (!file.Name.ToLower().Contains("sentinel"))
                        {
                                // Compares the extension without its dot. A file with no extension
                                // gives an empty string, which matches only an empty entry.
                                if (curExtensionList.Contains(currFileExt.TrimStart('.'))==false) // ignore files with other extensions
                                {
                                    continue;
                                }
                                // With no name rule, the extension match alone copies the file.
                                if (isRestrictFilesName == false)
                                {
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "collection start");
                                    copyLogFile(curfilePath, curDestPath);
                                    copiedFileCount++;
                                }
                        }
                    }
                    // Reached by files that passed the extension test, by sentinel files, and by
                    // every file when extensions are off.
                    if(isRestrictFilesName == true)
                    {
                        string curFileName = file.Name;
                        // Only the last extension is stripped: app.2.log is tested as app.2, and a
                        // name without a dot is tested whole.
                        int pos = curFileName.LastIndexOf('.');
                        string curFileNameWithoutExt = curFileName;
                        if(pos >= 0)
                        {
                            curFileNameWithoutExt = curFileName.Substring(0, pos);
                        }

                        restrictFileToCopy = false;
                        // Case-sensitive substring match, where the first hit is enough. An empty
                        // entry matches every file.
                        foreach(string restrictFile in curRestrictFiles)
                        {
                            if(curFileNameWithoutExt.Contains(restrictFile))
                            {
                                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "restrictfile [ " + curFileNameWithoutExt + " ]");
                                restrictFileToCopy = true;
                                break;
                            }
                        }
                    }
                    // restrictFileToCopy stays false when no name rule is set, so only the name
                    // rule reaches this copy.
                    if (restrictFileToCopy == true)
                    {
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "collection start");
                        copyLogFile(curfilePath, curDestPath);
                        copiedFileCount++;
                    }
                }
            }
            else
            {
                // Also logged when the folder is missing, since errors leave the list empty.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "empty");
            }
        }
        #endregion



        /// <summary>
        /// Recursively copies every file and subfolder, one level per call, keeping the tree shape
        /// under destFolder.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder, MainWindow.Logger messageLogger)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                try
                {
                    // The path is recorded before File.Copy, so a file whose copy fails still
                    // appears in the audit list. File.Copy does not overwrite, so an existing
                    // target fails and is logged.
                    copiedFileList.Add(file);
                    File.Copy(file, dest);
                }
                catch (Exception ex)
                {
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "ERROR: " + ex.Message);
                }
            }
            // Listing errors are not caught here. They go to the calling method's handler and end
            // the whole CopyFolder call.
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest, messageLogger);
            }
        }

        /// <summary>
        /// Walks folders below srcPath, one pattern segment per level, and copies each folder where
        /// the chain ends. For example, pattern logs/\d+ from C:\A visits subfolders whose names
        /// match logs, then inside them subfolders matching \d+, and copies each of those whole.
        /// </summary>
        public static void copyGetFullRestrictFolders(string srcPath,string pattern, MainWindow.Logger messageLogger)
        {
            try
            {
                // Null or empty means the chain is used up, so srcPath itself is copied; an empty
                // top-level pattern copies the log's source folder.
                if(string.IsNullOrEmpty(pattern))
                {
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Directory(srcPath): " + srcPath);
                    // get the mapped destination folder
                    string destfolderpath = "";
                    // Same token mapping as copyLogFile, but an unknown token returns without
                    // copying.
                    if (curDestPath.IndexOf("LogCollectorPath_systemTemp") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_systemTemp", destsystemTemp);
                    }
                    else if (curDestPath.IndexOf("LogCollectorPath_userTemp") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_userTemp", destuserTemp);
                    }
                    else if (curDestPath.IndexOf("LogCollectorPath_RoamingLogs") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_RoamingLogs", destRoamingLogs);
                    }
                    else if (curDestPath.IndexOf("LogCollectorPath_LocalLogs") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_LocalLogs", destLocalLogs);
                    }
                    else if (curDestPath.IndexOf("LogCollectorPath_InstallerLogs") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_InstallerLogs", destInstallerLogs);
                    }
                    else if (curDestPath.IndexOf("LogCollectorPath_CoreSyncDirCustomHook") != -1)
                    {
                        destfolderpath = curDestPath.Replace("LogCollectorPath_CoreSyncDirCustomHook", destCoreSyncCustomHookDir);
                    }
                    else
                    {
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Not Supported");
                        return;
                    }
                    
                    Directory.CreateDirectory(destfolderpath);
                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Dest DIR " + destfolderpath);
                    // The copy keeps only the matched folder's own name, not the path above it:
                    // C:\A\logs\12 lands in <mapped>\12. Matches with the same name from different
                    // branches therefore share one target folder.
                    string srcFolderName = srcPath.Substring(srcPath.LastIndexOf('\\') + 1);
                    string destFolder = Path.Combine(destfolderpath,srcFolderName);
                    CopyFolder(srcPath, destFolder, messageLogger);

                }
                else
                {
                    // Each subfolder name is tested against the first segment, and only matches
                    // recurse with the remaining segments.
                    foreach (string dir in Directory.GetDirectories(srcPath))
                    {
                        string curDirName = dir.Substring(dir.LastIndexOf('\\') + 1);
                        // a/b/c splits into a and b/c; a last segment gives null as the rest,
                        // which ends the chain at the next call.
                        int pos = pattern.IndexOf('/');
                        string currPattern;
                        string nextPattern;
                        if (pos != -1)
                        {
                            currPattern = pattern.Substring(0, pos);
                            nextPattern = pattern.Substring(pos + 1);
                        }
                        else
                        {
                            currPattern = pattern;
                            nextPattern = null;
                        }
                        // Regex.Match is unanchored, so logs also matches oldlogs2; the config
                        // needs ^ and $ for an exact name.
                        if (Regex.Match(curDirName, currPattern).Success) // regex matching
                        {
                            copyGetFullRestrictFolders(dir, nextPattern, messageLogger);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any error, including an invalid regex, ends this level's walk; folders already
                // copied stay in place.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "ERROR in copyGetFullRestrictFolders " + ex.Message);
            }
        }

        /// <summary>
        /// Same segment walk as copyGetFullRestrictFolders, but at the end of the chain it copies
        /// the files directly in that folder, filtered by extension, and keeps their path relative
        /// to curSrcPath. For example, curSrcPath C:\A with pattern B/C copies C:\A\B\C\x.log to
        /// &lt;mapped&gt;\B\C\x.log.
        /// </summary>
        public static void copyGetFullRestrictFiles(string srcPath,string pattern, MainWindow.Logger messageLogger)
        {
            try
            {
                if (string.IsNullOrEmpty(pattern))
                {
                    // Copies only files at this level; subfolders of the matched folder are not
                    // copied.
                    foreach (string file in Directory.GetFiles(srcPath))
                    {
                        string fileExt = Path.GetExtension(file);
                        // A file whose full path contains "sentinel" is copied whatever its
                        // extension. Otherwise, when the log has an extensions element, the
                        // extension, without its dot, must be in the current extension list.
                        if(file.ToLower().Contains("sentinel") || !isLimitExt || curExtensionList.Contains(fileExt.TrimStart('.')))
                        {
                            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "file [" + file + "] extension is [" + fileExt + "] is it restrict file name [" + isRestrictFilesName.ToString() + "]");

                            // Despite its name, destPath here is the file's own folder; it is used
                            // to build the relative part of the target.
                            string destPath = Path.GetDirectoryName(file);
                            string tempDestPath = "";

                            // Holds for every folder reached by walking down from curSrcPath,
                            // since each path is a string extension of it.
                            if (destPath.Contains(curSrcPath))
                            {
                                // get the mapped destination folder
                                if (curDestPath.IndexOf("LogCollectorPath_systemTemp") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_systemTemp", destsystemTemp);
                                }
                                else if (curDestPath.IndexOf("LogCollectorPath_userTemp") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_userTemp", destuserTemp);
                                }
                                else if (curDestPath.IndexOf("LogCollectorPath_RoamingLogs") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_RoamingLogs", destRoamingLogs);
                                }
                                else if (curDestPath.IndexOf("LogCollectorPath_LocalLogs") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_LocalLogs", destLocalLogs);
                                }
                                else if (curDestPath.IndexOf("LogCollectorPath_InstallerLogs") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_InstallerLogs", destInstallerLogs);
                                }
                                else if (curDestPath.IndexOf("LogCollectorPath_CoreSyncDirCustomHook") != -1)
                                {
                                    tempDestPath = curDestPath.Replace("LogCollectorPath_CoreSyncDirCustomHook", destCoreSyncCustomHookDir);
                                }
                                else
                                {
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Not Supported");
                                    // An unknown token ends the whole call at the first file that
                                    // passes the filter, so no other file of this folder is
                                    // copied.
                                    return;
                                }
                                string fileName = Path.GetFileName(file);
                                // The part of the file's folder below curSrcPath is kept under the
                                // destination. For example, curSrcPath "C:\A" and file folder
                                // "C:\A\B\C" give "B\C"; the leading '\' is trimmed, else Combine
                                // would take it as rooted and drop the destination.
                                tempDestPath = Path.Combine(tempDestPath, destPath.Substring(curSrcPath.Length).TrimStart('\\'));
                                // The target folder is created only when a copy follows.
                                if (File.Exists(file))
                                {
                                    copiedFileList.Add(file);
                                    Directory.CreateDirectory(tempDestPath);
                                    messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Dest DIR " + tempDestPath);
                                    // No overwrite: a second restrictFileName chain reaching the
                                    // same folder throws on its first existing file. That
                                    // exception ends the loop for this folder and is logged.
                                    File.Copy(file, tempDestPath + "\\" + fileName);
                                }
                              
                            }
                        }
                    }
                }
                else
                {
                    // With segments left, the walk recurses into each subfolder whose name matches
                    // the first segment.
                    foreach (string dir in Directory.GetDirectories(srcPath))
                    {
                        string curDirName = dir.Substring(dir.LastIndexOf('\\') + 1);

                        int pos = pattern.IndexOf('/');
                        string currPattern;
                        string nextPattern;
                        if (pos != -1)
                        {
                            currPattern = pattern.Substring(0, pos);
                            nextPattern = pattern.Substring(pos + 1);
                        }
                        else
                        {
                            currPattern = pattern;
                            nextPattern = null;
                        }
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "curDirName " + curDirName + "currPattern  :: " + currPattern);
                        // Unanchored match, as in copyGetFullRestrictFolders.
                        if (Regex.Match(curDirName, currPattern).Success) // regex matching
                        {
                            copyGetFullRestrictFiles(dir, nextPattern, messageLogger);
                        }
                        messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "file" + dir);
                    }
                }
            }
            catch(Exception ex)
            {
                // An error stops only this folder's walk. Each recursive call catches its own
                // errors, so sibling branches in the caller's loop continue.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", ex.Message);
            }

        }


        /// <summary>
        /// method to create a ZXP
        /// </summary>
		public static void createFinalZXPLCA()
        {

            // The audit CSV is written first, from every path the parse recorded.
            WriteAuditFile();

			MainWindow.Logger messageLogger = new MainWindow.Logger();


            // Zips the lca staging folder filled during parsing into a separate output folder next
            // to it.
            string srcPath = System.IO.Path.GetTempPath() + "\\" + MainWindow.LCTConsts.LCA_LOGCOLLECTION_FOLDER_NAME;
            string destPath = System.IO.Path.GetTempPath() + "\\" + MainWindow.LCTConsts.LCA_LOGCOLLECTION_ZXP_FOLDER_NAME;

            // The output folder is emptied so it holds only this run's archive.
            if (System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.Delete(destPath, true);
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "The ZXP source path exists already.");
                // Directory.Delete: True to remove directories, subdirectories, and files in path; otherwise, false.
            }
            System.IO.Directory.CreateDirectory(destPath);
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "Directory Created [" + destPath + "]");
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "[" + srcPath + "]");

            // HH is a 24-hour clock, so names sort in time order. The time is UTC.
            string zxpName = "AdobeLogs_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff") + "-win";
            // get hostname and add to zxp name
            zxpName = zxpName + "-" + (App.GetHostName()).ToUpper();

            // .zxp is only the extension; the content is a plain zip of the staging folder.
            string zxpPath = destPath + "\\" + zxpName + ".zxp";
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", "[" + zxpPath + "]");
			try
			{
				// The entries are the staging folder's contents, not the folder itself.
				// CreateFromDirectory fails if the target already exists, which the clearing above
				// prevents.
				ZipFile.CreateFromDirectory(srcPath, zxpPath);
			}
			catch (Exception ex)
			{
				messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " +
					System.Reflection.MethodBase.GetCurrentMethod().Name, " :: Error zipping the content : " + ex);
				// A zip failure ends the process with ERROR_CREATING_ZIPFILE, so callers never see
				// it as a return value.
				Environment.Exit((int)MainWindow.LCT_STATUS.ERROR_CREATING_ZIPFILE);
			}
			// The name is stored without folder or extension.
			Utils.setZXPFileName(zxpName);
		}

		public static MainWindow.LCT_STATUS createFinalZip()
        {
			// The audit file is written first, as in createFinalZXPLCA.
			WriteAuditFile();
			MainWindow.Logger messageLogger = new MainWindow.Logger();


            // Must match the LogCollectool folder that createDestinationFolder uses for sources
            // other than lca.
            string srcPath = System.IO.Path.GetTempPath() + "\\LogCollectool";
            string destPath = System.IO.Path.GetTempPath() + "\\LogCollectool_ZXP";

            if (System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.Delete(destPath, true);
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + System.Reflection.MethodBase.GetCurrentMethod().Name, " :: That ZXP source path exists already.");
                // Directory.Delete: True to remove directories, subdirectories, and files in path; otherwise, false.
            }
            System.IO.Directory.CreateDirectory(destPath);
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + System.Reflection.MethodBase.GetCurrentMethod().Name, "DirectoryCreated :: " + destPath);


            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + " :: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :: ", srcPath);
			// Same timestamped name as the lca archive, but without the host name.
			string zipName = "AdobeLogs_" +  DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff") + "-win";
            string zipPath = destPath + "\\" + zipName + ".zip";
            messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + System.Reflection.MethodBase.GetCurrentMethod().Name, "Zip Path :: " + zipPath);
            try
            {
                ZipFile.CreateFromDirectory(srcPath, zipPath);
            }
            catch (Exception ex)
            {
                // A zip failure here is only logged; the name is still stored and the path is
                // still handed to the wrapper below.
                messageLogger.LogMessage(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + System.Reflection.MethodBase.GetCurrentMethod().Name, "Error zipping the content :: " + ex.ToString());
            }
                Utils.setZXPFileName(zipName);

			ZXPSignWrapper zxpsignwrapper = new ZXPSignWrapper();
			// The status returned to xmlParsingWrapper is whatever unsignedZXP reports for this
			// archive path and name.
			return zxpsignwrapper.unsignedZXP(zipPath, zipName);
		}


	}
}
