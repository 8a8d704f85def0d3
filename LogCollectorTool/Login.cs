/*
 * Checks for an internet connection whenever a frame in this page starts navigating. If there is
 * none, it shows a message and ends the application. The Loaded handler attached in the
 * constructor does nothing.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using static LogCollectorTool.MainWindow;
using System.Windows.Markup;

namespace LogCollectorTool
{
    /// <summary>
    /// Login to Service
    /// </summary>
    public partial class Login : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
    {
        Logger messageLogger = new Logger();

        public Login()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.Login_Loaded);
        }

        private void Login_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void IMS_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (!Utils.checkInternet())
            {
                System.Windows.MessageBox.Show("Internet connection is required.\nPlease check your connection and try again.");
                // The navigation itself is not cancelled; the handler only asks for shutdown and
                // returns.
                close();
                return;
            }
        }

        private void close()
        {
            // With explicit shutdown mode, only the Shutdown call below ends the application.
            // Closing a window does not.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            System.Windows.Application.Current.Shutdown();
        }
    }
}
