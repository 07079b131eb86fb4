/*
 * Looks up, per account, the remote id and title of the default infostore root folder, plus the
 * trash folder id, and caches them in static dictionaries. Each public getter first fills the
 * cache entry if it is missing or null, then reads one field from it. Filling an entry takes a
 * config request for the root id, a folder request for its title and, on servers at version 7.6.0
 * or later, a config request for the trash id. The FolderMapping overloads keep a separate cache
 * keyed by mapping but query the mapping's Account.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Folders;

namespace ZenneNor.CyleVel.Core.RemoteFolders
{
    public static class InfostoreDefaultFolder
    {
        private class RemoteInformation
        {
            public string RemoteRootFolderId { get; set; }
            public string RemoteRootFolderTitle { get; set; }
            public string RemoteTrashFolderId { get; set; }
        }

        private const string DefaultRootFolder = "folder/infostore";

        /// <summary>
        /// Keys are compared with FolderMappingComparer, so mappings that the comparer treats as
        /// equal share one entry.
        /// </summary>
        [System.Obsolete]
        private static readonly Dictionary<FolderMapping, RemoteInformation> remoteDataStoreOld = new Dictionary<FolderMapping, RemoteInformation>(new FolderMappingComparer());
        /// <summary>
        /// Keys are compared with AccountComparer. Entries are never removed, so values stay cached
        /// for the life of the process.
        /// </summary>
        private static readonly Dictionary<Account, RemoteInformation> remoteDataStore = new Dictionary<Account, RemoteInformation>(new AccountComparer());

        [System.Obsolete]
        public static string GetDefaultRootFolderId(FolderMapping folderMapping)
        {
            GetRemotedata(folderMapping);
            return remoteDataStoreOld[folderMapping].RemoteRootFolderId;
        }

        public static string GetDefaultRootFolderId(Account account)
        {
            GetRemotedata(account);
            return remoteDataStore[account].RemoteRootFolderId;
        }

        [System.Obsolete]
        public static string GetDefaultRootFolderTitle(FolderMapping folderMapping)
        {
            GetRemotedata(folderMapping);
            return remoteDataStoreOld[folderMapping].RemoteRootFolderTitle;
        }
        
        public static string GetDefaultRootFolderTitle(Account account)
        {
            GetRemotedata(account);
            return remoteDataStore[account].RemoteRootFolderTitle;
        }


        [System.Obsolete]
        public static string GetDefaultTrashFolderId(FolderMapping folderMapping)
        {
            GetRemotedata(folderMapping);
            return remoteDataStoreOld[folderMapping].RemoteTrashFolderId;
        }

        public static string GetDefaultTrashFolderId(Account account)
        {
            GetRemotedata(account);
            return remoteDataStore[account].RemoteTrashFolderId;
        }

        [System.Obsolete]
        private static void GetRemotedata(FolderMapping folderMapping)
        {
            // A null entry is fetched again, so a failed read is retried on the next call instead
            // of being cached.
            if (!remoteDataStoreOld.ContainsKey(folderMapping) || remoteDataStoreOld[folderMapping] == null)
                remoteDataStoreOld[folderMapping] = ReadRemoteData(folderMapping);
        }

        /// <summary>
        /// Fills the entry only when it is absent or null. Every public Account getter calls this
        /// first.
        /// </summary>
        private static void GetRemotedata(Account account)
        {
            if (!remoteDataStore.ContainsKey(account) || remoteDataStore[account] == null)
                remoteDataStore[account] = ReadRemoteData(account);
        }


        [System.Obsolete]
        private static RemoteInformation ReadRemoteData(FolderMapping folderMapping)
        {
            RemoteInformation result = new RemoteInformation();

            IConnectionManager connectionManager = IocContainer.Get<IConnectionManager>();
            Executor executor = connectionManager.GetExecutor(folderMapping.Account, true);
            ConfigGetRequest request = new ConfigGetRequest(DefaultRootFolder);
            ConfigGetResponse response = request.GetResponse(executor);
            // Returns null when the root id cannot be read. The caller stores this null, so the
            // next call reads the server again.
            if (response.HasErrors || response.Data == null) return null;
            result.RemoteRootFolderId = response.Data.ToString();

            // The root title comes from a second request that uses the id just read.
            FolderGetRequest folderRequest = new FolderGetRequest(result.RemoteRootFolderId, "0", Folder.AllColumnIDs);
            FolderGetResponse folderResponse = folderRequest.GetResponse(executor);
            result.RemoteRootFolderTitle = folderResponse.Folder.Title;

            // Failures in the version check or the trash lookup are logged and swallowed, so the
            // root id and title are still returned and RemoteTrashFolderId stays null.
            try
            {
                var guardVersion = RemoteSettingsCache.GetSettings(folderMapping.Account).ServerVersionParsed;

                // The trash id is only requested from 7.6.0 on. On older servers, or when the
                // version is unknown, RemoteTrashFolderId stays null.
                if (guardVersion != null && guardVersion >= new System.Version("7.6.0"))
                {
                    // By default, Trash folder location is Settings -> Configuration -> modules/infostore/folder/trash
                    ConfigGetRequest trashRequest = new ConfigGetRequest("modules/infostore/folder/trash");
                    ConfigGetResponse config = trashRequest.GetResponse(executor);
                    if (!config.HasErrors && config.Data != null)
                    {
                        result.RemoteTrashFolderId = config.Data.ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Same steps as the FolderMapping overload, but the executor and the server settings come
        /// straight from the account.
        /// </summary>
        private static RemoteInformation ReadRemoteData(Account account)
        {
            RemoteInformation result = new RemoteInformation();

            IConnectionManager connectionManager = IocContainer.Get<IConnectionManager>();
            Executor executor = connectionManager.GetExecutor(account, true);
            ConfigGetRequest request = new ConfigGetRequest(DefaultRootFolder);
            ConfigGetResponse response = request.GetResponse(executor);
            if (response.HasErrors || response.Data == null) return null;
            result.RemoteRootFolderId = response.Data.ToString();

            FolderGetRequest folderRequest = new FolderGetRequest(result.RemoteRootFolderId, "0", Folder.AllColumnIDs);
            FolderGetResponse folderResponse = folderRequest.GetResponse(executor);
            result.RemoteRootFolderTitle = folderResponse.Folder.Title;

            try
            {
                // The server version comes from RemoteSettingsCache for this account. A missing
                // parsed version skips the trash lookup.
                var guardVersion = RemoteSettingsCache.GetSettings(account).ServerVersionParsed;

                if (guardVersion != null && guardVersion >= new System.Version("7.6.0"))
                {
                    // By default, Trash folder location is Settings -> Configuration -> modules/infostore/folder/trash
                    ConfigGetRequest trashRequest = new ConfigGetRequest("modules/infostore/folder/trash");
                    ConfigGetResponse config = trashRequest.GetResponse(executor);
                    if (!config.HasErrors && config.Data != null)
                    {
                        result.RemoteTrashFolderId = config.Data.ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }

            return result;
        }
    }
}
