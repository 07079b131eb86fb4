/*
 * Parses the command line into a mode, a DLL path and a restart switch, then has ComDllInstaller
 * register or unregister that DLL and, when asked, restarts the file browser through
 * RestartManagerAccess. Both checks run before any work, so a missing mode or path stops the run
 * before regsvr32 is started. Every outcome becomes the process exit code: 0 on success, -2 for no
 * mode, -3 for no path, regsvr32's own code when it fails, and -1 for any other exception.
 */
using System;

namespace RegOxShellEx
{
    class Program
    {
        /// <summary>
        /// Unknown is the starting value and stays set unless a recognised --mode word is seen,
        /// which is what the check after parsing relies on.
        /// </summary>
        private enum Mode
        {
            Unknown,
            Register,
            Deregister
        }

        static int Main(string[] args)
        {
            try
            {
                var mode = Mode.Unknown;
                string path = null;
                bool restartExplorer = false;
                bool verbose = false;

                // The value after --mode or --path is not skipped, so it is also tested as a flag
                // on the next pass; a repeated flag overrides earlier ones, and an unrecognised
                // mode word leaves the mode unchanged.
                for (int i = 0; i < args.Length; ++i)
                {
                    if (args[i] == "--mode" && args.Length > i + 1)
                    {
                        var modeString = args[i + 1];
                        if (modeString == "register")
                        {
                            mode = Mode.Register;
                        }
                        else if (modeString == "deregister")
                        {
                            mode = Mode.Deregister;
                        }                        
                    }
                    else if (args[i] == "--path" && args.Length > i + 1)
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

                if (mode == Mode.Unknown)
                {
                    Console.Error.WriteLine("Error: Unknown mode");
                    PrintUsage();
                    return -2;
                }

                if (string.IsNullOrEmpty(path))
                {
                    Console.Error.WriteLine("Error: Missing path");
                    PrintUsage();
                    return -3;
                }

                var comDll = new ComDllInstaller(path, verbose);

                if (mode == Mode.Register)
                {
                    Console.WriteLine("Installing Windows Explorer integration...");
                    comDll.Install();
                }
                else if (mode == Mode.Deregister)
                {
                    Console.WriteLine("Uninstalling Windows Explorer integration...");
                    comDll.UnInstall();
                }

                if (restartExplorer)
                {
                    // Runs only after registration has finished, so the restarted browser picks up
                    // the change; 4000 is the wait in milliseconds after the restart, and if no
                    // explorer process is running a FileNotFoundException lands in the -1 branch.
                    RestartManagerAccess.RestartProcess("explorer", 4000);
                    Console.WriteLine("Restarting Windows Explorer...");
                }

                return 0;
            }
            catch (Regsvr32Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.Write(ex.StackTrace);
                return ex.RegSvrErrorId;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.Write(ex.StackTrace);
                return -1;
            }
        }

        static void PrintUsage()
        {
            Console.WriteLine("RegOxShellEx --mode <register|deregister> <--restartExplorer> <--verbose> --path <DLL>");
        }
    }
}
