/*
 * Restarts a named running program through the Windows Restart Manager. It collects the matching
 * processes with their start times, opens a session, registers the processes, forces them to close,
 * asks Restart Manager to start them again and ends the session. The native calls must run in that order
 * on one session handle. RestartProcess is the only public entry, and the private struct and enum
 * mirror the native layouts the DLL expects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RegOxShellEx
{
    /// <summary>
    /// Allows programmatic access to the Restart Manager API.
    /// https://learn.microsoft.com/en-us/windows/win32/rstmgr/using-restart-manager
    /// Simple example:
    ///    RestartManagerAccess.RestartProcess("explorer");
    /// </summary>
    static class RestartManagerAccess
    {
        /// <summary>
        /// The values must equal the native shutdown flags; only RmForceShutdown is used, which
        /// forces applications that don't respond to shut down.
        /// </summary>
        [Flags]
        private enum RmShutdownType : uint
        {
            RmForceShutdown = 0x1,
            RmShutdownOnlyRegistered = 0x10,
        }

        /// <summary>
        /// Matches the native progress callback, which receives the percent done; both calls below
        /// pass empty lambdas, so progress is ignored.
        /// </summary>
        private delegate void RmWriteStatusCallback(uint nPercentComplete);

        /// <summary>
        /// Restarts a process by its name.
        /// Attention: will finish in FileNotFoundExcopetion, if a process with the specified name isn't running.
        /// Waits to process to start again before finishing.
        /// Warning: This will not return, if some at least a 3 parameter MessageBox is open.
        /// </summary>
        public static void RestartProcess(string processName, int timeToWaitAfterRestart = 0)
        {
            IntPtr handle;
            var key = Guid.NewGuid().ToString(); // Crate a unique key
            // Processes are gathered before the session opens; an empty result takes the else
            // branch and throws, so a name with no running process never reaches shutdown.
            var processes = GetProcesses(processName);
            int res = RmStartSession(out handle, 0, key);

            if (processes.Length > 0)
            {
                // Only a session opened with result zero goes on to register, shut down and
                // restart.
                if (res == 0)
                {
                    // Registers no files and no services and passes the length of the array as the
                    // application count, so every matching process is part of the session.
                    res = RmRegisterResources(handle, 0, null, (uint)processes.Length, processes, 0, null);
                    RmShutdown(handle, RmShutdownType.RmForceShutdown, (pn) => { });
                    RmRestart(handle, 0, (pn) => { });
                    RmEndSession(handle);
                    // The sleep, in milliseconds, gives the restarted program time to come up
                    // before the caller continues; with the default of zero the method returns
                    // almost at once.
                    Thread.Sleep(timeToWaitAfterRestart);
                }
            }
            else
            {
                if (res == 0) RmEndSession(handle);
                throw new FileNotFoundException(string.Format("Process {0} not found", processName));
            }
        }

        [DllImport("rstrtmgr.dll")]
        private static extern int RmRestart(IntPtr pSessionHandle,
            int dwRestartFlags,
            RmWriteStatusCallback fnStatus);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmShutdown(IntPtr pSessionHandle,
           RmShutdownType lActionFlags,
           RmWriteStatusCallback fnStatus);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out IntPtr pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        static extern int RmRegisterResources(IntPtr pSessionHandle,
            UInt32 nFiles,
            string[] rgsFilenames,
            UInt32 nApplications,
            [In] RmUniqueProcess[] rgApplications,
            UInt32 nServices,
            string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        static extern int RmEndSession(IntPtr pSessionHandle);

        [DllImport("kernel32.dll")]
        static extern bool GetProcessTimes(IntPtr hProcess, out System.Runtime.InteropServices.ComTypes.FILETIME lpCreationTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpExitTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpKernelTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpUserTime);

        private static RmUniqueProcess[] GetProcesses(string processName)
        {
            List<RmUniqueProcess> processes = new List<RmUniqueProcess>();

            foreach (var p in Process.GetProcessesByName(processName))
            {
                RmUniqueProcess proc = new RmUniqueProcess();
                proc.dwProcessId = p.Id;
                System.Runtime.InteropServices.ComTypes.FILETIME dummy;
                // Restart Manager identifies a process by its id together with its creation time,
                // so only the creation time is kept and the other three times go into a throwaway
                // variable.
                GetProcessTimes(p.Handle, out proc.ProcessStartTime, out dummy, out dummy, out dummy);
                processes.Add(proc);
            }

            return processes.ToArray();
        }

        /// <summary>
        /// Field order and types must stay as they are, because the struct is marshalled as the
        /// native unique-process record: an integer id followed by a FILETIME.
        /// </summary>
        private struct RmUniqueProcess
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }
    }
}
