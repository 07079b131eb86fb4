/*
 * Removes folder mappings or whole accounts from synchronization. Each Unlink overload first
 * updates the configuration, lets DirectoryManager consolidate folders and clears stored errors.
 * It then deletes the matching database records and raises MappingUnlinked with the affected
 * accounts and whether folders remain. Removing an account's last mapping also stops
 * synchronization and asks the user to pick new folders, restarting synchronization once a new
 * selection is saved.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using System;
    using System.Linq;
    using Core;
    using Core.FileSystem;
    using DAL;
    using IoC;
    using UI.View;

    /// <summary>
    /// Event payload: the accounts touched by an unlink and whether DirectoryManager still reported
    /// folders after consolidation.
    /// </summary>
    public class UnlinkerEventArgs : EventArgs
    {
        public UnlinkerEventArgs(Account[] accounts, bool foldersPresent)
        {
            Accounts = accounts;
            FoldersPresent = foldersPresent;
        }

        public Account[] Accounts { get; set; }

        public bool FoldersPresent { get; set; }
    }

    public class Unlinker : IUnlinker
    {
        private readonly IConfiguration config;

        public Unlinker()
        {
            // Configuration is resolved once per instance and reused by both overloads.
            config = IocContainer.Get<IConfiguration>();
        }

        protected virtual void OnMappingUnlinked(UnlinkerEventArgs args)
        {
            // Copying the delegate to a local means a subscriber removed concurrently cannot null
            // it between the check and the call.
            UnlinkerEventHandler handler = MappingUnlinked;
            handler?.Invoke(this, args);
        }

        public event UnlinkerEventHandler MappingUnlinked;

        public void UnlinkAll()
        {
            Unlink(DirectoryManager.Instance.Accounts.ToArray());
        }

        public bool Unlink(params FolderMapping[] folderMappings)
        {
            // Only the first mapping's account is checked for reselection later, so the prompt
            // assumes all mappings belong to one account; an empty array yields null and skips the
            // prompt.
            var accountToDelete = folderMappings.Length > 0 ? folderMappings[0].Account : null;

            config.RemoveFolderMappingsFromAccount(folderMappings);

            var foldersPresent = DirectoryManager.Instance.ConsolidateFolders();

            IocContainer.Get<Core.Error.IErrorManager>().ClearErrors(folderMappings);

            foreach (var folderMapping in folderMappings)
            {
                // Each mapping gets its own unit of work and catch, so a database failure is
                // logged and the remaining mappings are still cleaned.
                try
                {
                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                    {
                        // For each directory that FindForDirectory returns for the mapping's local
                        // path, its files, the directory and its related metadata rows are
                        // deleted, then committed together by SaveChanges.
                        foreach (var directory in unitOfWork.CyleVelDirectoryRepository.FindForDirectory(folderMapping.LocalFolderPath))
                        {
                            unitOfWork.CyleVelFileRepository.Delete(directory.Files.ToArray());
                            unitOfWork.CyleVelDirectoryRepository.Delete(directory);
                            unitOfWork.CyleVelDirectoryMetadataRepository.DeleteForDirectory(directory);
                            unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.DeleteForDirectory(directory);
                            unitOfWork.CyleVelFileMetadataRepository.DeleteForDirectory(directory);
                            unitOfWork.CyleVelFileMetaDataJumpRepository.DeleteForDirectory(directory);
                        }

                        unitOfWork.SaveChanges("Unlink");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error unlinking profile({0}): {1}", folderMapping.ToString(), ex.Message);
                    Logger.Verbose(ex.StackTrace);
                    Logger.Verbose("Inner exception: {0}", ex.InnerException?.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException?.StackTrace);
                }
            }

            // Distinct collapses several mappings of one account, so each account appears once in
            // the event.
            var accounts = folderMappings.ToList().Select(x => x.Account).Distinct().ToList();

            OnMappingUnlinked(new UnlinkerEventArgs(accounts.ToArray(), foldersPresent));

            // FolderMappings is read after RemoveFolderMappingsFromAccount, so a count of zero
            // means the account has no mappings left.
            if (accountToDelete != null && accountToDelete.FolderMappings.Count == 0)
            {
                // Disable sync temporary
                StartStopFacade.Stop();

                // If there are no more folder mappings on the account present, then open up the Select sync folder box again
                SelectFolderToSynchronizeWindow selectFolderWindow = new SelectFolderToSynchronizeWindow(accountToDelete);
                var result = selectFolderWindow.ShowDialog();
                // If the dialog is cancelled, synchronization stays stopped and the method
                // returns.
                if (result.HasValue && result.Value)
                {
                    try
                    {
                        var newFolderMappings = selectFolderWindow.FolderMappings;

                        Logger.Verbose("About to save new chosen foldermappings...");
                        // A confirmed dialog with null mappings also returns here without
                        // restarting synchronization.
                        if (newFolderMappings is null)
                        {
                            Logger.Verbose("New foldermappings are null...");
                            return foldersPresent;
                        }

                        DirectoryManager.Instance.UnlockAll();

                        IocContainer.Get<IConfiguration>().ConsolidateFolderMappingsAfterNewSelection(accountToDelete.Id, newFolderMappings);

                        DirectoryManager.Instance.LockAll();

                        // When Continue returns false, a full Start is done instead.
                        if (StartStopFacade.Continue() == false)
                        {
                            StartStopFacade.Start();
                        }

                        IocContainer.Get<Core.Requests.ISynchronizationManager>().SynchronizeAllAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error select sync folder command internal: {0}", ex.Message);
                        Logger.Verbose(ex.StackTrace);
                    }
                }
            }

            // The result is the folder state from the earlier consolidation, not from after any
            // new selection.
            return foldersPresent;
        }

        public bool Unlink(params Account[] accounts)
        {
            config.RemoveAccounts(accounts);

            var foldersPresent = DirectoryManager.Instance.ConsolidateFolders();

            IocContainer.Get<Core.Error.IErrorManager>().ClearErrors(accounts);

            // With no folders left, the whole database is removed and WizardCompleted is reset;
            // otherwise the tables are emptied instead.
            if (!foldersPresent)
            {
                IocContainer.Get<IDbCreator>().RemoveDatabase();
                config.WizardCompleted = false;
            }
            else
            {
                try
                {
                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                    {
                        //resolve all sync errors
                        var errorsToResolve = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().ToArray();
                        if (errorsToResolve.Length > 0)
                        {
                            Core.Error.CyleVelSynchronizationErrorResolver.Resolve(errorsToResolve);
                        }

                        // Delete all activity logs, directories and files with their metadata
                        unitOfWork.CyleVelActivityLogRepository.DeleteAll();
                        // These DeleteAll calls remove records of every account, not only those of
                        // the accounts being unlinked.
                        unitOfWork.CyleVelDirectoryRepository.DeleteAll();
                        unitOfWork.CyleVelDirectoryMetadataRepository.DeleteAll();
                        unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.DeleteAll();
                        unitOfWork.CyleVelFileRepository.DeleteAll();
                        unitOfWork.CyleVelFileMetadataRepository.DeleteAll();
                        unitOfWork.CyleVelFileMetaDataJumpRepository.DeleteAll();

                        unitOfWork.SaveChanges("Unlink");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error unlinking account: {0}", ex.Message);
                    Logger.Verbose(ex.StackTrace);
                }
            }

            // Raised whether or not the database cleanup succeeded, since errors there are only
            // logged.
            OnMappingUnlinked(new UnlinkerEventArgs(accounts, foldersPresent));

            return foldersPresent;
        }
    }
}
