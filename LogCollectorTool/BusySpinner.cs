using System.Windows;
using System.Windows.Controls;

namespace LogCollectorTool
{
    /// <summary>
    /// Shows an endless progress bar in the given panel while a task runs.
    /// </summary>
    class BusySpinner
    {
        private ProgressBar bar = new ProgressBar { IsIndeterminate = true, Height = 10 };

        public void Start(Panel panel)
        {
            if (!panel.Children.Contains(bar))
            {
                panel.Children.Add(bar);
            }
            panel.Visibility = Visibility.Visible;
        }

        public void Stop(Panel panel)
        {
            panel.Children.Remove(bar);
        }
    }
}
