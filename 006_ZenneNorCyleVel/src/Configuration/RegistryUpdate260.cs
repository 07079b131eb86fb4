/*
 * Migrates folder mappings stored in a registry configuration into accounts, one account per
 * distinct LinkID. UpdateConfiguration first groups the mappings by LinkID. For each group it
 * builds an Account from the first mapping and copies every mapping into that account. It then
 * adds the accounts, records a 2.6.0 run marker for each account id, deletes the old folder
 * mappings and asks DirectoryManager to consolidate folders. Because the markers are kept per id,
 * a repeated run skips groups it has already converted. Success and the nothing-to-do case return
 * true; a non-registry configuration or any exception returns false.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using ZenneNor.CyleVel.Core.FileSystem;

    #region Namespace

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    public class RegistryUpdate260 : IConfigurationUpdateTask
    {
        #region IConfigurationUpdateTask Members

        public string Description
        {
            get { return "Brings all folder mappings together within an account."; }
        }

        public string Name
        {
            get { return "New account structure updater"; }
        }

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            try
            {
                Logger.Verbose("About to update registry for CyleVel 2.6.0");

                List<Account> accountsCollected = new List<Account>();

                // Only a RegistryConfiguration can be migrated; any other IConfiguration, or null,
                // makes the cast yield null, so the method logs an error and returns false.
                var registryConfiguration = configuration as RegistryConfiguration;
                if (registryConfiguration != null)
                {
                    // Mappings that share a LinkID belong to one future account; for example,
                    // mappings with LinkIDs A, A, B give the list [A, B] and so two accounts.
                    List<string> uniqueFolderIds = registryConfiguration.GetFolderMappings(false).Select(x => x.LinkID).Distinct().ToList();

                    Logger.Verbose("Found {0} unique foldermapping id(s)", uniqueFolderIds.Count);

                    // With no mappings there is nothing to convert, and no run marker is written.
                    if (uniqueFolderIds.Count == 0)
                    {
                        Logger.Verbose("Skipping update...");
                        return true;
                    }

                    foreach (string uniqueFolderId in uniqueFolderIds)
                    {
                        // Groups already marked for 2.6.0 are skipped; if every group is marked,
                        // the list stays empty and the configuration is left untouched.
                        if (!configuration.HasUpdateRun("2.6.0", uniqueFolderId))
                        {
                            List<FolderMapping> mappingsToGet = registryConfiguration.GetAllFolderMappingsWithID(uniqueFolderId, false);
                            Account account = new Account();
                            foreach (FolderMapping folderMapping in mappingsToGet)
                            {
                                // Account-level fields come only from the first mapping in the
                                // group; later mappings contribute just their folder data.
                                if (object.Equals(folderMapping, mappingsToGet.First()))
                                {
                                    account.Id = folderMapping.LinkID;
                                    account.StandardRemoteId = string.Empty;
                                    account.AuthenticationHandler = folderMapping.AuthenticationHandler;
                                    account.IsPaused = folderMapping.IsPaused;
                                    account.KeyRing = null;
                                    account.MainFolderPath = folderMapping.MainFolderPath;
                                    account.NavPaneGuid = folderMapping.NavPaneGUID;
                                    account.RemoteServer = folderMapping.RemoteServer;
                                    account.StandardAccount = false;
                                    account.UserId = folderMapping.UserID;
                                }
                                // A mapping whose Id equals its LinkID would share the id now
                                // given to the account, so it gets a fresh GUID; every other
                                // mapping keeps its Id.
                                account.AddFolderMappings(new FolderMapping(
                                    folderMapping.Id == folderMapping.LinkID ? Guid.NewGuid().ToString() : folderMapping.Id
                                    , folderMapping.RemoteFolderId
                                    , folderMapping.RemoteFolderName
                                    , folderMapping.LocalFolderPath
                                    , folderMapping.LinkID
                                    ));
                            }
                            accountsCollected.Add(account);
                        }
                    }

                    if (accountsCollected.Count > 0)
                    {
                        if (accountsCollected.All(x => !x.StandardAccount))
                        {
                            // The predicate assigns true and returns that value, so First marks
                            // the first collected account as standard and stops there.
                            accountsCollected.First(x => x.StandardAccount = true);
                        }
                        configuration.AddAccounts(accountsCollected.ToArray());
                        // Markers are written per account id after the accounts are added; the
                        // HasUpdateRun check in the loop reads them on a later run.
                        accountsCollected.ForEach(x => configuration.SetRunUpdate("2.6.0", x.Id));
                        // Every folder mapping still in the configuration is removed, not only the
                        // ones converted in this run.
                        configuration.RemoveFolderMappings(configuration.GetFolderMappings(false).ToArray());
                        DirectoryManager.Instance.ConsolidateFolders();
                    }

                    return true;
                }

                Logger.Error("Unable to get configuration.");
                return false;
            }
            catch (Exception exp)
            {
                // The exception message is logged and false is returned; nothing here undoes steps
                // that finished before the failure.
                Logger.Error("Error running registry update 2.6.0: {0}", exp.Message);
                Logger.Verbose(exp.Message);
                return false;
            }
        }

        #endregion
    }
}
