/*
 * Removes local files that the server reported deleted, processing every RemoveFileRequestData
 * entry inside a single unit of work that is saved once after the loop. Each file is found by root
 * path, remote path and name. A real file gets its checksum refreshed, and removal goes ahead only
 * when the checksum equals the acknowledged one. A real file is moved to the account's trash, or
 * deleted when the move fails and the file still exists; for a virtual file only its directory's
 * checksum timestamp is reset. Every successful removal logs a Deleted activity and deletes the
 * file's metadata, its jump actions and the file record.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Alphaleonis.Win32.Filesystem;

    using ZenneNor.CyleVel.Core.ActivityLog;
    using ZenneNor.CyleVel.Core.Error;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.FileSystem.Checksum;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.IoC;

    public class RemoveFileRequest : IRequest
    {
        private readonly RemoveFileRequestData[] removeFileData;

        private readonly FolderMapping rootFolder;

        public RemoveFileRequest(FolderMapping rootFolder, RemoveFileRequestData[] removeFileData)
        {
            this.rootFolder = rootFolder;
            this.removeFileData = removeFileData;
        }

        public RemoveFileRequestData[] RemoveFileData => removeFileData;

        public IList<IRequest> Execute()
        {
            var checksumCreator = IocContainer.Get<IChecksumCreator>();
            var inAccessHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                foreach (var removeFileRequestData in this.RemoveFileData)
                {
                    var file = unitOfWork.CyleVelFileRepository.FindByRemoteName(this.rootFolder.LocalFolderPath, removeFileRequestData.RemotePath, removeFileRequestData.FileName);
                    if (file != null)
                    {
                        // remote changes are only possible if there are no local changes to avoid sync errors
                        if (!file.Virtual)
                        {
                            try
                            {
                                checksumCreator.UpdateIfNecessary(file);
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message);
                                Logger.Verbose(e.StackTrace);
                                // File can be in use.. 
                                if (inAccessHandler.IsNotAccessibleExecption(e))
                                {
                                    Logger.Info("RemoveFileRequest: File has local changes but is not accessible for Checksum update.Ignoring file.");
                                    inAccessHandler.AddNotAccessibleFiles(new[] { file.FullName });
                                    continue;
                                }

                                // Any other exception also skips the file, except
                                // FileNotFoundException: a file missing on disk still goes on to
                                // the checksum comparison with whatever checksum its record
                                // already holds.
                                if (!(e is System.IO.FileNotFoundException))
                                    continue;
                            }
                        }

                        var success = false;

                        // Example: acknowledged X and local checksum X remove the file; a local
                        // checksum Y leaves both the file and its record in place.
                        if (file.Checksum == removeFileRequestData.AcknowledgedChecksum)
                        {
                            if (!file.Virtual)
                            {
                                try
                                {
                                    var fileTrash = new FileTrash(DirectoryManager.Instance.GetAccountForItem(file));
                                    string backupFilePath;
                                    var movedToTrash = fileTrash.MoveFileToTrash(file.FullName, out backupFilePath);
                                    // When the trash move reports false, the file is deleted
                                    // outright, but only if it still exists.
                                    if (!movedToTrash && File.Exists(file.FullName))
                                    {
                                        File.Delete(file.FullName);
                                    }

                                    // success is set even when the file was already gone, so its
                                    // record is still removed.
                                    success = true;
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e.Message);
                                    Logger.Verbose(e.StackTrace);
                                    // An inaccessible file is recorded for later; any other
                                    // failure registers the path with the temporary item handler
                                    // and records a local exception error.
                                    if (inAccessHandler.IsNotAccessibleExecption(e))
                                    {
                                        Logger.Error(string.Format("Cannot remove file {0} because it is not accessible", file.FullName));
                                        inAccessHandler.AddNotAccessibleFiles(new[] { file.FullName });
                                    }
                                    else
                                    {
                                        IocContainer.Get<ITemporaryFilesystemItemHandler>().AddFile(file.FullName);
                                        IocContainer.Get<IErrorManager>().AddError(new LocalExceptionSynchronizationError(rootFolder, e, file.Directory.DirectoryName, removeFileRequestData.FileName, "client"), true, false);
                                    }

                                    // On failure the file record is kept, and the directory's
                                    // ChecksumCreatedOn is set to DateTime.MinValue and updated.
                                    file.Directory.ChecksumCreatedOn = DateTime.MinValue;
                                    unitOfWork.CyleVelDirectoryRepository.Update(file.Directory);
                                }
                            }
                            else
                            {
                                // Virtual files have nothing on disk, so only the directory's
                                // checksum timestamp is reset before the record is removed.
                                file.Directory.ChecksumCreatedOn = DateTime.MinValue;
                                unitOfWork.CyleVelDirectoryRepository.Update(file.Directory);
                                success = true;
                            }

                            if (success)
                            {
                                // metadata for logging the deletion, deleted with the file below
                                var fileMetaData = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(file.FullName);

                                Globals.CollectedActivities.Add(
                                    new CyleVelActivityLogData
                                    {
                                        ActivityType = ActivityType.Deleted,
                                        CreatedBy = fileMetaData?.CreatedBy,
                                        CreatedOn = DateTime.Now,
                                        Directory = file.DirectoryName,
                                        DirectoryId = fileMetaData?.DirectoryMetaData.DirectoryId,
                                        FileName = file.FileName,
                                        OriginDestination = null,
                                        DisplayName = null,
                                        IsDirectory = false,
                                        ModifiedBy = fileMetaData?.ModifiedBy,
                                        StackCount = 0
                                    });

                                var fileMetaDataRepository = unitOfWork.CyleVelFileMetadataRepository;
                                var fileMetaDataJumpActionRepository = unitOfWork.CyleVelFileMetaDataJumpRepository;

                                // Jump actions are deleted before their metadata row; with no
                                // metadata only the file record is deleted.
                                if (fileMetaData != null)
                                {
                                    fileMetaDataJumpActionRepository.Delete(fileMetaData.JumpActions.ToArray());
                                    fileMetaDataRepository.Delete(fileMetaData);
                                }

                                unitOfWork.CyleVelFileRepository.Delete(file);
                            }
                        }
                    }
                }

                // All deletes and updates from the loop are saved together here; skipped files add
                // nothing.
                unitOfWork.SaveChanges("Execute");
            }

            return new List<IRequest>();
        }

        public FolderMapping RootFolder => this.rootFolder;

        public bool Optimized { get; set; }

        /// <summary>
        /// One file to remove: its remote directory path, its file name, and the checksum the
        /// server acknowledged for it.
        /// </summary>
        public class RemoveFileRequestData
        {
            public string RemotePath { get; set; }

            public string AcknowledgedChecksum { get; set; }

            public string FileName { get; set; }
        }
    }
}
