/*
 * Shows the product agreement text and routes the user's choice. Continue moves to the
 * Confirmation page. Cancel ends the application: with exit code LCT_UA_CANCEL for the "cct"
 * source, otherwise through a normal shutdown. The hyperlink opens a help target chosen by the UI
 * culture, resolved against the application folder.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using static LogCollectorTool.MainWindow;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Runtime.Remoting.Contexts;
using System.Windows.Markup;
using static LogCollectorTool.Resources.Resource1;
using System.CodeDom.Compiler;
using System.Windows.Navigation;

namespace LogCollectorTool
{
    public partial class UserAgreement : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
    {
        Logger messageLogger = new Logger();

        public UserAgreement()
        {
            InitializeComponent();
            // The text comes entirely from Utils.getProductInfo and is set once, when the page is
            // built.
            agreementText.Text = Utils.getProductInfo();
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "UserAgreement");
        }


        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            CultureInfo uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
            String go_URL = LogCollectorTool.Resources.Resource1.GoURL;

            // Any culture name containing "ja-", for example "ja-JP", selects the Japanese
            // resource; all others use the default.
            if (uiCulture.ToString().Contains("ja-"))
            {
                go_URL = LogCollectorTool.Resources.Resource1.GoURL_ja;
            }
            // Path.Combine returns the resource value unchanged when it is rooted. Otherwise it is
            // resolved against the entry assembly's folder.
            go_URL = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), go_URL);
            try
            {
                // Opens the target with its shell-registered handler. A failure is logged with the
                // target and the page stays as it was.
                Process.Start(go_URL);
            }
            catch (Exception ex)
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", go_URL + " :: " + ex.ToString());
            }
        }

        private void onContinue(Object sender, System.Windows.RoutedEventArgs e)
        {
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "User Action Continue.");
            NavigationService.Navigate(new Confirmation());
        }

        private void onCancel(Object sender, System.Windows.RoutedEventArgs e)
        {
            // Environment.Exit does not return, so the lines after this block run only for sources
            // other than "cct". Those end through Shutdown with exit code 0.
            if (App.GetSourceApp().Equals("cct"))
            {
                messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: CCT :: Shutting Down Application as Cancel is clicked");
                Environment.Exit((int)LCT_STATUS.LCT_UA_CANCEL);
            }
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", " :: Shutting Down Application as Cancel is clicked");
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }
    }
}
