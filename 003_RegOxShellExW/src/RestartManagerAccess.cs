/*
 * Restarts a process by name, used here for the Explorer shell, through the Windows Restart
 * Manager API. RestartProcess first has GetProcesses turn each running instance into an
 * RmUniqueProcess, which holds the process ID and creation time. It then opens a session under a
 * new GUID key, registers those instances, shuts them down through RmShutdown, kills any instance
 * left with that name, calls RmRestart, ends the session and sleeps for the given time. When no
 * instance is found, it logs the full process list, falls back to RestartExplorer and copies the
 * log files with SaveLogs. Failures are logged rather than rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Text;
using System.Threading;

namespace RegOxShellExW
{
    internal static class RestartManagerAccess
    {
        /// <summary>
        /// WM_USER (1024) is the start of the window message range free for private use;
        /// RestartExplorer adds an offset to it.
        /// </summary>
        private const int WM_USER = 1024;

        #region RestartManagerImplementation
        /// <summary>
        /// Flags enum, so the values can be combined with bitwise OR when passed to RmShutdown.
        /// </summary>
        [Flags]
        private enum RmShutdownType : uint
        {
            RmForceShutdown        = 0x1,
            RmShutdownOnlyRegistered = 0x10,
        }

        /// <summary>
        /// Restart Manager calls this with the percent completed; RestartProcess passes a lambda
        /// that does nothing.
        /// </summary>
        private delegate void RmWriteStatusCallback(uint nPercentComplete);

        // C# equivalent of the RM_UNIQUE_PROCESS struct
        private struct RmUniqueProcess
        {
            /// <summary>
            /// A process ID can be reused after a process ends, so the ID is paired with the start
            /// time to pick out one process instance.
            /// </summary>
            public int     dwProcessId;
            public FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Returns a Win32 error code; RestartProcess ignores it.
        /// </summary>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmRestart(IntPtr pSessionHandle, int dwRestartFlags, RmWriteStatusCallback fnStatus);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmShutdown")]
        private static extern int RmShutdown(IntPtr pSessionHandle, RmShutdownType lActionFlags, RmWriteStatusCallback fnStatus);

        // From "Restart Manager" https://learn.microsoft.com/en-us/windows/win32/api/restartmanager/
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out IntPtr pSessionHandle, int dwSessionFlags, string strSessionKey);

        /// <summary>
        /// Takes separate arrays of files, applications and services, each with its count;
        /// RestartProcess passes only the application array.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmRegisterResources(
            IntPtr pSessionHandle,
            uint nFiles,
            string[] rgsFilenames,
            uint nApplications,
            RmUniqueProcess[] rgApplications,
            uint nServices,
            string[] rgsServiceNames);

        /// <summary>
        /// Ends a restart manager session previously started by 
        /// <see cref="RmStartSession"/>.
        /// </summary>
        /// <param name="pSessionHandle">
        /// Handle to a restart manager session.
        /// </param>
        /// <returns>type Int, Zero for success, error code otherwise.</returns>
        /// <remarks>
        /// Gains write access to the restart manager structures for the session,
        /// and closes the session handle.
        /// </remarks>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(IntPtr pSessionHandle);

        /// <summary>
        /// Gets information about the specified process.
        /// </summary>
        /// <param name="hProcess">
        /// A handle to the process.
        /// </param>
        /// <param name="lpCreationTime">
        /// Receives a FILETIME structure containing the process creation time.
        /// </param>
        /// <param name="lpExitTime">
        /// Receives a FILETIME structure containing the process exit time.
        /// </param>
        /// <param name="lpKernelTime">
        /// Receives a FILETIME structure containing the process kernel-mode time.
        /// </param>
        /// <param name="lpUserTime">
        /// Receives a FILETIME structure containing the process user-mode time.
        /// </param>
        /// <returns>type Bool, true for success, false otherwise.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetProcessTimes(
            IntPtr hProcess, out FILETIME lpCreationTime, out FILETIME lpExitTime,
            out FILETIME lpKernelTime, out FILETIME lpUserTime);

        /// <summary>
        /// Queues a message to a window's thread and returns without waiting for it to be handled.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns IntPtr.Zero when no window matches the class or title.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        /// <summary>
        /// Restart the specified process.
        /// </summary>
        /// <param name="processName">Name of process to be restarted.</param>
        /// <param name="timeToWaitAfterRestart">Sleep time in milliseconds after restarting the process.</param>
        public static void RestartProcess(string processName, int timeToWaitAfterRestart = 0)
        {
            try
            {
                // A new GUID string for each call, so every call opens its own session key.
                string key = Guid.NewGuid().ToString();
                ZenneNor.Logger.Verbose("New key: {0}", key);

                // Get a list of all the processes we want to close.
                ZenneNor.Logger.Verbose("Trying to get explorer process(es)");
                // This can hold fewer entries than there are running instances, because
                // GetProcesses skips any instance it cannot read.
                RmUniqueProcess[] processInfo = GetProcesses(processName);

                // The Restart Manager path runs only when at least one instance was captured; the
                // RmStartSession result must also be 0 before anything is registered or killed.
                if (processInfo.Length > 0)
                {
                    // Check whether our process was found and registered.
                    if (RmStartSession(out IntPtr pSessionHandle, 0, key) == 0)
                    {
                        // We've found our process, so register it as a resource
                        RmRegisterResources(pSessionHandle, 0, null, (uint)processInfo.Length, processInfo, 0, null);

                        try
                        {
                            RmShutdown(pSessionHandle, RmShutdownType.RmForceShutdown, null);

                            // The process list is fetched again here, so every instance with the name
                            // is killed, including any started after GetProcesses ran.
                            foreach (Process proc in Process.GetProcessesByName(processName))
                            {
                                proc.Kill();
                            }

                            // Restart the resource we've found and registered, which should be our process.
                            RmRestart(pSessionHandle, 0, (_) => { });
                        }
                        finally
                        {
                            // Dispose of our instance of the resource manager.
                            RmEndSession(pSessionHandle);
                        }

                        // Give a little time for it to finish restarting, then return.
                        Thread.Sleep(timeToWaitAfterRestart);
                    }
                }
                else
                {
                    ZenneNor.Logger.Error("No explorer process(es) found.");
                    // Builds one line per running process in the form "name (id)", for example
                    // "svchost (812)", and logs it as a single block.
                    StringBuilder strbProcesses = Process.GetProcesses().Aggregate(new StringBuilder(), (current, next) => current.AppendLine(string.Format("{0} ({1})", next.ProcessName, next.Id)));
                    ZenneNor.Logger.Verbose("All processes:");
                    ZenneNor.Logger.Verbose(strbProcesses.ToString());
                    ZenneNor.Logger.Verbose("Trying to find explorer process again...");
                    RestartExplorer();
                    // Copies the logs after the fallback so they include its output.
                    SaveLogs();
                }
            }
            catch (Exception e)
            {
                ZenneNor.Logger.Error("Error restarting process \"{0}\": {1}", processName, e.Message);
                ZenneNor.Logger.Verbose(e.StackTrace);
                SaveLogs();
            }
        }

        /// <summary>
        /// Process.GetProcessesByName matches the name without ".exe", so "explorer" finds
        /// explorer.exe instances.
        /// </summary>
        private static RmUniqueProcess[] GetProcesses(string processName)
        {
            List<RmUniqueProcess> processList = new List<RmUniqueProcess>();
            Process[] procs = Process.GetProcessesByName(processName);

            ZenneNor.Logger.Verbose("Found {0} process(es) for process name \"{1}\"", procs.Length, processName);

            foreach (Process proc in procs)
            {
                // Reading proc.Handle can throw, for example when access to the process is denied;
                // the catch logs the error and skips only that instance.
                try
                {
                    FILETIME creation;
                    FILETIME exit;
                    FILETIME kernel;
                    FILETIME user;

                    RmUniqueProcess current;
                    current.dwProcessId = proc.Id;
                    // Only the creation time is used, for RmUniqueProcess; the exit, kernel and
                    // user times are discarded, and the return value is not checked.
                    GetProcessTimes(proc.Handle, out creation, out exit, out kernel, out user);
                    current.ProcessStartTime = creation;

                    processList.Add(current);
                }
                catch (Exception ex)
                {
                    ZenneNor.Logger.Error("Error creating unique process: {0}", ex.Message);
                    ZenneNor.Logger.Verbose(ex.StackTrace);
                }
            }

            return processList.ToArray();
        }

        /// <summary>
        /// Runs two independent steps, each in its own try block, so a failure while posting to the
        /// taskbar window still lets the new explorer.exe launch.
        /// </summary>
        private static void RestartExplorer()
        {
            try
            {
                // Shell_TrayWnd is the window class of the taskbar that Explorer owns.
                IntPtr trayWindow = FindWindow("Shell_TrayWnd", null);
                if (trayWindow.ToInt32() != 0)
                {
                    ZenneNor.Logger.Verbose("Found explorer: {0}", trayWindow.ToInt32().ToString());

                    // The message number is 436 above WM_USER, which is 1460; PostMessage's return
                    // value is ignored.
                    uint restartMessage = WM_USER + 436;

                    PostMessage(trayWindow, restartMessage, new IntPtr(0), new IntPtr(0));
                }
                else
                {
                    ZenneNor.Logger.Verbose("No explorer found...");
                }
            }
            catch (Exception ex)
            {
                ZenneNor.Logger.Error("Error restarting explorer 2dn way: {0}", ex.Message);
                ZenneNor.Logger.Verbose(ex.StackTrace);
            }

            try
            {
                ZenneNor.Logger.Verbose("Restarting the shell.");
                string root = Environment.GetEnvironmentVariable("WINDIR");
                // Builds the path from the WINDIR environment variable; if the variable is unset,
                // the path becomes just \explorer.exe.
                string cmdExplorer = string.Format("{0}\\{1}", root, "explorer.exe");

                // Disposing only releases this Process object; it neither waits for nor closes the
                // explorer.exe it started.
                using (Process process = new Process())
                {
                    // Configure the process using the StartInfo properties.
                    process.StartInfo.FileName = cmdExplorer;
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                ZenneNor.Logger.Error("Error restarting the shell: {0}", ex.Message);
                ZenneNor.Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes timestamped copies of the current log files and leaves the originals in place.
        /// </summary>
        private static void SaveLogs()
        {
            try
            {
                // Searches the folder of the running assembly, which is where App writes
                // RegOxShellExW.log, so that file matches the pattern.
                string[] logFileNames = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RegOxShellEx*.log");
                // The timestamp is taken once, so every copy from one call gets the same suffix.
                string dtValue = DateTime.Now.ToString("yyyyMMddTHHmmss");

                foreach (string logFileName in logFileNames)
                {
                    // A file is skipped only when its name has both "(" and ")", which keeps
                    // earlier copies such as "RegOxShellExW (yyyyMMddTHHmmss).log" from being
                    // copied again.
                    if (!Path.GetFileName(logFileName).Contains("(") || !Path.GetFileName(logFileName).Contains(")"))
                    {
                        string dir = Path.GetDirectoryName(logFileName);
                        string fileNameOnly = Path.GetFileNameWithoutExtension(logFileName);
                        string extension = Path.GetExtension(logFileName);
                        string destFileName = Path.Combine(dir, string.Format("{0} ({1}){2}", fileNameOnly, dtValue, extension));

                        // The overwrite flag means two saves in the same second replace the
                        // earlier copy and do not throw.
                        File.Copy(logFileName, destFileName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ZenneNor.Logger.Error("Error saving logs: {0}", ex.Message);
                ZenneNor.Logger.Verbose(ex.StackTrace);
            }
        }
    }
}
