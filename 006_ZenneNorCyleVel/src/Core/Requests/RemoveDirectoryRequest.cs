/*
 * Removes the local record of one directory, identified by root local path and remote path, after
 * the remote side reported it removed. It refreshes the checksum for a real directory and proceeds
 * only if the checksum matches the acknowledged one. Virtual directories are removed from the
 * database by a recursive walk. Real ones are handed to RemoveDirectoryRequestHelper, and a
 * Deleted entry is added to the collected activities. Execute always returns an empty request
 * list, whether or not anything was removed.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ZenneNor.CyleVel.Core.ActivityLog;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.FileSystem.Checksum;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.IoC;

    internal class RemoveDirectoryRequest : IRequest
    {
        private readonly string acknowledgedChecksum;

        private readonly string remotePath;

        private readonly FolderMapping rootFolder;

        private bool firstLevel = true;

        /// <summary>
        /// acknowledgedChecksum is the checksum the caller expects the local directory to still
        /// have; a missing directory or a different checksum turns Execute into a no-op.
        /// </summary>
        public RemoveDirectoryRequest(FolderMapping rootFolder, string remotePath, string acknowledgedChecksum)
        {
            this.rootFolder = rootFolder;
            this.remotePath = remotePath;
            this.acknowledgedChecksum = acknowledgedChecksum;
        }

        /// <summary>
        /// Each call opens its own unit of work and looks the directory up again by name, so it
        /// works on the stored row rather than the passed object. Children are removed depth first:
        /// for a tree A/B, B's files and row are saved before A's files and row.
        /// </summary>
        private void DeleteDirectoryVirtual(CyleVelDirectory directory)
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                directory = unitOfWork.CyleVelDirectoryRepository.FindByName(directory.DirectoryName);
                if (directory != null)
                {
                    var subDirectories = unitOfWork.CyleVelDirectoryRepository.FindSubDirectories(directory);
                    foreach (var subDirectory in subDirectories)
                    {
                        this.DeleteDirectoryVirtual(subDirectory);
                    }

                    unitOfWork.CyleVelFileRepository.Delete(directory.Files.ToArray());
                    unitOfWork.CyleVelDirectoryRepository.Delete(directory);

                    unitOfWork.SaveChanges("DeleteDirectoryVirtual");
                }
            }
        }

        private void RemoveDirectoryMetaData(IUnitOfWork unitOfWork, CyleVelDirectory directory)
        {
            // deleted directory must be deleted from metadata table
            var directoryMetaDataRepository = unitOfWork.CyleVelDirectoryMetadataRepository;
            var directoryMetaData = directoryMetaDataRepository.FindByName(directory.DirectoryName);
            if (directoryMetaData != null)
            {
                // deleted directory's metadata files must be deleted from CyleVelFileMetaData table
                var fileMetadataRepository = unitOfWork.CyleVelFileMetadataRepository;
                var fileMetaDataJumpActionRepository = unitOfWork.CyleVelFileMetaDataJumpRepository;
                foreach (var fileMetadata in directoryMetaData.FileMetaData)
                {
                    fileMetaDataJumpActionRepository.Delete(fileMetadata.JumpActions.ToArray());
                }

                fileMetadataRepository.Delete(directoryMetaData.FileMetaData.ToArray());
                unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.Delete(directoryMetaData.JumpActions.ToArray());
                directoryMetaDataRepository.Delete(directoryMetaData);
            }
        }

        /// <summary>
        /// Exceptions are logged and rethrown, so a failed removal escapes Execute and no activity
        /// entry is added.
        /// </summary>
        private void DeleteDirectoryInternal(CyleVelDirectory directory)
        {
            try
            {
                RemoveDirectoryRequestHelper.DeleteAccessRevokedDirectory(directory);
            }
            catch (Exception e)
            {
                Logger.Error("Error RemoveDirectoryRequest: " + e.Message);
                Logger.Verbose(e.StackTrace);
                throw;
            }
        }

        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                var directory = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(this.rootFolder.LocalFolderPath, this.remotePath);
                if (directory != null)
                {
                    var checksumCreator = IocContainer.Get<IChecksumCreator>();

                    // remote changes are only possible if there are no local changes to avoid sync errors
                    if (!directory.Virtual)
                    {
                        checksumCreator.UpdateIfNecessary(this.rootFolder, directory, unitOfWork);
                    }

                    // Example: acknowledged checksum X and a refreshed local checksum Y leave the
                    // directory and its records untouched.
                    if (directory.Checksum == this.acknowledgedChecksum)
                    {
                        if (directory.Virtual)
                        {
                            this.DeleteDirectoryVirtual(directory);
                        }
                        else
                        {
                            // Metadata is read before the helper runs so the activity entry can
                            // carry its creator and directory id; both become null when no
                            // metadata exists.
                            var directoryMetaData = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(directory.DirectoryName);
                            this.DeleteDirectoryInternal(directory);
                            Globals.CollectedActivities.Add(
                                new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.Deleted,
                                    CreatedBy = directoryMetaData?.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = directory.DirectoryName,
                                    DirectoryId = directoryMetaData?.DirectoryId,
                                    FileName = null,
                                    OriginDestination = null,
                                    DisplayName = null,
                                    IsDirectory = true,
                                    ModifiedBy = null,
                                    StackCount = 0
                                });
                        }
                    }
                }

                return new List<IRequest>();
            }
        }

        public FolderMapping RootFolder => this.rootFolder;

        public bool Optimized { get; set; }
    }
}
