/*
 * Runs regsvr32 on one DLL path to register or unregister it and blocks until the tool exits.
 * Install and UnInstall only choose the direction. RegisterUnregister checks that the file exists,
 * builds the quoted argument string, starts the tool and turns a nonzero exit code into a
 * Regsvr32Exception that keeps the code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace RegOxShellEx
{    
    /// <summary>
    /// Allows to register or unregister a COM server using the built-in regsvr32 utility. 
    /// Installation and uninstallation require elevated privileges.
    /// Hint: After registering a shell extension you may need to restart explorer.exe (e.g. kill the process
    /// and start a new process) to see the shell extension handler if Explorer was already running.
    /// </summary>
    class ComDllInstaller
    {
        /// <summary>
        /// Full file path of the COM DLL.
        /// </summary>
        private readonly string fullName;
        /// <summary>
        /// When true, the full regsvr32 command line is echoed to standard output before the run.
        /// </summary>
        private bool verbose;

        public ComDllInstaller(string fullName, bool verbose = false)
        {
            this.fullName = fullName;
            this.verbose = verbose;
        }

        /// <summary>
        /// Uses regsvr32.exe to register or unregister the component.
        /// See https://learn.microsoft.com/en-us/windows-server/administration/windows-commands/regsvr32
        /// </summary>
        private void RegisterUnregister(bool register)
        {
            // The check uses the path as given, before any quotes are added, so a missing file
            // throws FileNotFoundException without starting regsvr32.
            if (!File.Exists(fullName))
            {
                throw new FileNotFoundException("File not found: " + fullName);
            }

            // Quiet mode as a client is not admin
            string arguments = "/s ";            

            if (!register)
            {
                // Use /u for uninstallation
                arguments += "/u ";
            }

            // A quote is added only at an end that lacks one, so a path with spaces stays a single
            // argument; for example C:\Ext\a b.dll in deregister mode yields /s /u "C:\Ext\a
            // b.dll".
            if (!fullName.StartsWith("\""))
            {
                arguments += "\"";
            }
            arguments += fullName;
            if (!fullName.EndsWith("\""))
            {
                arguments += "\"";
            }

            if (verbose)
            {
                Console.WriteLine("regsvr32 " + arguments);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("regsvr32", arguments);
            // Starting the tool through the shell and then waiting for it to exit makes this call
            // block until registration finishes, so the exit code read below is final.
            startInfo.UseShellExecute = true;
            using (Process p = Process.Start(startInfo))
            {
                p.WaitForExit();

                // Any nonzero code counts as failure and is copied into RegSvrErrorId, which the
                // caller returns as its own exit code.
                if (p.ExitCode != 0)
                {
                    string description = register ? "register" : "deregister";
                    string message = string.Format("Failed to {0} DLL {1}. Regsvr32 error code: {2}", description, fullName, p.ExitCode);
                    throw new Regsvr32Exception(message)
                    {
                        RegSvrErrorId = p.ExitCode
                    };
                }
            }
        }

        /// <summary>
        /// Installs the COM server using the regsvr32 Windows utility.
        /// </summary>
        public void Install()
        {
            RegisterUnregister(true);
        }

        public void UnInstall()
        {
            RegisterUnregister(false);
        }
    }
}
