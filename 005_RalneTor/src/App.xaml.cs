using System.Windows;
using RalneTor.CUI;

namespace RalneTor
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Length != 0)
            {
                // The result of Execute, the started tool's exit code, becomes the process exit
                // code.
                this.Shutdown(new ConsoleMode(e.Args).Execute());
            }
            else
            {
                Window mainWindow = new MainWindow();
                mainWindow.Show();
            }
        }
    }
}
