/*
 * Runs the client's self-update: it picks an account whose server offers the newest version,
 * checks an update.xml feed through the registered IUpdateChecker, downloads the installer into a
 * .driveUpdates folder through IUpdateDownloader, starts the external updater and then requests
 * application shutdown. Progress and state are reported through three static events. The static
 * constructor and most steps resolve services from IocContainer, so the container must be
 * registered before UpdateAccess is first used. Whether an update runs at all depends on
 * IsAutoUpdateEnabled, the configured UpdateMode and an optional IUpdateStrategy.
 */
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Update.Check;
using ZenneNor.CyleVel.Update.Download;
using ZenneNor.Public;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.Authentication;

namespace ZenneNor.CyleVel.Update
{
    public delegate void UpdateAccessEventHandler(UpdateAccessEventArgs e);

    public class UpdateAccessEventArgs : EventArgs
    {
        public Account Account { get; set; }

        public Version CurrentLocalVersion { get; set; }

        public Version RemoteVersion { get; set; }

        public int UpdateProgressPercentage { get; set; }
    }

    public static class UpdateAccess
    {
        private const string ProductName = "CyleVel";
        private const string UpgradeCode = "{F51277C0-B198-4932-BCD5-D37DAFC1CEFF}";

        /// <summary>
        /// Set true once the updater process has started and false when starting it failed; it is
        /// also publicly settable.
        /// </summary>
        public static bool IsUpdating { get; set; }

        public static event UpdateAccessEventHandler UpdateAvailable;
        public static event UpdateAccessEventHandler IsUpdatingChanged;
        public static event UpdateAccessEventHandler UpdateProgressChanged;

        private static void OnUpdateAvailable(UpdateAccessEventArgs e)
        {
            var handler = UpdateAvailable;
            if (handler != null) handler(e);
        }

        private static void OnIsUpdatingChanged(UpdateAccessEventArgs e)
        {
            var handler = IsUpdatingChanged;
            if (handler != null) handler(e);
        }

        private static void OnUpdateProgressChanged(UpdateAccessEventArgs e)
        {
            var handler = UpdateProgressChanged;
            if (handler != null) handler(e);
        }

        /// <summary>
        /// Turns downloader progress into UpdateProgressChanged; these event args carry only the
        /// percentage, with no account or versions.
        /// </summary>
        private static void UpdateDownloaderDownloadProgressChanged(object sender, UpdateDownloadEventsArgs e)
        {
            OnUpdateProgressChanged(new UpdateAccessEventArgs
            {
                UpdateProgressPercentage = e.Percentage
            });
        }
        private readonly static DirectoryInfo updateDownloadDirectory;

        /// <summary>
        /// If IocContainer has no registrations the Get here throws, and the runtime then raises
        /// TypeInitializationException on every later use of UpdateAccess.
        /// </summary>
        static UpdateAccess()
        {
            var appDir = IocContainer.Get<IApplicationDirectory>().ApplicationDirectory;
            // Plain concatenation with no separator added: an application directory of C:\App\
            // gives C:\App\.driveUpdates\.
            updateDownloadDirectory = new DirectoryInfo(appDir + ".driveUpdates" + Path.DirectorySeparatorChar);
        }

        private static async Task UpdateInternalAsync(Account account, FolderMapping folderMapping, bool silent = true, bool throwException = false)
        {
            // Accounts without credential authentication are skipped silently, because both the
            // check and the download need a user name and password.
            var authentication = account.AuthenticationHandler as CredentialAuthenticationHandler;
            if (authentication != null)
            {
                var currentLocalVersion = new Version(AssemblyInfo.AssemblyVersion);
                var updateResult = await IsUpdateAvailableAsync(account, authentication);

                if(updateResult.UpdateAvailable)
                {
                    Logger.Info("Update available: remote version {0} is newer than local version {1}", updateResult.RemoteVersion, currentLocalVersion);
                    var updateAccessEventArgs = new UpdateAccessEventArgs {Account = account, CurrentLocalVersion = currentLocalVersion};
                    OnUpdateAvailable(updateAccessEventArgs);

                    // Takes the text after the last slash as the file name, e.g.
                    // .../client/Setup.msi gives Setup.msi.
                    var tempFileName = updateResult.UpdateLocation.ToString().Substring(updateResult.UpdateLocation.ToString().LastIndexOf("/") + 1);

                    if (!updateDownloadDirectory.Exists)
                    {
                        updateDownloadDirectory.Create();
                    }
                    // A fresh GUID prefix keeps repeated downloads of the same installer name from
                    // overwriting each other.
                    var downloadFile = updateDownloadDirectory.FullName + Guid.NewGuid() + "_" + tempFileName;

                    var updateDownloader = IocContainer.Get<IUpdateDownloader>();

                    // Subscribed only around the download; failures in the check or the download
                    // are not caught in this method and reach the catch in UpdateAsync.
                    updateDownloader.DownloadProgressChanged += UpdateDownloaderDownloadProgressChanged;
                    Logger.Info("Downloading update {0} to temp. file {1}", updateResult.UpdateLocation, downloadFile);
                    await updateDownloader.DownloadUpdateAsync(updateResult.UpdateLocation, downloadFile, authentication.Username,
                        authentication.Password);
                    updateDownloader.DownloadProgressChanged -= UpdateDownloaderDownloadProgressChanged;
                    try
                    {
                        var pid = new UpdateStarter().Start(downloadFile, silent);
                        // Only a positive process id counts as a started updater; in that case
                        // IsUpdating is raised and application shutdown is requested.
                        if (pid > 0)
                        {
                            IsUpdating = true;
                            OnIsUpdatingChanged(updateAccessEventArgs);
                            Core.Shutdown.RequestShutdown();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error during updating:");
                        Logger.Error(ex.Message);
                        Logger.Verbose(ex.StackTrace);
                        IsUpdating = false;
                        OnIsUpdatingChanged(updateAccessEventArgs);
                        // A failure to start the updater is recorded as a synchronization error on
                        // the given folder mapping before the optional rethrow, which UpdateAsync
                        // rethrows again.
                        LocalExceptionSynchronizationError syncError = new LocalExceptionSynchronizationError(folderMapping, ex,
                            new CyleVelSynchronizationErrorData()
                            {
                                Directory = folderMapping.LocalFolderPath,
                                Message = "Update Error: " + ex.Message,
                                CreatedBy = "Client",
                                CreatedOn = DateTime.Now,
                                AccountId = folderMapping.Account.Id,
                                FolderMappingId = folderMapping.Id
                            });
                        IocContainer.Get<IErrorManager>().AddError(syncError, true, false);
                        if (throwException) throw;
                    }
                }
                else
                {
                    Logger.Info("Not update available");
                }
            }
        }

        private static async Task<CheckUpdateResult> IsUpdateAvailableAsync(Account account, CredentialAuthenticationHandler authentication)
        {
            // No check happens while the synchronization manager is not running; that case returns
            // the same no-update result as an empty feed.
            var isRunning = IocContainer.Get<ISynchronizationManager>().IsRunning;
            if(!isRunning)
            {
                return new CheckUpdateResult(null, null, false);
            }
            var remoteSettings = await RemoteSettingsCache.GetSettingsAsync(account);

            var updateLocation = account.RemoteServer + "/ajax/updater/update.xml";
            // Servers at 7.8.1 or later use the newer feed path, and so do servers with an unknown
            // version, because a null version makes the comparison null, which is not -1; e.g.
            // 7.8.0 compares as -1 and keeps the legacy path.
            if (remoteSettings.ServerVersionParsed?.CompareTo(new Version(7, 8, 1)) != -1)
            {
                updateLocation = account.RemoteServer + "/ajax/drive/client/windows/v1/update.xml";
            }
            var updateChecker = IocContainer.Get<IUpdateChecker>();
            var currentVersion = new Version(AssemblyInfo.AssemblyVersion);
            Logger.Info("Checking for an update of the current version {0} at location {1}", currentVersion, updateLocation);
            return await updateChecker.UpdateAvailableAsync(authentication.Username, authentication.Password,
                                                            ProductName, UpgradeCode, new Uri(updateLocation), currentVersion);
        }

        /// <summary>
        /// Returns the standard account whose server offers the highest remote version, or null
        /// when no server has an update. Each remote server is queried once, through its first
        /// standard account; the server is marked checked even when that account lacks credential
        /// authentication, so later accounts on the same server are not tried.
        /// </summary>
        public static async Task<Account> IsUpdatesAvailable()
        {
            List<Account> accounts = DirectoryManager.Instance.Accounts;
            Account accountWithUpdate = null;
            CheckUpdateResult highestRemoteVersion = null;
            var serversChecked = new List<string>();
            foreach (Account account in accounts) 
            {
                if(account.StandardAccount && !serversChecked.Contains(account.RemoteServer))
                {
                    var authentication = account.AuthenticationHandler as CredentialAuthenticationHandler;
                    if (authentication != null)
                    {
                        var updateResult = await IsUpdateAvailableAsync(account, authentication);

                        if(updateResult.UpdateAvailable)
                        {
                            // The comparison is strictly greater: on equal remote versions the
                            // first account found is kept.
                            if(highestRemoteVersion == null || updateResult.RemoteVersion > highestRemoteVersion.RemoteVersion)
                            {
                                highestRemoteVersion = updateResult;
                                accountWithUpdate = account;
                            }
                        }
                    }
                    serversChecked.Add(account.RemoteServer);
                }
            }
            return accountWithUpdate;
        }

        /// <summary>
        /// Skips both the update strategy and the UpdateMode setting, but still needs
        /// IsAutoUpdateEnabled.
        /// </summary>
        public static async Task UpdateAsync(Account account, FolderMapping folderMapping, bool silent = true, bool throwException = false)
        {
            await UpdateAsync(null, folderMapping, account, silent, false, throwException);
        }

        public static async Task UpdateAsync(IUpdateStrategy updateStrategy, FolderMapping folderMapping, Account account, bool silent = true, bool checkForAutoUpdate = true, bool throwException = false)
        {
            try
            {
                // E.g. with checkForAutoUpdate true and UpdateMode not Automatic, nothing happens;
                // the strategy is asked only after both gates pass, which matters because the
                // strategies record the check as done when they return true.
                if (IsAutoUpdateEnabled 
                    && (!checkForAutoUpdate || IocContainer.Get<Configuration.IConfiguration>().UpdateMode == Configuration.UpdateMode.Automatic))
                {
                    if (updateStrategy == null || updateStrategy.ShouldUpdate(folderMapping))
                    {
                        await UpdateInternalAsync(account, folderMapping, silent, throwException);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error, including those from the update itself, is logged here and
                // swallowed unless throwException is set.
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                if (throwException) throw;
            }
        }

        private static bool isAutoUpdateEnabled;
        private static bool isAutoUpdateInitialized;
        /// <summary>
        /// Resolved from the container on first read and cached for the life of the process; later
        /// registration changes are not seen.
        /// </summary>
        public static bool IsAutoUpdateEnabled
        {
            get
            {
                if (!isAutoUpdateInitialized)
                {
                    isAutoUpdateEnabled = IocContainer.Get<IAutoUpdateEnabled>().IsAutoUpdateEnabled;
                    isAutoUpdateInitialized = true;
                }
                return isAutoUpdateEnabled;
            }
        }

        /// <summary>
        /// Deletes the files directly inside the download folder, not its subfolders, and returns
        /// how many there were; a failing delete stops the loop and the exception propagates.
        /// </summary>
        public static int CleanupTemporaryDownloads()
        {
            if (updateDownloadDirectory.Exists)
            {
                var files = updateDownloadDirectory.GetFiles();
                Array.ForEach(files, f => f.Delete());
                return files.Length;
            }
            return 0;
        }
    }
}
