using System;
using System.Reflection;
using System.Windows;
using BaseWindowSystem.WindowComponents;
using EvveNex;
using ValviRia;

namespace CalriTec
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // One logger and interface serve both modes, so console jobs and the window log to the
            // same place.
            ZALDEFENLog Logger = new ZALDEFENLog("SmartMaintenance", "./", 10, Level.CrtError | Level.GenError | Level.Info);
            ZALDEFENInterface Controller = new ZALDEFENInterface(Logger);

            // Any argument at all selects console mode, and no window is ever created.
            if (e.Args.Length != 0)
            {
                // The result of Execute becomes the process exit code.
                this.Shutdown(new CUI.ConsoleMode(e.Args, Logger, Controller).Execute());
                return;
            }

            // The assembly must carry an AssemblyTitle attribute, or .Title is read on null here.
            string title = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute))).Title;
            string versionStr = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Window mainWindow = new BaseWindow(title, versionStr, Logger, Controller, true, new MainMenuUserControl());
            mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mainWindow.Show();
        }
    }
}
