using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace RalneTor
{
    /// <summary>
    /// Shows the launcher's name and version, then closes itself.
    /// </summary>
    public partial class SplashWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
            ProductLabel.Content = "Launcher V" + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            // Stopping the timer before Close keeps a second tick from closing the window again.
            // The two seconds count from Loaded, not from construction.
            timer.Tick += (s, args) => { timer.Stop(); Close(); };
            timer.Start();
        }
    }
}
