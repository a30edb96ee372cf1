/*
 * Starts the WPF application while allowing only one running instance. A named system mutex
 * detects an instance that is already running; if one is found, the new process shuts down before
 * any setup. Otherwise a shared log and a connection built on that log are created. With
 * command-line arguments, the process runs console mode and exits with its result code. With no
 * arguments, it opens a centred main window with the main menu.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using BaseWindowSystem.WindowComponents;
using SoldaTix.CUI;
using System.Threading;
using EvveNex;
using ValviRia;

namespace SoldaTix
{
    #region App

    /// <summary>
    /// App
    /// </summary>
    public partial class App
    {
        #region Fields

        /// <summary>
        /// Held in a static field so the reference, and with it ownership of the named mutex, lasts
        /// as long as the process.
        /// </summary>
        private static Mutex gMutex; //globalMutex

        #endregion Fields

        #region Methods

        /// <summary>
        /// Invokes when startting
        /// </summary>
        /// <param name="e">StartupEventArgs</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // 引数にtrueを与えると，このWindow Formを
            // 実行するスレッドが所有者になる
            // 今回は，このWindow Formはメインスレッドで実行する
            // という意味（特別な理由がない限りはこの記述が正します）
            bool bCreateNew;
            // The name is system-wide, so bCreateNew is false whenever another process already
            // holds a mutex of this name.
            gMutex = new Mutex(true, "MyAppName", out bCreateNew);

            // bCreateNewがfalseのときは二重起動しない
            if (!bCreateNew)
            {
                Current.Shutdown();
                return;
            }

            // Runs only for the first instance, after the duplicate check, so a second launch
            // never reaches the base startup logic.
            base.OnStartup(e);
            // WPF
            ZALDEFENLog Log = new ZALDEFENLog(null, 1, EvveNex.Level.Debug | EvveNex.Level.Warning | EvveNex.Level.GenError | EvveNex.Level.CrtError | EvveNex.Level.Info);
            ZALDEFENInterface Connection = new ZALDEFENInterface(Log);
            
            //-----------------------------------------------------
            // Commands support for command line solution
            if (e.Args.Length > 0)
            {
                ConsoleMode consoleMode = new ConsoleMode(e.Args, Log, Connection);

                // Shutdown the application
                Shutdown(consoleMode.Execute());
                return;
            }

            // Requires the assembly to carry an AssemblyTitleAttribute; the title and assembly
            // version are passed to the window.
            string sTitle = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute))).Title;
            string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The same log and connection objects used by console mode are handed to the window.
            Window window = new BaseWindow(sTitle, sVersion, Log, Connection, true, new MainMenuUserControl());
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        #endregion Methods
    }

    #endregion App
}
