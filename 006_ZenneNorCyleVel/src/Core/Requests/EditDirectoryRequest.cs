/*
 * Carries a directory rename or move from the remote side onto the local disk and the local
 * database. Execute looks up the directory record by its old remote path, refreshes its checksum,
 * maps the new remote path to a local one and refuses targets outside the root folder. Whether the
 * old record is virtual and whether the new location is simulated decide between creating, moving
 * or trashing the local folder. The record and its files are then rewritten under the new path and
 * committed in one SaveChanges. Success yields an empty list; a rejected target, a failed move or
 * a caught exception yields null.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.SimulateDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using System;
using System.Collections.Generic;
using System.Linq;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;

namespace ZenneNor.CyleVel.Core.Requests {
    internal class EditDirectoryRequest : IRequest {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ZenneNor.CyleVel.Core.Requests.EditDirectoryRequest" /> class.
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <param name="remotePath">A remote path</param>
        /// <param name="newRemotePath">A new destination remote path</param>
        public EditDirectoryRequest(FolderMapping rootFolder, string remotePath, string newRemotePath, bool acknowledge, string acknowledgedNewChecksum)
        {
            this.rootFolder = rootFolder;
            this.remotePath = remotePath;
            this.newRemotePath = newRemotePath;
            this.acknowledge = acknowledge;
            this.acknowledgedNewChecksum = acknowledgedNewChecksum;
        }

        /// <summary>
        ///     Gets or sets if this request was optimized.
        /// </summary>
        public bool Optimized { get; set; }

        /// <summary>
        ///     Gets the RootFolder.
        /// </summary>
        public FolderMapping RootFolder => rootFolder;

        /// <summary>
        ///     Execute this request.
        /// </summary>
        /// <returns></returns>
        public IList<IRequest> Execute() {
            // Every exception not handled inside ends in the outer catch, including those rethrown
            // by the inner catch and those thrown from MoveFolderEx; that catch records the error
            // and makes Execute return null.
            try
            {
                // Nothing is ever added, so a successful run returns an empty list, which callers
                // can tell apart from the null of the failure paths.
                IList<IRequest> resultingRequests = new List<IRequest>();

                // Repository changes made below become persistent only through the SaveChanges
                // calls; the unit of work is disposed when the block ends.
                using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    // The lookup is keyed by the root's local path and the old remote path; when
                    // no record matches, nothing on disk or in the database changes and the empty
                    // list is returned.
                    CyleVelDirectory currentDirectory = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(rootFolder.LocalFolderPath, remotePath);
                    // Check for the case if the old directory exists, though I do not think this is necessary
                    if (currentDirectory != null)
                    {
                        // Store the old path.
                        var oldDirectoryPath = currentDirectory.DirectoryName;

                        // The checksum is brought up to date while the record still describes the
                        // old location: virtual records go through UpdateVirtual, real ones
                        // through UpdateIfNecessary.
                        var checksumCreator = IocContainer.Get<IChecksumCreator>();
                        if (currentDirectory.Virtual)
                        {
                            checksumCreator.UpdateVirtual(rootFolder, currentDirectory, unitOfWork);
                        }
                        else
                        {
                            checksumCreator.UpdateIfNecessary(rootFolder, currentDirectory, unitOfWork);
                        }

                        string newFullLocalPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, newRemotePath);
                        // Rejection happens before anything on disk or in the database changes,
                        // and it returns null rather than the empty list.
                        if (!IsWithinRootFolder(newFullLocalPath))
                        {
                            Logger.Error(string.Format("EditDirectoryRequest: Directory {0} is not located inside {1}", newFullLocalPath, rootFolder.LocalFolderPath));
                            return null;
                        }

                        // When the simulate definition set has no result for the new path, the
                        // directory is treated as real.
                        bool isVirtualDirectory = false;
                        var simulateDefinitionResult = IocContainer.Get<ISimulateDefinitionSet>().IsDirectorySimulated(newFullLocalPath);
                        if (simulateDefinitionResult != null) isVirtualDirectory = simulateDefinitionResult.IsSimulated;
                        // Four cases follow: virtual to virtual changes only the record; virtual
                        // to real creates the folder; real to real moves it; real to virtual
                        // trashes it and drops its file records.
                        if (currentDirectory.Virtual)
                        {
                            // if directorypattern was deleted (from simulated to virtual now), create the folder in local file system
                            if (!isVirtualDirectory)
                            {
                                Directory.CreateDirectory(newFullLocalPath);
                                // Forcing acknowledge with an empty checksum makes the later
                                // acknowledge step write an empty AcknowledgedChecksum, whatever
                                // the constructor received; this is why both fields are not
                                // readonly.
                                acknowledgedNewChecksum = string.Empty;
                                acknowledge = true;
                                IEnumerable<CyleVelFile> virtualFiles = unitOfWork.CyleVelFileRepository.FindVirtual(currentDirectory.DirectoryName);
                                // File records that stood in for the virtual folder's content are
                                // removed, since the folder now exists on disk.
                                if (virtualFiles.Any()) unitOfWork.CyleVelFileRepository.Delete(virtualFiles.ToArray());
                            }
                        }
                        else
                        {
                            if (!isVirtualDirectory)
                            {
                                // Use the parent folder for the new wanted name.
                                string parentFolderPath = new DirectoryInfo(newFullLocalPath).Parent.FullName;
                                // currentPath is the source of the final move and also the path
                                // reported and flagged in the catch below; for a case-only rename
                                // it is replaced by the temporary folder.
                                string currentPath = currentDirectory.DirectoryName;

                                try {
                                    // The parent of the target is created first, so the move has
                                    // an existing destination parent.
                                    if (!Directory.Exists(parentFolderPath)) Directory.CreateDirectory(parentFolderPath);
                                    // Check if just the name of the folder needs to be changed and not the location. Than
                                    // wo have to work around, because otherwise windows claims that the coolFolder allready
                                    // exists windows is not case sensitive...
                                    if(currentDirectory.DirectoryName.ToUpper() == newFullLocalPath.ToUpper())
                                    {
                                        // Example: C:\Sync\hui to C:\Sync\Hui compares equal in
                                        // upper case, so the folder goes to C:\Sync\<new guid>
                                        // first and from there to C:\Sync\Hui.
                                        string tmpDir = parentFolderPath + System.IO.Path.DirectorySeparatorChar + System.Guid.NewGuid();
                                        // This occurs when a folder the name of the folder is being changed only not the parent folder i.e.: From /hui to Hui
                                        if(!MoveFolderEx(currentDirectory.DirectoryName, tmpDir)) {
                                            // If the first hop fails, the temporary folder is
                                            // deleted recursively and null is returned with the
                                            // record untouched.
                                            Directory.Delete(tmpDir, true);

                                            return null;
                                        }

                                        currentPath = tmpDir;
                                    }

                                    // A false result aborts with null before any activity is
                                    // logged or the record is changed; MoveFolderEx throws instead
                                    // when a file error is not an access problem.
                                    if (!MoveFolderEx(currentPath, newFullLocalPath)) {
                                        return null;
                                    }

                                    // Metadata is looked up under the old name because
                                    // DirectoryName is only changed further down; a missing entry
                                    // leaves CreatedBy and DirectoryId null in the activity.
                                    CyleVelDirectoryMetaData metaData = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(currentDirectory.DirectoryName);
                                    Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                    {
                                        ActivityType = ActivityType.Renamed,
                                        CreatedBy = metaData?.CreatedBy,
                                        CreatedOn = DateTime.Now,
                                        Directory = newFullLocalPath, // Use the new directory. Since it is always used as the new location.
                                        DirectoryId = metaData?.DirectoryId,
                                        OriginDestination = currentDirectory.DirectoryName,
                                        IsDirectory = true
                                    });
                                } catch(Exception exception) {
                                    // Any failure while creating the parent, moving or logging the
                                    // activity lands here; currentPath is the temporary folder if
                                    // the first hop already succeeded.
                                    Logger.Error(string.Format("EditDirectoryRequest: Could not move directory {0} to {1}", currentPath, newFullLocalPath));
                                    Logger.Error(exception.Message);
                                    Logger.Verbose(exception.StackTrace);

                                    IFileSystemItemInAccessHandler itemHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
                                    var itemStateHandler = IocContainer.Get<IFilesystemItemStateHandler>();
                                    // An access problem is absorbed: the folder is marked not
                                    // accessible, its state is recorded, its acknowledged checksum
                                    // is set to that of an empty directory and saved, and null is
                                    // returned. Every other exception is rethrown to the outer
                                    // catch.
                                    if (itemHandler.IsNotAccessibleExecption(exception))
                                    {
                                        itemHandler.AddNotAccessibleDirectories(currentPath);
                                        itemStateHandler.AddDirectoryState(currentPath);
                                        currentDirectory.AcknowledgedChecksum = IocContainer.Get<IChecksum>().ChecksumForEmptyDirectory();
                                        unitOfWork.CyleVelDirectoryRepository.Update(currentDirectory);
                                        unitOfWork.SaveChanges("Execute");
                                        return null;
                                    }
                                    throw;
                                }
                            }
                            else
                            {
                                // A real folder whose new location is simulated: its content goes
                                // to the account's trash and the folder itself is then removed.
                                List<FileError> fileErrors = new List<FileError>();
                                try
                                {
                                    // The folder is deleted only after the trash move. An
                                    // exception from either step is logged, and it aborts with
                                    // null only when the trash move collected file errors;
                                    // otherwise the file records are still dropped.
                                    new FileTrash(DirectoryManager.Instance.GetAccount(currentDirectory)).MoveFolderToTrash(currentDirectory.DirectoryName, fileErrors);
                                    Directory.Delete(currentDirectory.DirectoryName);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex.Message);
                                    Logger.Verbose(ex.StackTrace);
                                    if (fileErrors.Count > 0) return null;
                                }
                                // All file records under the old path are dropped, with an empty
                                // array as the second argument to FindForDirectory.
                                unitOfWork.CyleVelFileRepository.Delete(unitOfWork.CyleVelFileRepository.FindForDirectory(currentDirectory.DirectoryName, new string[] { }).ToArray());
                            }
                        }

                        // Just update the name of the folder, there is no need recreate the folder...
                        if (acknowledge)
                        {
                            // Reached only when acknowledge is true, either from the constructor
                            // or forced in the virtual-to-real case.
                            currentDirectory.AcknowledgedChecksum = acknowledgedNewChecksum;
                        }

                        // From here the record describes the new location; the old path survives
                        // only in oldDirectoryPath and remotePath.
                        currentDirectory.DirectoryName = newFullLocalPath;
                        currentDirectory.RemoteDirectoryName = newRemotePath;
                        currentDirectory.Virtual = isVirtualDirectory;

                        // Changed directory name requires the folder to be deleted and recreated in database, because folder name is part of primary key
                        if (!String.Equals(oldDirectoryPath, currentDirectory.DirectoryName))
                        {
                            // Each file record's DirectoryName is copied from its parent
                            // directory, which now holds the new path, before the records are
                            // created.
                            currentDirectory.Files.ForEach(x => x.DirectoryName = x.Directory.DirectoryName);
                            // The directory is created anew under the new path, then each of its
                            // files except the one named .drive-meta.
                            unitOfWork.CyleVelDirectoryRepository.Create(currentDirectory, "Execute");
                            currentDirectory.Files.ForEach(x => {
                                if (x.FileName != ".drive-meta") unitOfWork.CyleVelFileRepository.Create(x, "Execute");
                            });
                            // for ord=asc: remove old folder from database after file moving
                            CyleVelDirectory oldFolder = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(rootFolder.LocalFolderPath, remotePath);
                            // This lookup still uses the old remotePath. When it returns a record,
                            // that record's file records under the old path are removed together
                            // with their metadata and jump entries, and then the record itself.
                            if (oldFolder != null)
                            {
                                if (oldFolder.Files.Count > 0)
                                {
                                    foreach (var oldFile in unitOfWork.CyleVelFileRepository.FindForDirectory(oldDirectoryPath, new string[] { }).ToList())
                                    {
                                        var oldFileMetaData = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(oldFile.FullName);
                                        if (oldFileMetaData != null) unitOfWork.CyleVelFileMetadataRepository.Delete(oldFileMetaData);
                                        var oldFileMetaDataJumpAction = unitOfWork.CyleVelFileMetaDataJumpRepository.FindByFullName(oldFile.FullName);
                                        if (oldFileMetaDataJumpAction != null) unitOfWork.CyleVelFileMetaDataJumpRepository.Delete(oldFileMetaDataJumpAction.ToArray());
                                        unitOfWork.CyleVelFileRepository.Delete(oldFile);
                                    }
                                }
                                unitOfWork.CyleVelDirectoryRepository.Delete(oldFolder);
                            }
                            // for ord=desc: oldFolder twice in DB: rename variant: same RemoteDirectoryName, different name (only that is changed)
                            // In this case remove old folder name from database (remaining files in old folder should be moved or delted on next DA)
                            CyleVelDirectoryMetaData oldFolderMetaData = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(oldDirectoryPath);
                            // Metadata and jump actions for the old path are removed whether or
                            // not an old record was found.
                            if (oldFolderMetaData != null) unitOfWork.CyleVelDirectoryMetadataRepository.Delete(oldFolderMetaData);
                            var oldFolderMetaDataJumpAction = unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.FindByName(oldDirectoryPath);
                            unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.Delete(oldFolderMetaDataJumpAction.ToArray());
                            // remove outsorted virtual files on virtual folder rename
                            var virtualFiles = unitOfWork.CyleVelFileRepository.FindVirtual(oldDirectoryPath).ToList();
                            // Virtual file records still filed under the old path are dropped as
                            // well.
                            unitOfWork.CyleVelFileRepository.Delete(virtualFiles.ToArray());
                        }
                        else
                        {
                            // The path is the same, for instance when only the virtual flag or the
                            // acknowledged checksum changed, so the record is updated in place.
                            unitOfWork.CyleVelDirectoryRepository.Update(currentDirectory);
                        }

                        // One save commits the record rewrite and every deletion above together.
                        unitOfWork.SaveChanges("Execute");
                    }
                }
                return resultingRequests;
            }
            catch (Exception ex)
            {
                // The local path is computed again because the try block's variable is out of
                // scope. The target is registered as a temporary item, and the error is recorded
                // with the flags true and false, the positions ErrorRequest fills with its mail
                // and stop flags.
                var newFullLocalPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, newRemotePath);
                IocContainer.Get<ITemporaryFilesystemItemHandler>().AddDirectory(newFullLocalPath);
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                IocContainer.Get<IErrorManager>().AddError(new LocalExceptionSynchronizationError(rootFolder, ex, newFullLocalPath, null, "client"), true, false);
            }

            return null;
        }

        /// <summary>
        /// The root is normalized to end with exactly one separator, so C:\Sync\a passes while
        /// C:\SyncOld\a and C:\Sync itself fail. The comparison ignores case, and an empty root
        /// resolves against the current directory.
        /// </summary>
        private bool IsWithinRootFolder(string path)
        {
            string root = Alphaleonis.Win32.Filesystem.Path.GetFullPath(string.IsNullOrEmpty(rootFolder.LocalFolderPath) ? "." : rootFolder.LocalFolderPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Wraps DirectoryHelper.MoveFolderEx. Per-file errors caused by access problems are
        /// recorded as not accessible and skipped, while the first other error is logged and
        /// thrown. The helper's result is therefore returned only when no other error occurred.
        /// </summary>
        private bool MoveFolderEx(string source, string newFullLocalPath)
        {
            List<FileError> fileErrors = new List<FileError>();
            var result = DirectoryHelper.MoveFolderEx(source, newFullLocalPath, fileErrors);
            if (fileErrors.Count > 0)
            {
                IFileSystemItemInAccessHandler itemHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
                foreach (var fe in fileErrors)
                {
                    if (itemHandler.IsNotAccessibleExecption(fe.Exception))
                    {
                        itemHandler.AddNotAccessibleFiles(fe.Source.FullName);
                    }
                    else
                    {
                        Logger.Error(string.Format("Could not move file {0} to {1} due a EditDirectoryRequest: {2}", fe.Source.FullName, fe.Destination.FullName, fe.Exception.Message));
                        throw fe.Exception;
                    }
                }
            }

            return result;
        }

        #region Members

        private readonly FolderMapping rootFolder;
        private readonly string newRemotePath;
        private readonly string remotePath;
        /// <summary>
        /// acknowledge and acknowledgedNewChecksum stay writable because Execute overwrites them
        /// when a virtual folder becomes real.
        /// </summary>
        private bool acknowledge;
        private string acknowledgedNewChecksum;

        #endregion
    }
}
