/*
 * Carries a file rename from the remote side onto the local disk and the local database. Execute
 * builds the old and new local names, refuses both unless they lie inside the root, and looks up
 * the file record by its old name. Whether the record is virtual and whether the new name is
 * simulated decide between touching only the record, moving the file, or trashing it. The record
 * is renamed only if that step succeeded; it is then created under its new name and the old
 * entries are removed. A file without a record is simply moved on disk.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.SimulateDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     A request to edit a remote file.
    /// </summary>
    internal class EditFileRequest : IRequest
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ZenneNor.CyleVel.Core.Requests.EditFileRequest" /> class.
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <param name="remotePath">A remote file path</param>
        /// <param name="remoteFile">A remote file name</param>
        /// <param name="newRemoteFile">A new destination remote file name</param>
        public EditFileRequest(FolderMapping rootFolder, string remotePath, string remoteFile, string newRemoteFile, bool acknowledge, string acknowledgedNewCheksum)
        {
            this.rootFolder = rootFolder;
            this.remotePath = remotePath;
            this.remoteFile = remoteFile;
            this.newRemoteFile = newRemoteFile;
            this.acknowledge = acknowledge;
            this.acknowledgedNewCheksum = acknowledgedNewCheksum;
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
        public IList<IRequest> Execute()
        {
            // Nothing is added, so every return hands back this empty list; only exceptions raised
            // outside the local catches leave Execute another way.
            IList<IRequest> resultingRequests = new List<IRequest>();

            // rename or move file and update the in-memory repository.
            using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The file names are appended to localPath as they are, with no separator
                // inserted, so both full names follow from the exact form RemotePathToLocalPath
                // returns.
                string localPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, remotePath);
                string fullLocalName = localPath + remoteFile;
                string newFullLocalName = localPath + newRemoteFile;

                // Both the current and the new name must resolve inside the root; otherwise
                // nothing changes and the empty list comes back.
                if (!IsWithinRootFolder(fullLocalName) || !IsWithinRootFolder(newFullLocalName))
                {
                    Logger.Error(string.Format("EditFileRequest: File {0} or {1} is not located inside {2}", fullLocalName, newFullLocalName, rootFolder.LocalFolderPath));
                    return resultingRequests;
                }

                // edited records whether the disk step succeeded; only then is the record renamed
                // and created under the new name.
                bool edited = false;
                CyleVelFile currentFile;
                try {
                    currentFile = unitOfWork.CyleVelFileRepository.FindByFullName(fullLocalName);
                } catch (OxPathTooLongException exception) {
                    // The lookup exception is given the remote path and file name before it is
                    // rethrown; nothing catches it inside Execute.
                    exception.RemoteDirectory = remotePath + remoteFile;
                    throw;
                }

                // If we don't know about the file we do not care about it.
                if (currentFile != null)
                {
                    // The new name decides the new state; with no simulate result the file is
                    // treated as real.
                    bool isVirtualFile = false;
                    var simulateDefinitionResult = IocContainer.Get<ISimulateDefinitionSet>().IsFileSimulated(newFullLocalName);
                    if (simulateDefinitionResult != null) isVirtualFile = simulateDefinitionResult.IsSimulated;
                    // - Virtualized file -
                    // Only remove the actual file
                    if (currentFile.Virtual)
                    {
                        // Set that the checksum for this directory has to be recreated.
                        currentFile.Directory.ChecksumCreatedOn = DateTime.MinValue;
                        // A virtual record has no file on disk, so only the record changes.
                        // Turning real also clears the acknowledged checksum, which is written
                        // only if acknowledge is true.
                        if (!isVirtualFile)
                        {
                            acknowledgedNewCheksum = string.Empty;
                        }
                        edited = true;
                    }

                    // - Non virtual file -
                    else
                    { 
                        // if filepattern was deleted (from simulated to virtual now), rename downloaded file from Temp folder to local folder
                        if (!isVirtualFile)
                        {
                            // A real file staying real: any file already at the new name is
                            // deleted and the old one is moved onto that name.
                            try
                            {
                                // Remove a possible file it already exists.
                                if (Alphaleonis.Win32.Filesystem.File.Exists(newFullLocalName))
                                {
                                    Alphaleonis.Win32.Filesystem.File.Delete(newFullLocalName);
                                }
                                Alphaleonis.Win32.Filesystem.File.Move(fullLocalName, newFullLocalName);
                                edited = true;
                                // Metadata is looked up under the old full name; when it is
                                // missing, CreatedBy, DirectoryId and ModifiedBy stay null.
                                var fileMetaData = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(fullLocalName);
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.Renamed,
                                    CreatedBy = fileMetaData?.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localPath,
                                    DirectoryId = fileMetaData != null ? fileMetaData.DirectoryMetaData.DirectoryId : null,
                                    FileName = newRemoteFile,
                                    OriginDestination = fullLocalName,
                                    ModifiedBy = fileMetaData?.ModifiedBy
                                });
                            }
                            catch (Exception ex)
                            {
                                // On failure edited stays false, so the record keeps its old name.
                                // An access problem only marks the file not accessible; any other
                                // error registers a temporary item and a client error.
                                Logger.Error(ex.Message);
                                Logger.Verbose(ex.StackTrace);
                                var itemHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
                                if (itemHandler.IsNotAccessibleExecption(ex))
                                {
                                    Logger.Error(string.Format("Cannot move file {0} because it is not accessible", fullLocalName));
                                    itemHandler.AddNotAccessibleFiles(fullLocalName);
                                }
                                else
                                {
                                    IocContainer.Get<ITemporaryFilesystemItemHandler>().AddFile(fullLocalName);
                                    IocContainer.Get<IErrorManager>().AddError(new LocalExceptionSynchronizationError(rootFolder, ex, localPath, remoteFile, "client"), true, false);
                                }
                                currentFile.Directory.ChecksumCreatedOn = DateTime.MinValue;
                            }
                        }
                        // otherwise Move the files to the trash and include all children.
                        else
                        {
                            // Move old file from local folder to (local) drive trash folder
                            string removedItems;
                            // A real file becoming simulated goes to the account's trash. If that
                            // fails and the file still exists, it is deleted directly; a file that
                            // is already gone counts as done.
                            if (!new FileTrash(DirectoryManager.Instance.GetAccountForItem(currentFile)).MoveFileToTrash(fullLocalName, out removedItems))
                            {
                                // Workaround is to remove the file the default way with Delete().
                                if (Alphaleonis.Win32.Filesystem.File.Exists(fullLocalName))
                                {
                                    try
                                    {
                                        Logger.Error(string.Format("Cannot remove (move existing to virtual) file {0} because it is not accessible", fullLocalName));
                                        Alphaleonis.Win32.Filesystem.File.Delete(fullLocalName);
                                        edited = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex.Message);
                                        Logger.Verbose(ex.StackTrace);
                                        // A failed direct delete leaves edited false, registers
                                        // the file as temporary and flags the directory checksum
                                        // for recreation.
                                        ITemporaryFilesystemItemHandler temporaryItemHandler = IocContainer.Get<ITemporaryFilesystemItemHandler>();
                                        temporaryItemHandler.AddFile(fullLocalName);
                                        currentFile.Directory.ChecksumCreatedOn = DateTime.MinValue;
                                    }
                                }
                                else edited = true;
                            } else edited = true;
                        }
                    }

                    if (edited)
                    {
                        // acknowledge itself is fixed at construction, but the checksum it writes
                        // may have been cleared above.
                        if (acknowledge) {
                            currentFile.AcknowledgedChecksum = acknowledgedNewCheksum;
                        }
                        currentFile.FileName = newRemoteFile;
                        currentFile.Virtual = isVirtualFile; // set virtual attribute
                    }

                    // Store in the repository
                    bool newFileAdded = false;
                    // Example: a.txt renamed to b.txt with edited true creates a record for b.txt;
                    // an unedited or same-name case only updates the existing record.
                    if (edited && remoteFile != newRemoteFile)
                    {
                        unitOfWork.CyleVelFileRepository.Create(currentFile, "Execute");
                        newFileAdded = true;
                    }
                    else
                    {
                        unitOfWork.CyleVelFileRepository.Update(currentFile);
                    }
                    // The directory record is saved too, carrying any ChecksumCreatedOn reset made
                    // above.
                    unitOfWork.CyleVelDirectoryRepository.Update(currentFile.Directory);

                    // Delete metadata for old file after added metadata was created for new file (comparison with old filename is not possible on on next sync run)
                    if (newFileAdded)
                    {
                        // Old entries are looked up by the old full name and removed, together
                        // with their metadata and jump entries, only after the new record was
                        // created.
                        var oldFile = unitOfWork.CyleVelFileRepository.FindByFullName(fullLocalName);
                        if (oldFile != null) unitOfWork.CyleVelFileRepository.Delete(oldFile);
                        var currentFileMetaData = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(fullLocalName);
                        if (currentFileMetaData != null) unitOfWork.CyleVelFileMetadataRepository.Delete(currentFileMetaData);
                        var currentFileMetaDataJumpAction = unitOfWork.CyleVelFileMetaDataJumpRepository.FindByFullName(fullLocalName);
                        if (currentFileMetaDataJumpAction != null) unitOfWork.CyleVelFileMetaDataJumpRepository.Delete(currentFileMetaDataJumpAction.ToArray());
                    }

                    // A single save commits the rename and the deletions.
                    unitOfWork.SaveChanges("Execute");
                }
                else {
                    // Without a record the file is only moved on disk; failures are logged and the
                    // database is left unchanged.
                    try {
                        Alphaleonis.Win32.Filesystem.File.Move(fullLocalName, newFullLocalName);
                    } catch(Exception exception) {
                        Logger.Error("Error renaming file in editfilerequest: " + exception.Message);
                        Logger.Verbose(exception.StackTrace);
                    }
                }
            }
            return resultingRequests;
        }

        /// <summary>
        /// Same root check as in EditDirectoryRequest: for root C:\Sync, C:\Sync\a.txt passes and
        /// C:\SyncOld\a.txt does not, and case is ignored.
        /// </summary>
        private bool IsWithinRootFolder(string path)
        {
            string root = Alphaleonis.Win32.Filesystem.Path.GetFullPath(string.IsNullOrEmpty(rootFolder.LocalFolderPath) ? "." : rootFolder.LocalFolderPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region Members

        private readonly FolderMapping rootFolder;
        private readonly string remotePath;
        private readonly string remoteFile;
        private readonly string newRemoteFile;
        private readonly bool acknowledge;
        /// <summary>
        /// Not readonly because Execute clears it when a virtual file becomes real.
        /// </summary>
        private string acknowledgedNewCheksum;

        #endregion
    }
}
