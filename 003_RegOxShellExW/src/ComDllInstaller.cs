/*
 * Registers or unregisters a COM library by running the system regsvr32 tool on it and waiting for
 * it to finish. Install and UnInstall both call RegisterUnregister, which checks that the file
 * exists, builds a silent regsvr32 command line and turns a non-zero exit code into a
 * Regsvr32Exception that carries that code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace RegOxShellExW
{
    /// <summary>
    /// Wrapper class to simplly use the regsvr32.exe to handle COM libraries.
    /// </summary>
    internal class ComDllInstaller
    {
        /// <summary>
        /// Path of the library, stored exactly as given; quotes are added only when the command
        /// line is built.
        /// </summary>
        private readonly string fullName;
        private readonly bool verbose;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComDllInstaller"/> class.
        /// </summary>
        /// <param name="fullName">Fullname and path of COM library.</param>
        /// <param name="verbose">Should more information be logged in console.</param>
        public ComDllInstaller(string fullName, bool verbose = false)
        {
            this.fullName = fullName;
            this.verbose = verbose;
        }

        /// <summary>
        /// The file check runs first, so a missing file throws FileNotFoundException and regsvr32
        /// is never started.
        /// </summary>
        private void RegisterUnregister(bool register)
        {
            if (!File.Exists(fullName))
            {
                throw new FileNotFoundException("File not found: " + fullName);
            }

            // /s makes regsvr32 run silently, so results come only from its exit code; /u is
            // appended for unregistering.
            string arguments = "/s ";

            if (!register)
            {
                arguments += "/u ";
            }

            // Quotes are added only where they are missing, so a path with spaces stays one
            // argument: C:\My Dlls\a.dll becomes /s "C:\My Dlls\a.dll" for register and /s /u
            // "C:\My Dlls\a.dll" for unregister.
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

            using (Process p = Process.Start(new ProcessStartInfo("regsvr32", arguments) { UseShellExecute = true }))
            {
                // Blocks until regsvr32 ends, because the exit code can only be read after the
                // process has exited.
                p.WaitForExit();

                if (p.ExitCode != 0)
                {
                    string action = register ? "register" : "deregister";

                    throw new Regsvr32Exception(string.Format("Failed to {0} DLL {1}. Regsvr32 error code: {2}", action, fullName, p.ExitCode))
                    {
                        RegSvrErrorId = p.ExitCode
                    };
                }
            }
        }

        /// <summary>
        /// Installs the COM library. This might need administrative permissions.
        /// </summary>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="Regsvr32Exception"></exception>
        public void Install()
        {
            this.RegisterUnregister(true);
        }

        /// <summary>
        /// Uninstalls the COM library. This might need administrative permissions.
        /// </summary>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="Regsvr32Exception"></exception>
        public void UnInstall()
        {
            this.RegisterUnregister(false);
        }
    }
}
