/*
 * Starts Updater.exe from the configured install directory, passing it the downloaded installer, a
 * wait time and the path of this executable, and returns the new process id.
 */
using System;
using System.Reflection;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Update
{
    class UpdateStarter
    {
        private const string UpdaterName = "Updater.exe";
        private const string WaitingTime = "3000";
        private readonly string fullInstaller;
        private readonly string cyleVelExePath;

        public UpdateStarter()
        {
            var installDirInRegistry = IocContainer.Get<IConfiguration>().InstallDir;
            // A non-empty install directory gets a trailing separator; an empty or null one leaves
            // fullInstaller as the bare Updater.exe.
            if(!string.IsNullOrEmpty(installDirInRegistry))
            {
                if (!installDirInRegistry.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    installDirInRegistry += Path.DirectorySeparatorChar;
            }
            fullInstaller = installDirInRegistry + UpdaterName;
            cyleVelExePath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        }

        public int Start(string path, bool silent = false)
        {
            var silentParameter = string.Empty;
            if (silent) silentParameter = "--parameters /silent";
            // E.g. with silent set this gives: --timeToWait 3000 --installer "C:\d\g_Setup.msi"
            // --CyleVelExe "C:\p\CyleVel.exe" --parameters /silent; without silent the string ends
            // in a space.
            var arguments = String.Format("--timeToWait {0} --installer \"{1}\" --CyleVelExe \"{2}\" {3}",
                 new object[]{WaitingTime, path, cyleVelExePath, silentParameter});
            Logger.Info("Starting Updater for CyleVel: " + fullInstaller + " " + arguments);
            // Disposing the Process object only frees its handle; the updater keeps running.
            using (var oxUpdater = System.Diagnostics.Process.Start(fullInstaller, arguments))
            {
                Logger.Info("Updater started.");
                return oxUpdater.Id;
            }
        }
    }
}
