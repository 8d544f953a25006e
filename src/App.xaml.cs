/*
 * Starts the WPF launcher as a single instance and passes it the options parsed from the command
 * line. Main creates a named semaphore; if that name already exists, it looks for the other
 * process with the same executable path, brings its window forward, and exits. Otherwise Main
 * builds App, which hooks a handler that logs any unhandled dispatcher exception and ends the
 * process. It then opens MainWindow with a two-element option array and runs it while the
 * semaphore handle stays open.
 */
namespace ScanUtilityLauncher
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using System.Threading;
    using ScanUtilityLauncher.Loggers;
    using System.Windows;
    using ScanUtilityLauncher.Views;

    public partial class App : System.Windows.Application
    {
        #region Variables

        /// <summary>
        /// native method
        /// </summary>
        private class NativeMethods
        {
            /// <summary>
            /// Win32 user32 imports that act on another process's top-level window by its handle.
            /// </summary>
            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll")]
            internal static extern bool IsIconic(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool IsZoomed(IntPtr hWnd);
        }

        /// const value
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Default first element of the option array when no "-f=" argument is given.
        /// </summary>
        private const string STARTUP_APPLICATION = "SULA";
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
            // Subscribed in the constructor so it covers every exception raised on the UI thread
            // once Run starts.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }


        #region Main
        /// <summary>
        /// 2重起動防止
        /// </summary>
        /// <param name="args"></param>
        [STAThread()]
        public static void Main(string[] args)
        {
            // checked multiple launch
            const string semaphoreName = "SUL_MultipleLaunchPrevention";
            // createdNew becomes false when another process already holds a semaphore under the
            // same name. The semaphore is never waited on; only whether it already exists matters.
            var createdNew = true;

            // The using block covers app.Run, so the handle stays open until the UI shuts down and
            // later launches see the name as taken.
            using (new Semaphore(1, 1, semaphoreName, out createdNew))
            {
                // if greater than 2, show own priviuos window and exit myself
                if (!createdNew)
                {
                    var previousProcess = getPreviousProcess();
                    if (previousProcess != null)
                    {
                        showForegroundPreviousWindow(previousProcess);
                    }

                    return;
                }

                var app = new App();

                app.InitializeComponent();

                // The window receives the array from AnalysisOption: the startup value at index 0
                // and the install mode at index 1.
                var mainWindow = new MainWindow(AnalysisOption(args));
                
                app.Run(mainWindow);
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// App_DispatcherUnhandledException
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.WriteCritical(e);
            // Marking the exception handled stops WPF's default crash handling. Exit then ends the
            // process with code 0 after the error is logged.
            e.Handled = true;
            Environment.Exit(0);
        }
        #endregion

        #region Private
        /// <summary>
        /// previous process
        /// </summary>
        /// <returns></returns>
        private static Process getPreviousProcess()
        {
            Process returnProcess = null;

            try
            {
                var currentProcess = Process.GetCurrentProcess();

                // Candidates share the process name. They must also have a different Id and a main
                // module path that matches this executable, ignoring case.
                foreach (var checkProcess in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    if (checkProcess.Id != currentProcess.Id &&
                        string.Compare(checkProcess.MainModule.FileName, currentProcess.MainModule.FileName, true) == 0)
                    {
                        returnProcess = checkProcess;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                returnProcess = null;
            }
            return returnProcess;
        }

        /// <summary>
        /// foreground and show
        /// </summary>
        /// <param name="previousProcess"></param>
        private static void showForegroundPreviousWindow(Process previousProcess)
        {
            try
            {
                var handle = previousProcess.MainWindowHandle;

                // A maximized window is also restored, so it comes back at normal size rather than
                // maximized.
                if (NativeMethods.IsIconic(handle) || NativeMethods.IsZoomed(handle))
                {
                    // ShowWindowAsync posts the request without waiting for the other process to
                    // handle it.
                    NativeMethods.ShowWindowAsync(handle, SW_RESTORE);
                }

                NativeMethods.SetForegroundWindow(handle);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
        }

        /// <summary>
        /// AnalysisOption
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string[] AnalysisOption(string[] args)
        {
            string[] returnString = { STARTUP_APPLICATION, string.Empty };
            string installmode = string.Empty;

            const string Flagment = "-f=";
            const string Install = "-i=";



            if (args != null && args.Length > 0)
            {
                foreach (string str in args)
                {
                    // Prefixes are matched ignoring case. When an option repeats, the last one
                    // wins. "-f=" with nothing after it sets index 0 to an empty string.
                    if (str.StartsWith(Flagment, StringComparison.CurrentCultureIgnoreCase))
                    {
                        returnString[0] = str.Substring(Flagment.Length);
                    } else if (str.StartsWith(Install, StringComparison.CurrentCultureIgnoreCase))
                    {
                        installmode = str.Substring(Install.Length);
                    }
                    
                }
            }

            if (!string.IsNullOrEmpty(installmode))
            {
                // This check is case-sensitive. For example, args {"-F=abc", "-i=uninstall"} give
                // {"abc", "uninstall"}, while {"-i=Uninstall"} gives {"SULA", ""}.
                if (installmode.Equals("uninstall"))
                {
                    returnString[1] = installmode;
                }
            }

            return returnString;
        }
        #endregion 
    }
}
