/*
 * Waits for the given delay, then runs an MSI package through the Windows Installer API with
 * either its full or its silent built-in UI, and finally starts the given executable again.
 * Installation and relaunch each have their own catch, so a failed install returns before the
 * relaunch is tried. Either failure shows a message box and returns -2, and success returns 0.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Application = System.Windows.Application;

namespace Updater
{
    class MsiWindowsInstallerUpdater : IUpdater
    {
        public int Update(int timeToWaitForInstall, string driveExecutable, string installer, string parameter)
        {
            try
            {
                Thread.Sleep(timeToWaitForInstall);
                // The UI level comes only from a substring test on the parameter string, which is
                // not otherwise passed to the installer; a null parameter throws here and ends in
                // the -2 path.
                if (!parameter.Contains("/silent"))
                {
                    Installer.SetInternalUI(InstallUIOptions.Full);
                }
                else
                {
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                }
                // The REBOOT=ReallySuppress configuration keeps the interactive dialog but prevents the machine restart at the end of the update
                Installer.InstallProduct(installer, "REBOOT=ReallySuppress");
            }
            catch (Exception exception)
            {
                MessageBox.Show($"Error while installing update {installer}: {exception.Message} ");
                return -2;
            }

            try
            {
                Process.Start(driveExecutable);
                return 0;
            }
            catch (Exception exception)
            {
                MessageBox.Show($"Error while restarting {driveExecutable}: {exception.Message}");
                return -2;
            }
        }
    }
}
