/*
 * Removes the local database records of a directory that the remote side reports as deleted, and
 * queues an activity entry for each directory it removes. Execute maps the remote path to a local
 * path and loads every stored directory the repository returns for it. For each one it deletes the
 * metadata tree, the file records and the directory record itself, all in one unit of work.
 * Changes are committed once at the end, and only when at least one directory was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Animation;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class AcknowledgeDirectoryDeletedRequest : IRequest
    {
        private readonly FolderMapping rootFolder;

        public AcknowledgeDirectoryDeletedRequest(FolderMapping rootFolder,
                                                  string remoteDirectoryPath)
        {
            this.rootFolder = rootFolder;
            this.RemoteDirectoryPath = remoteDirectoryPath;
        }

        public string RemoteDirectoryPath { get; private set; }

        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The repository is queried by local path, so the remote path must first be turned
                // into its local form under this root folder.
                var localPath =
                    DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, RemoteDirectoryPath);

                var directories =
                    unitOfWork.CyleVelDirectoryRepository.FindForDirectory(localPath).ToList();
                // Captured before the loop so that the commit below is skipped when nothing
                // matched; an unknown path leaves the database untouched.
                var removeChanges = directories.Count > 0;

                foreach (var directory in directories)
                {
                    var metaData =
                        unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(directory.DirectoryName);

                    // Metadata is optional. Without it, only the file and directory records are
                    // removed, and the activity entry gets a null CreatedBy and DirectoryId.
                    if (metaData != null)
                    {
                        // Children are deleted first: the jump actions of each file metadata, then
                        // the file metadata, then the directory's own jump actions, and last the
                        // directory metadata that owns them.
                        foreach (var fileMetaData in metaData.FileMetaData)
                        {
                            unitOfWork.CyleVelFileMetaDataJumpRepository.Delete(fileMetaData.JumpActions.ToArray());
                        }

                        unitOfWork.CyleVelFileMetadataRepository.Delete(metaData.FileMetaData.ToArray());
                        unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.Delete(metaData.JumpActions.ToArray());
                        unitOfWork.CyleVelDirectoryMetadataRepository.Delete(metaData);
                    }


                    if (directory.Files.Count > 0)
                    {
                        // Deleting from a copy keeps the loop valid if removing a file also
                        // removes it from directory.Files.
                        var directoryFiles = new List<CyleVelFile>(directory.Files);
                        foreach (var file in directoryFiles)
                        {
                            unitOfWork.CyleVelFileRepository.Delete(file);
                        }
                    }
                    unitOfWork.CyleVelDirectoryRepository.Delete(directory);

                    //Create Activity for Directory, which was deleted
                    var activityLogData = new CyleVelActivityLogData
                    {
                        ActivityType = ActivityType.Deleted,
                        CreatedBy = metaData?.CreatedBy,
                        CreatedOn = DateTime.Now,
                        Directory = localPath,
                        DirectoryId = metaData?.DirectoryId,
                        FileName = TransformFolder.GetFolderName(directory.DirectoryName),
                        OriginDestination = null,
                        DisplayName = null,
                        IsDirectory = true,
                        ModifiedBy = null,
                        StackCount = 0
                    };
                    // Directory holds the requested local path for every entry, while FileName is
                    // the folder name taken from each matched directory's own name.
                    Globals.CollectedActivities.Add(activityLogData);
                }

                if (removeChanges)
                {
                    unitOfWork.SaveChanges();
                }
            }

            // No follow-up requests are produced.
            return new List<IRequest>();
        }

        public FolderMapping RootFolder
        {
            get { return rootFolder; }
        }

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        #endregion
    }
}
