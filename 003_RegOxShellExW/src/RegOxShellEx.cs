/*
 * Carries out one register or unregister run and turns its outcome into an integer result. It
 * checks the mode and path, hands the library to ComDllInstaller, can restart Explorer through
 * RestartManagerAccess, and maps each kind of failure to its own code. Failure message boxes
 * appear only when verbose is set, except for an Explorer restart failure, which is always shown.
 */
using System;
using System.Windows;

namespace RegOxShellExW
{
    /// <summary>
    /// Public class to register or deregister the RegOxShellEx COM library in windows explorer.
    /// </summary>
    public class RegOxShellEx
    {
        /// <summary>
        /// Shows a modal error box with an empty caption and an OK button, and blocks until the
        /// user closes it.
        /// </summary>
        private static void ShowError(string errorText)
        {
            MessageBox.Show(errorText, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The action to perform on the shell extension.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// No valid mode was given.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Signals to register the shell extension.
            /// </summary>
            Register = 1,

            /// <summary>
            /// Signals to deregister the shell extension.
            /// </summary>
            Deregister = 2
        }

        /// <summary>
        /// Installs or uninstalls.
        /// </summary>
        /// <param name="mode">Mode: register or deregister.</param>
        /// <param name="fullName">Path and filename of COM library.</param>
        /// <param name="restartExplorer">Should windows explorer be restarted.</param>
        /// <param name="verbose">Should errors be shown in a message box.</param>
        /// <returns>0 for success, != 0 if an error occurred. On regsvr32 error returns the error code.</returns>
        public int InstallUninstall(Mode mode, string fullName, bool restartExplorer, bool verbose)
        {
            // Result codes: 0 on success, -2 for Unknown mode, -3 for a null or empty path, the
            // regsvr32 exit code when regsvr32 fails, and -1 for any other exception, such as
            // FileNotFoundException for a missing library.
            try
            {
                if (mode == Mode.Unknown)
                {
                    if (verbose)
                    {
                        ShowError("Error: Unknown mode");
                    }

                    return -2;
                }

                if (string.IsNullOrEmpty(fullName))
                {
                    Console.Error.WriteLine();

                    if (verbose)
                    {
                        ShowError("Error: Missing path");
                    }

                    return -3;
                }

                // The installer keeps its default verbose setting of off, so the regsvr32 command
                // line is not written to the console.
                ComDllInstaller comInstaller = new ComDllInstaller(fullName);

                if (mode == Mode.Register)
                {
                    ZenneNor.Logger.Info("Registering...");
                    comInstaller.Install();
                }
                else if (mode == Mode.Deregister)
                {
                    ZenneNor.Logger.Info("Unregistering...");
                    comInstaller.UnInstall();
                }

                // This point is reached only when registration or unregistration did not throw, so
                // a failed regsvr32 run never restarts Explorer.
                if (restartExplorer)
                {
                    // The inner try keeps a restart failure from changing the result, so the
                    // method still returns 0 after showing the error.
                    try
                    {
                        ZenneNor.Logger.Info("Restarting explorer...");
                        // After the restart, the call waits 3000 ms before returning.
                        RestartManagerAccess.RestartProcess("explorer", 3000);
                    }
                    catch (Exception exRest)
                    {
                        ShowError(string.Format("Error restarting explorer: {0}{1}{1}{2}", exRest.Message, Environment.NewLine, exRest.StackTrace));
                    }
                }

                return 0;
            }
            catch (Regsvr32Exception regsvrEx)
            {
                if (verbose)
                {
                    ShowError(regsvrEx.Message);
                }

                // This value is never 0, because ComDllInstaller throws Regsvr32Exception only for
                // a non-zero exit code.
                return regsvrEx.RegSvrErrorId;
            }
            catch (Exception ex)
            {
                if (verbose)
                {
                    ShowError(ex.Message);
                }

                return -1;
            }
        }
    }
}
