using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;

namespace Updater
{
    public class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();

                int timeToWaitInMilliseconds = 0;
                string installer = string.Empty;
                string installParams = string.Empty;
                string cyleVelExecutable = string.Empty;

                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--timeToWait" && args.Length > i + 1)
                    {
                        timeToWaitInMilliseconds = int.Parse(args[i + 1]);
                    }
                    else if (args[i] == "--installer" && args.Length > i + 1)
                    {
                        installer = args[i + 1];
                    }
                    else if (args[i] == "--parameters" && args.Length > i + 1)
                    {
                        installParams = args[i + 1];
                    }
                    else if (args[i] == "--CyleVelExe" && args.Length > i + 1)
                    {
                        cyleVelExecutable = args[i + 1];
                    }
                }
                var updater = new MsiWindowsInstallerUpdater();
                int exitCode = updater.Update(timeToWaitInMilliseconds, cyleVelExecutable, installer, installParams);
                Current.Shutdown(exitCode);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown(-1);
            }
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            Updater.App app = new Updater.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
