using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    class Utils
    {
        /// <summary>
        /// Name of the package without ".zxp", set when the package is made and read by the pages
        /// that copy or upload it.
        /// </summary>
        private static String zxpFileName = "";

        public static String getZXPFileName()
        {
            return zxpFileName;
        }

        public static void setZXPFileName(String fileName)
        {
            zxpFileName = fileName;
        }

        /// <summary>
        /// Text shown on the user agreement page.
        /// </summary>
        public static String getProductInfo()
        {
            return String.Format(LogCollectorTool.Resources.Resource1.ProductInfo, Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        public static Boolean checkInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// True when the log upload service answers.
        /// </summary>
        public static Boolean isApipReachable()
        {
            return isReachable(LCTConsts.lctRestURL);
        }

        /// <summary>
        /// True when the sign-in service answers.
        /// </summary>
        public static Boolean isIMSReachable()
        {
            return isReachable(IMSLibWrapper.IMSConsts.ims_url);
        }

        /// <summary>
        /// Any HTTP answer, an error status too, means the host is reachable; no answer within 10 s
        /// or a failed connection means it is not.
        /// </summary>
        private static Boolean isReachable(String url)
        {
            Logger messageLogger = new Logger();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    e.Response.Close();
                    return true;
                }
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", url + " not reachable :: " + e.Status);
                return false;
            }
            catch (Exception e)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", url + " not reachable :: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Message and tip shown on the completion page.
        /// </summary>
        public static class Data
        {
            private static String message = "";
            private static String tip = "";

            public static String getMessage()
            {
                return message;
            }

            public static void setMessage(String msg)
            {
                message = msg;
            }

            public static String getTip()
            {
                return tip;
            }

            public static void setTip(String tipText)
            {
                tip = tipText;
            }
        }
    }
}
