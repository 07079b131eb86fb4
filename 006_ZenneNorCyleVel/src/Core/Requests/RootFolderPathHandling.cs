/*
 * Reacts to a change of a folder mapping's remote root path by relocating the local folder or
 * unlinking it. For a null new path, it removes the mapping from the configuration, deletes the
 * directory and file records, clears update hints, drops the watch path, deletes the local folder
 * and returns null. For a different path whose local target does not yet exist, it unlocks and
 * moves the folder. It then re-points database records and clears those left under old names,
 * updates the mapping object in place, and refreshes configuration, desktop.ini state, watcher and
 * long polling. Move and database errors are only logged; any other exception returns the original
 * mapping.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// Handles a path change
    /// </summary>
    public static class RootFolderPathHandling
    {
        #region Public methodss

        /// <summary>
        /// Handles an rootfolder change. At the moment this means:
        /// - The local folder is moved to the new path
        /// - The local database is updated 
        /// </summary>
        /// <param name="originalFolderMapping"></param>
        /// <param name="newRootFolderPath"></param>
        /// <returns>The updated folderMapping or null if mapping is removed from database (moved folder to trash or somewhere outside of the configured rootfolder)</returns>
        public static FolderMapping HandleChangedRootFolderPath(FolderMapping originalFolderMapping, string newRootFolderPath)
        {            
            // The outer catch turns any exception into a return of the original mapping. Callers
            // therefore get the same value on failure as when nothing needed doing.
            try
            {
                Logger.Verbose("Handling rootFolder path...");
                // "/Family/Holidays/Salzburg"
                string oldRootPath = TransformFolder.TransformLocalToRemote(originalFolderMapping);

                Logger.Verbose("Old rootFolder path is: " + oldRootPath);
                Logger.Verbose("New rootFolder path is: " + newRootFolderPath);

                // Fetched once and used by both branches to swap or drop watched paths.
                var watcher = IocContainer.Get<IFileSystemWatcher>();

                if (newRootFolderPath != null)
                {
                    string newLocalDirectoryName = TransformFolder.TransformRemoteToLocal(originalFolderMapping, newRootFolderPath);
                    // Plain string equality is used, so any difference, including letter case,
                    // leads to a move.
                    if (oldRootPath != newRootFolderPath)
                    {
                        string oldFullLocalPath = originalFolderMapping.LocalFolderPath;
                        // An existing target is never merged into. The user is told,
                        // synchronization is stopped through StopWork, and the unchanged mapping
                        // is returned.
                        if (Directory.Exists(newLocalDirectoryName))
                        {
                            string messageBase = IocContainer.Get<ITranslationManager>().Translate("Error_Rootfolder_Path_Handling_Directory_Exist").ToString();
                            string message = string.Format(messageBase, newLocalDirectoryName);
                            ShowMessage(message);

                            // wait until all other tasks has finished
                            IocContainer.Get<ISynchronizationManager>().StopWork();
                            return originalFolderMapping;
                        }

                        #region Folder Move

                        Logger.Verbose("New directory \"" + newLocalDirectoryName + "\" does not exist, continue rootFolder handling...");

                        // first move the files, so the next auto upload moves the files and does schedule the others
                        
                        try
                        {                            
                            // Unlock the folder
                            Logger.Verbose("Unlocking old folder: " + originalFolderMapping.ShortDescription);
                            // Unlock runs on the original mapping before the move. A failure in
                            // either step is only logged, and the database update below still runs
                            // against the new path.
                            DirectoryManager.Instance.Unlock(originalFolderMapping);                            

                            // Local folder not exists, move the directory
                            Logger.Verbose("Trying to move \"" + oldFullLocalPath + "\" to \"" + newLocalDirectoryName + "\"");
                            // MoveFolderEx rethrows the first error that is not an access problem.
                            // It ends up in the catch just below.
                            MoveFolderEx(oldFullLocalPath, newLocalDirectoryName);
                            Logger.Verbose("Move directory done...");
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error moving directory: " + e.Message);
                            Logger.Verbose(e.StackTrace);
                        }

                        #endregion


                        #region Update database

                        // update db
                        try
                        {
                            // Both passes use one unit of work. The first pass re-points directory
                            // and file records and saves. The second removes whatever is still
                            // found under the old names and saves again.
                            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                            {
                                // Old names are recorded before each rename because the cleanup
                                // pass looks records up by them.
                                var oldDirectoryNames = new List<string>();
                                foreach (var folder in unitOfWork.CyleVelDirectoryRepository.FindForDirectory(oldFullLocalPath))
                                {
                                    var oldDirectoryName = folder.DirectoryName;
                                    oldDirectoryNames.Add(oldDirectoryName);
                                    // Example: with old path C:\Sync\Holidays and new path
                                    // C:\Sync\Trips, the record C:\Sync\Holidays\Pics\ becomes
                                    // C:\Sync\Trips\Pics\. The renamed object is then passed to
                                    // Create.
                                    folder.DirectoryName = folder.DirectoryName.Replace(oldFullLocalPath, newLocalDirectoryName);
                                    unitOfWork.CyleVelDirectoryRepository.Create(folder, "HandleChangedRootFolderPath");

                                    // Files are fetched by the old directory name, which the
                                    // record itself no longer carries after the rename.
                                    var allFiles = unitOfWork.CyleVelFileRepository
                                       .FindForDirectory(oldDirectoryName).ToList();
                                    allFiles.ForEach(x =>
                                    {
                                        // Files named .drive-meta are not re-pointed. They stay
                                        // under the old directory name and fall to the cleanup
                                        // pass.
                                        if (x.FileName != ".drive-meta")
                                        {
                                            x.DirectoryName = folder.DirectoryName;
                                            unitOfWork.CyleVelFileRepository.Create(x, "HandleChangedRootFolderPath");
                                        }
                                    });

                                }

                                // The renamed records are saved before any record is looked up by
                                // its old name and deleted.
                                unitOfWork.SaveChanges("HandleChangedRootFolderPath");

                                // Handle the old folders
                                foreach (string folderName in oldDirectoryNames)
                                {
                                    // 1. Delete old Folders from directory table, file table                                                                        
                                    var oldFolder = unitOfWork.CyleVelDirectoryRepository.FindByName(folderName);
                                    if (oldFolder != null)
                                    {
                                        // For each file still under the old folder, its metadata
                                        // and jump entries are removed before the file record.
                                        if (oldFolder.Files.Count > 0)
                                        {
                                            foreach (var oldFile in unitOfWork.CyleVelFileRepository
                                                                            .FindForDirectory(folderName).ToList())
                                            {
                                                // Metadata
                                                var fileMetadata = unitOfWork.CyleVelFileMetadataRepository
                                                                                .FindByFullName(oldFile.FullName);
                                                if (fileMetadata != null)
                                                {
                                                    unitOfWork.CyleVelFileMetadataRepository.Delete(fileMetadata);
                                                }

                                                // Jump Action
                                                var oldFileJump = unitOfWork.CyleVelFileMetaDataJumpRepository
                                                                                .FindByFullName(oldFile.FullName);
                                                if (oldFileJump != null)
                                                {
                                                    unitOfWork.CyleVelFileMetaDataJumpRepository.Delete(oldFileJump.ToArray());
                                                }

                                                // Delete file
                                                unitOfWork.CyleVelFileRepository.Delete(oldFile);
                                            }
                                        }
                                        unitOfWork.CyleVelDirectoryRepository.Delete(oldFolder);
                                    }

                                    // 2. Delete directory from other tables like *Metadata etc.
                                    var folderMetadaa = unitOfWork.CyleVelDirectoryMetadataRepository
                                                                .FindByName(folderName);
                                    if (folderMetadaa != null)
                                    {
                                        unitOfWork.CyleVelDirectoryMetadataRepository.Delete(folderMetadaa);
                                    }

                                    var folderMetadaaJump = unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository
                                                                .FindByName(folderName);
                                    unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository
                                                .Delete(folderMetadaaJump.ToArray());

                                    // 3. Delete all virtual files for this directory                                                                        
                                    var oldVirtualFiles = unitOfWork.CyleVelFileRepository
                                                                .FindVirtual(folderName).ToList();
                                    unitOfWork.CyleVelFileRepository.Delete(oldVirtualFiles.ToArray());

                                }

                                // The second save writes all removals made under the old names.
                                unitOfWork.SaveChanges("HandleChangedRootFolderPath");
                            }
                        }
                        catch (Exception e)
                        {
                            // Database errors are only logged. The mapping, configuration and
                            // watcher are still switched to the new path afterwards.
                            Logger.Error("Error updating database entries: " + e.Message);
                            Logger.Verbose(e.StackTrace);
                        }

                        // create new folder mapping
                        var account = originalFolderMapping.Account;
                        FolderMapping result = null;
                        // atm just update the rootFolderPath, because we are working with object references this is propagated to the original struct.
                        // changing here the localFullFolderPath, so changing the folderMapping itself
                        foreach (var folderMapping in account.FolderMappings)
                        {
                            // The mapping is found by its old local path and changed in place on
                            // the account's list, so every holder of that object sees the new
                            // paths. If none matches, result stays null and is passed on and
                            // returned as null.
                            if (folderMapping.LocalFolderPath == oldFullLocalPath)
                            {
                                folderMapping.LocalFolderPath = newLocalDirectoryName;
                                folderMapping.RemoteFolderName = newRootFolderPath;
                                result = folderMapping;
                                break;
                            }
                        }

                        // Save new Json in the configuration
                        IocContainer.Get<IConfiguration>().UpdateAccounts(account);
                        // consolidate desktop.ini files
                        DirectoryManager.Instance.ConsolidateFolders();
                        // Reset watcher
                        watcher.RemoveWatchPaths(oldFullLocalPath);
                        // Watching is switched only after the move and the database update have
                        // run.
                        watcher.AddWatchPaths(true, newLocalDirectoryName);
                        // Update Long Polling
                        IocContainer.Get<ISynchronizationManager>().UpdateLongPolling(result);

                        return result;

                        #endregion
                    }
                    else
                    {
                        // The remote path is unchanged, so nothing moves and the original mapping
                        // is returned.
                        Logger.Verbose("No handling necessary...");
                    }
                }
                else // newRootFolderPath is null -> user removed folder = means delete folderLink
                {
                    Logger.Verbose(newRootFolderPath != null && newRootFolderPath.StartsWith("/Trash/")
                        ? "Trash folder detected"
                        : "newRootFolderPath is null, folder seems to be deleted");

                    // delete database and watcher
                    // remove folderLink
                    var configuration = IocContainer.Get<IConfiguration>();
                    // The mapping is removed from the configuration before any cleanup, so the
                    // link is gone even if the cleanup below fails.
                    configuration.RemoveFolderMappingsFromAccount(originalFolderMapping);

                    // remove in directory and files from database rootFolderPath.LocalFolderPath
                    try
                    {
                        // Only directory and file records are deleted explicitly in this branch.
                        using (ZenneNor.CyleVel.DAL.IUnitOfWork unitOfWork = ZenneNor.CyleVel.IoC.IocContainer.Get<ZenneNor.CyleVel.DAL.IUnitOfWork>())
                        {
                            foreach (var directory in unitOfWork.CyleVelDirectoryRepository.FindForDirectory(originalFolderMapping.LocalFolderPath))
                            {
                                unitOfWork.CyleVelFileRepository.Delete(directory.Files.ToArray());
                                unitOfWork.CyleVelDirectoryRepository.Delete(directory);
                            }

                            unitOfWork.SaveChanges("HandleChangedRootFolderPath");
                        }
                    }
                    catch (Exception e)
                    {
                        // A database failure is logged, with the inner exception when present, and
                        // the remaining cleanup continues.
                        Logger.Error("RootPath handling error unlinking profile({0}): {1}", originalFolderMapping.ToString(), e.Message);
                        Logger.Verbose(e.StackTrace);
                        if (e.InnerException != null)
                        {
                            Logger.Verbose("RootPath handling inner exception: {0}", e.InnerException.Message);
                            Logger.Verbose("RootPath handling inner exception stacktrace: {0}", e.InnerException.StackTrace);
                        }
                    }

                    // Reset update hints
                    configuration.DeleteIdFromUpdates("2.0.0", originalFolderMapping.Id);
                    // Update hint entries are cleared for a fixed set of version keys: the first
                    // two by mapping id, the rest by account id.
                    configuration.DeleteIdFromUpdates("2.2.0", originalFolderMapping.Id);
                    configuration.DeleteIdFromUpdates("2.6.0", originalFolderMapping.Account.Id);
                    configuration.DeleteIdFromUpdates("2.8.0", originalFolderMapping.Account.Id);
                    configuration.DeleteIdFromUpdates("2.9.0", originalFolderMapping.Account.Id);
                    configuration.DeleteIdFromUpdates("2.10.0", originalFolderMapping.Account.Id);
                    configuration.DeleteIdFromUpdates("2.12.0", originalFolderMapping.Account.Id);

                    // remove watcher
                    watcher.RemoveWatchPaths(originalFolderMapping.LocalFolderPath);

                    // consolidate desktop.ini files
                    DirectoryManager.Instance.ConsolidateFolders();

                    // delete local folder if exists
                    if (Directory.Exists(originalFolderMapping.LocalFolderPath))
                    {
                        // The folder is unlocked before the recursive delete. This delete is
                        // outside any inner try, so a failure reaches the outer catch, which
                        // returns the original mapping even though the link was already removed.
                        DirectoryManager.Instance.Unlock(originalFolderMapping);
                        Directory.Delete(originalFolderMapping.LocalFolderPath, true);
                    }

                    // Null tells the caller the mapping no longer exists.
                    return null;
                }

                return originalFolderMapping;
            }
            catch (Exception e)
            {
                Logger.Error("Error handling rootFolder path: " + e.Message);
                Logger.Verbose(e.StackTrace);

                return originalFolderMapping;
            }
        }
        
        /// <summary>
        /// Shows the message in a box on the UI thread (kept out of the handling, so it runs where WPF is missing)
        /// </summary>
        /// <param name="message"></param>
        private static void ShowMessage(string message)
        {
            // Invoke is synchronous, so the calling thread waits until the user closes the box
            // before StopWork runs.
            Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Asterisk));
        }

        /// <summary>
        /// Helper method to move folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="newFullLocalPath"></param>
        /// <returns>The result of the move.</returns>
        private static bool MoveFolderEx(string source, string newFullLocalPath)
        {
            List<ZenneNor.CyleVel.Core.FileSystem.Util.FileError> errors = new List<ZenneNor.CyleVel.Core.FileSystem.Util.FileError>();
            // Per-item failures are gathered in the errors list passed to the helper.
            bool res = ZenneNor.CyleVel.Core.FileSystem.Util.DirectoryHelper.MoveFolderEx(source, newFullLocalPath, errors, null);
            if (errors.Count > 0)
            {
                // Errors are handled in order. Items that could not be accessed are registered
                // with the handler and skipped. The first other error is logged and rethrown, and
                // later errors are not looked at.
                var notAccessibleHandler = ZenneNor.CyleVel.IoC.IocContainer.Get<ZenneNor.CyleVel.Core.FileSystem.Checksum.IFileSystemItemInAccessHandler>();
                foreach (var error in errors)
                {
                    if (notAccessibleHandler.IsNotAccessibleExecption(error.Exception))
                    {
                        notAccessibleHandler.AddNotAccessibleFiles(error.Source.FullName);
                    }
                    else
                    {
                        Logger.Error("Could not move file " 
                            + error.Source.FullName + " to " + error.Destination.FullName 
                            + " due a EditDirectoryRequest: " + error.Exception.Message);
                        throw error.Exception;
                    }
                }

                // Both branches return the helper's result unchanged.
                return res;
            }
            else
            {
                return res;
            }
            
        }        

        #endregion
    }
}
