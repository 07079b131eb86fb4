/*
 * Fetches and holds the server-side drive settings for one account: root folder id, help link,
 * server version, quota, API versions and capability lists. Update and UpdateAsync both hand off
 * to a private routine. It resolves the account's executor, looks up the root folder id and stores
 * it on the account, then requests drive settings in the current UI language and copies the result
 * into the properties. The synchronous and asynchronous routines repeat each other step for step,
 * so a change to one must be made in the other too. The Can* properties only read
 * SharingCapabilities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.CyleVel.i18n;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Drive;
using SC = System.Configuration;

namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal class RemoteSettings : IRemoteSettings
    {
        private void UpdateInternal(Account account)
        {
            // ErrorFree is reset first so it describes only this run. It turns false only when the
            // drive settings request throws; exceptions from the executor lookup or the root
            // folder request reach the caller.
            ErrorFree = true;

            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            // Without an existing executor the update is skipped, every property keeps its
            // previous value and ErrorFree stays true.
            if (!IoC.IocContainer.Get<IConnectionManager>().ExecutorExists(account))
            {
                return;
            }

            var executor = IoC.IocContainer.Get<IConnectionManager>().GetExecutor(account, true);

            if (executor == null)
            {
                throw new Exception($"Cannot get executor for connection settings {account.RemoteServer}");
            }

            string remoteRootFolderId = null;

            // The root folder id is kept on the account. If the lookup has errors or no data, null
            // is stored, so the next update asks again because the check treats null and empty
            // alike.
            if (!string.IsNullOrEmpty(account.StandardRemoteId))
            {
                remoteRootFolderId = account.StandardRemoteId;
            }
            else
            {
                var getRootFolderById = new ConfigGetRequest("folder/infostore/");
                var response = getRootFolderById.GetResponse(executor);

                if (!response.HasErrors && response.Data != null)
                {
                    remoteRootFolderId = response.Data.ToString();
                }

                account.StandardRemoteId = remoteRootFolderId;
            }

            // The request's Language is the current UI culture's name, for example "de-DE".
            var dtlanguage = IoC.IocContainer.Get<ITranslationManager>().CurrentLanguage;
            var driveSettingsRequest = new DriveSettingsRequest(remoteRootFolderId)
            {
                Language = dtlanguage.TextInfo.CultureName
            };

            DriveSettingsResponse driveSettingsResponse = null;

            try
            {
                driveSettingsResponse = driveSettingsRequest.GetResponse(executor);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                ErrorFree = false;
            }

            // When the request threw, a default DriveSettings is used, so HelpLink, ServerVersion,
            // Quota and SharingCapabilities are overwritten with its defaults instead of keeping
            // earlier values.
            var driveSettings = driveSettingsResponse == null ? new DriveSettings() :
                driveSettingsResponse.Result;

            Quota.Quota quota = null;

            // Only the first quota entry is read: with two entries, index 1 is ignored. With no
            // entries, Quota is set to null.
            if (driveSettings.Quota != null && driveSettings.Quota.Length > 0)
            {
                quota = new Quota.Quota(driveSettings.Quota[0].Type)
                {
                    Link = driveSettings.QuotaManageLink,
                };

                quota.Limit = driveSettings.Quota[0].Limit;
                quota.Used = driveSettings.Quota[0].Use;
            }

            HelpLink = driveSettings.HelpLink;
            ServerVersion = driveSettings.ServerVersion;
            Quota = quota;

            // API versions arrive as integer strings, so "4" becomes Version 4.0. A non-integer
            // string makes Convert.ToInt32 throw, and an empty value leaves the previous version
            // untouched.
            if (!string.IsNullOrEmpty(driveSettings.SupportedApiVersion))
            {
                SupportedApiVersion = new Version(Convert.ToInt32(driveSettings.SupportedApiVersion), 0);
            }

            if (!string.IsNullOrEmpty(driveSettings.MinApiVersion))
            {
                MinApiVersion = new Version(Convert.ToInt32(driveSettings.MinApiVersion), 0);
            }

            // Each capability in the injected list is kept only if the remote configuration
            // reports it available for this account, and list order is preserved.
            // SharingCapabilities, by contrast, is taken directly from the server response.
            var configurationCapabilities = IoC.IocContainer.Get<IAdditionalCapabilities>();
            var availableAdditionalCapabilities = new List<string>();
            foreach (var capability in configurationCapabilities.Capabilities)
            {
                if (Configuration.Remote.Capabilities.IsAvailable(account, capability))
                {
                    availableAdditionalCapabilities.Add(capability);
                }
            }
            AdditionalCapabilities = availableAdditionalCapabilities.ToArray();
            SharingCapabilities = driveSettings.Capabilities;
        }

        /// <summary>
        /// Twin of UpdateInternal. The root folder request, the settings request and the
        /// availability checks are awaited with Globals.ct; every other step is the same.
        /// </summary>
        private async Task UpdateInternalAsync(Account account)
        {
            ErrorFree = true;

            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            if (!IoC.IocContainer.Get<IConnectionManager>().ExecutorExists(account))
            {
                return;
            }

            var executor = IoC.IocContainer.Get<IConnectionManager>().GetExecutor(account, true);

            if (executor == null)
            {
                throw new Exception($"Cannot get executor for connection settings {account.RemoteServer}");
            }

            string remoteRootFolderId = null;

            if (!string.IsNullOrEmpty(account.StandardRemoteId))
            {
                remoteRootFolderId = account.StandardRemoteId;
            }
            else
            {
                var getRootFolderById = new ConfigGetRequest("folder/infostore/");
                var response = await getRootFolderById.GetResponseAsync(executor, Globals.ct);

                if (!response.HasErrors && response.Data != null)
                {
                    remoteRootFolderId = response.Data.ToString();
                }

                account.StandardRemoteId = remoteRootFolderId;
            }

            var dtlanguage = IoC.IocContainer.Get<ITranslationManager>().CurrentLanguage;
            var driveSettingsRequest = new DriveSettingsRequest(remoteRootFolderId)
            {
                Language = dtlanguage.TextInfo.CultureName
            };

            DriveSettingsResponse driveSettingsResponse = null;

            try
            {
                driveSettingsResponse = await driveSettingsRequest.GetResponseAsync(executor, Globals.ct);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                ErrorFree = false;
            }

            var driveSettings = driveSettingsResponse == null ? new DriveSettings() :
                driveSettingsResponse.Result;

            Quota.Quota quota = null;

            if (driveSettings.Quota != null && driveSettings.Quota.Length > 0)
            {
                quota = new Quota.Quota(driveSettings.Quota[0].Type)
                {
                    Link = driveSettings.QuotaManageLink,
                };

                quota.Limit = driveSettings.Quota[0].Limit;
                quota.Used = driveSettings.Quota[0].Use;
            }

            HelpLink = driveSettings.HelpLink;
            ServerVersion = driveSettings.ServerVersion;
            Quota = quota;

            if (!string.IsNullOrEmpty(driveSettings.SupportedApiVersion))
            {
                SupportedApiVersion = new Version(Convert.ToInt32(driveSettings.SupportedApiVersion), 0);
            }

            if (!string.IsNullOrEmpty(driveSettings.MinApiVersion))
            {
                MinApiVersion = new Version(Convert.ToInt32(driveSettings.MinApiVersion), 0);
            }

            var configurationCapabilities = IoC.IocContainer.Get<IAdditionalCapabilities>();
            var availableAdditionalCapabilities = new List<string>();
            foreach (var capability in configurationCapabilities.Capabilities)
            {
                if (await Configuration.Remote.Capabilities.IsAvailableAsync(account, capability))
                {
                    availableAdditionalCapabilities.Add(capability);
                }
            }
            AdditionalCapabilities = availableAdditionalCapabilities.ToArray();
            SharingCapabilities = driveSettings.Capabilities;
        }

        public Quota.Quota Quota { get; private set; }
        public string HelpLink { get; private set; }
        public string ServerVersion { get; private set; }

        public Version ServerVersionParsed
        {
            get
            {
                if (ServerVersion == null)
                {
                    return null;
                }

                // Drops any "-" suffix and reads the first three dot parts, so "7.10.3-Rev12"
                // becomes 7.10.3. Fewer than three parts or a non-numeric part makes this getter
                // throw.
                var parts = ServerVersion.Split('-')[0].Split('.');
                return new Version(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
            }
        }

        public Version SupportedApiVersion { get; set; }

        public Version MinApiVersion { get; set; }

        /// <summary>
        /// Updates the specified account.
        /// </summary>
        /// <param name="account">The account.</param>
        public void Update(Account account)
        {
            UpdateInternal(account);
        }

        /// <summary>
        /// Updates the asynchronous.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns>Task.</returns>
        public async Task UpdateAsync(Account account)
        {
            // Task.Run with an async lambda returns the inner task unwrapped. Awaiting it
            // therefore waits for the whole update and surfaces its exceptions, while the work
            // starts on a thread-pool thread.
            await Task.Run(() => UpdateInternalAsync(account));
        }

        public string[] AdditionalCapabilities { get; private set; }
        public string[] SharingCapabilities { get; private set; }

        public bool CanMultipleFolderLongPolling
        {
            get
            {
                // Comparing against true turns a null SharingCapabilities, as before any update,
                // into false; the other Can* checks work the same way.
                return SharingCapabilities?.Contains("multiple_folder_long_polling") == true;
            }
        }

        public bool CanInviteGuests
        {
            get
            {
                return SharingCapabilities?.Contains("invite_guests") == true;
            }
        }

        public bool CanShareLinks
        {
            get
            {
                return SharingCapabilities?.Contains("share_links") == true;
            }
        }

        public bool CanInviteUsersAndGroups
        {
            get
            {
                return SharingCapabilities?.Contains("invite_users_and_groups") == true;
            }
        }

        /// <summary>
        /// Public setter; each update sets it back to true at its start.
        /// </summary>
        public bool ErrorFree { get; set; }
    }
}
