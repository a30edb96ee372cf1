/*
 * Allows one running copy per machine session through a named mutex, then builds a logger and
 * controller that both start-up modes share. With command-line arguments it runs console mode and
 * shuts down with that mode's exit code. Otherwise it reads the assembly title and version, logs
 * the start, and shows the base window hosting the main menu. On exit it releases the mutex only
 * if this copy still holds it.
 */
using System;
using System.Threading;
using System.Windows;
using EvveNex;
using System.Reflection;
using ValviRia;

namespace JaldeRio
{
    public partial class App : System.Windows.Application
    {
        Mutex AppExecuteMutex = new Mutex(false, "JaldeRio")
;
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A zero timeout returns at once; false means another process owns the mutex, so the
            // field is nulled to stop OnExit releasing a mutex this copy never owned.
            if (AppExecuteMutex.WaitOne(0, false) == false)
            {
                AppExecuteMutex.Close();
                AppExecuteMutex = null;
                this.Shutdown();
                return;
            }

            ZALDEFENLog Logger = new ZALDEFENLog("FlashTool", "./", 10, Level.CrtError | Level.GenError | Level.Info);

            ZALDEFENInterface Controller = new ZALDEFENInterface(Logger);

            if (e.Args.Length != 0)
            {
                JaldeRio.CUI.ConsoleMode ProcessResult;
                ProcessResult = new JaldeRio.CUI.ConsoleMode(e.Args, Logger, Controller);
                // No window opens in this path; the console result becomes the process exit code.
                this.Shutdown(ProcessResult.Execute());
            }
            else
            {
                Attribute attribute = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                var title = (attribute as AssemblyTitleAttribute).Title;

                string versionStr = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                Logger.Trace((uint)Level.Info, Sign.ExtFuncStart, "Application Start: " + title + " -V" + versionStr + "- ");

                Window mainWindow = new BaseWindowSystem.WindowComponents.BaseWindow(title, versionStr, Logger, Controller, true, new MainMenuUserControl());
                mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                mainWindow.Show();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            if (AppExecuteMutex != null)
            {
                AppExecuteMutex.ReleaseMutex();
                AppExecuteMutex.Close();
            }
        }
    }
}
