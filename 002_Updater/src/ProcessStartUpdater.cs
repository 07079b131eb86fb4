/*
 * Applies an update by opening the installer file through the shell after the delay, and returns 0
 * without waiting for the installer to finish.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;

namespace Updater
{
    [Obsolete("Use MsiWindowsInstallerUpdater instead")]
    class ProcessStartUpdater : IUpdater
    {
        public int Update(int timeToWaitForInstall, string driveExecutable, string installer, string parameter)
        {
            Thread.Sleep(timeToWaitForInstall);
            Process p = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = installer;
            info.Verb = "open";
            info.UseShellExecute = true;
            p.StartInfo = info;
            // Start failures are not caught here and propagate to the caller; the executable and
            // parameter arguments are never used, so nothing is relaunched.
            p.Start();
            Thread.Sleep(1000); // Paranoid sleep to reduce probability of concurrency reading and executing the application
            return 0;
        }
    }
}
