using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using static LogCollectorTool.MainWindow;

namespace LogCollectorTool
{
    /// <summary>
    /// Last page: shows the message and tip set through Utils.Data.
    /// </summary>
    public partial class Completion : Page
    {
        static Logger messageLogger = new Logger();

        public Completion()
        {
            InitializeComponent();
            messageText.Text = Utils.Data.getMessage();
            tipText.Text = Utils.Data.getTip();
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", Utils.Data.getMessage() + " " + Utils.Data.getTip());
            // A run without a shown window (no user agreement) has nobody to click Close: the
            // message goes to the console and the app ends with code 0.
            if (!App.ShowUI() && App.GetShowUserAgreement() != "yes")
            {
                Console.WriteLine(Utils.Data.getMessage());
                close();
            }
        }

        void onClose(Object sender, RoutedEventArgs e)
        {
            messageLogger.LogMessage(MethodBase.GetCurrentMethod().DeclaringType + " :: " + MethodBase.GetCurrentMethod().Name + " :: ", "User Action Close.");
            close();
        }

        /// <summary>
        /// Ends the app with exit code 0.
        /// </summary>
        void close()
        {
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }
    }
}
