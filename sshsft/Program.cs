/*
 * Runs one SFTP transfer driven entirely by app settings, and logs its progress to a log file
 * named for the current day. Main opens that log, builds connection details from HostName,
 * UserName and PassWord, connects, then either uploads or downloads one file depending on
 * Direction, and closes the session. Any exception is printed to the console and sets exit code 1.
 * Debug set to "yes" adds progress lines to the log.
 */
using System;
using System.IO;
using System.Configuration;
using logging;

namespace sshsft
{
    class Program
    {
        public struct SshConnectionInfo
        {
            public string Host;
            public string User;
            public string Pass;
        }
        static void Main()
        {
            //configuration items------------------------------------------------
            string dbugpath = System.Configuration.ConfigurationManager.AppSettings["dbugpath"];
            string debug = System.Configuration.ConfigurationManager.AppSettings["Debug"];
            DateTime now = System.DateTime.Now;
            string logPath;
            string date;
            logPath = "SFTP";
            // A single "y" gives the year within its century without a leading zero, so the stamp
            // is five digits instead of six in years whose last two digits are below 10.
            date = now.ToString("yMMdd");
            // dbugpath is joined with no separator, so it must end in one: "logs\" gives
            // "logs\SFTP" plus the stamp plus ".txt". AppendText creates the file or appends to
            // it, and the writer lives until Main ends.
            logPath = dbugpath + logPath + date + ".txt";
            using StreamWriter w = File.AppendText(logPath);
            //end configuration items --------------------------------------
            //debug log 
            string logmessage;
            // The comparison is exact and case-sensitive; "Yes" or a missing key turns extra
            // logging off.
            if (debug == "yes")
            {
                logmessage = "Starting SFTP File transfer at " + System.DateTime.Now.ToLongTimeString();
                logging.dirAppend.Log(logmessage, w);
            }
            SshConnectionInfo psftConn;
            Tamir.SharpSsh.SshTransferProtocolBase sshCp;
            try
            {
                psftConn = new SshConnectionInfo
                               {
                                   Host = System.Configuration.ConfigurationManager.AppSettings["HostName"],
                                   User = System.Configuration.ConfigurationManager.AppSettings["UserName"],
                                   Pass = System.Configuration.ConfigurationManager.AppSettings["PassWord"]                                                                                                                                            
                               };
                 //debug log 
                if (debug == "yes")
                {
                    // The password is masked so it never reaches the log file.
                    logmessage = "Host" + psftConn.Host + " UserName: " + psftConn.User +" Password: " + "********";
                    logging.dirAppend.Log(logmessage, w);
                }
                // The initializer sets Password after the constructor has run, before Connect uses
                // it.
                sshCp = new Tamir.SharpSsh.Sftp(psftConn.Host, psftConn.User){Password = psftConn.Pass};
                //debug log 
                if (debug == "yes")
                {
                    logmessage = "starting connect ";
                    logging.dirAppend.Log(logmessage, w);
                }
               // The session must be connected before Put or Get is called.
               sshCp.Connect();
               //debug log 
                if (debug == "yes")
                {
                    logmessage = "Connected ";
                    logging.dirAppend.Log(logmessage, w);
                }

                string Direct = System.Configuration.ConfigurationManager.AppSettings["Direction"];
                logmessage = "direction: " + Direct;
                // Direction is logged even when debug logging is off.
                logging.dirAppend.Log(logmessage, w);
                // Any value other than exactly "to", including a missing key, takes the download
                // branch.
                if (Direct == "to")
                {
                string lpath= System.Configuration.ConfigurationManager.AppSettings["lpath"];
                string rfile= System.Configuration.ConfigurationManager.AppSettings["rfile"];
                 //debug log 
                if (debug == "yes")
                {
                    logmessage = "Upload -- local file: "+ lpath+" remote file: "+ rfile;
                    logging.dirAppend.Log(logmessage, w);
                    logmessage = "starting file transfer";
                    logging.dirAppend.Log(logmessage, w);
                }
                // Put takes the local path first, then the remote name.
                sshCp.Put(lpath,rfile );
                //debug log 
                if (debug == "yes")
                {
                    logmessage = "file upload completed";
                    logging.dirAppend.Log(logmessage, w);
                }
                }
                else
                {
                string rfile= System.Configuration.ConfigurationManager.AppSettings["rfile"];
                string lpath= System.Configuration.ConfigurationManager.AppSettings["lpath"];
                 //debug log 
                if (debug == "yes")
                {
                    logmessage = "Download -- remote file: "+ rfile + " local path " + lpath;
                    logging.dirAppend.Log(logmessage, w);
                    logmessage = "starting file transfer";
                    logging.dirAppend.Log(logmessage, w);
                }
                // Get takes the remote name first, then the local path, the reverse of Put.
                sshCp.Get(rfile, lpath);
                //debug log 
                if (debug == "yes")
                {
                    logmessage = "file download completed";
                    logging.dirAppend.Log(logmessage, w);
                }
                }
                // Reached only on success; when an exception is thrown, the session is not closed
                // here.
                sshCp.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // A nonzero exit code lets a calling script detect failure, because Main returns
                // normally after the catch.
                Environment.ExitCode = 1;
                //debug log 
                if (debug == "yes")
                {
                    logmessage = e.Message;
                    logging.dirAppend.Log(logmessage, w);
                }
            }
        }
    }
}
