/*
 * Runs the whole tool from application startup. It opens a log file next to the executable, reads
 * --mode, --path, --restartExplorer and --verbose from the command line, passes them to
 * RegOxShellEx.InstallUninstall, and shuts the application down with the returned value as the
 * process exit code. Any exception that escapes this sequence is shown in a message box and gives
 * an exit code of -1.
 */
using ZenneNor;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace RegOxShellExW
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raises the System.Windows.Application.Startup event.
        /// </summary>
        /// <param name="e">System.Windows.StartupEventArgs</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // The log sits next to the executable, and its name matches the RegOxShellEx*.log
                // pattern that RestartManagerAccess.SaveLogs copies.
                string logfile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RegOxShellExW.log");
                Logger.Init(TraceLevel.Verbose, true, logfile, false, 1000000, 0, false, false);

                Logger.Info("Logger initialized");

                // The first element is the program path; it matches no flag, so the loop passes
                // over it.
                string[] args = Environment.GetCommandLineArgs();
                Logger.Verbose("Command line arguments are: {0}", string.Join(",", args));

                RegOxShellEx.Mode mode = RegOxShellEx.Mode.Unknown;
                string path = null;
                bool restartExplorer = false;
                bool verbose = false;

                // The loop moves on by one element at a time, even after a flag's value, so that
                // value is also checked as a flag: "--path --verbose" sets path to "--verbose" and
                // also turns verbose on. A flag that appears again overrides its earlier value.
                for (int i = 0; i < args.Length; i++)
                {
                    if ((args[i] == "--mode") && (args.Length > (i + 1)))
                    {
                        string strMode = args[i + 1];

                        // The match is exact and case-sensitive; any other value leaves mode as it
                        // was, so it stays Unknown and InstallUninstall returns -2.
                        if (strMode == "register")
                        {
                            mode = RegOxShellEx.Mode.Register;
                        }
                        else if (strMode == "deregister")
                        {
                            mode = RegOxShellEx.Mode.Deregister;
                        }
                    }
                    else if ((args[i] == "--path") && (args.Length > (i + 1)))
                    {
                        path = args[i + 1];
                    }
                    else if (args[i] == "--restartExplorer")
                    {
                        restartExplorer = true;
                    }
                    else if (args[i] == "--verbose")
                    {
                        verbose = true;
                    }
                }

                Logger.Info((mode == RegOxShellEx.Mode.Register) ? "Starting to register shell extension..." : "Starting to unregister shell extension...");
                RegOxShellEx shellEx = new RegOxShellEx();
                int retVal = shellEx.InstallUninstall(mode, path, restartExplorer, verbose);

                // The return value of InstallUninstall becomes the process exit code, for example
                // -3 when --path is missing.
                this.Shutdown(retVal);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                this.Shutdown(-1);
            }
        }
    }
}
