/*
 * Removes the local database rows for files that the remote side reports as deleted. For each
 * entry, Execute looks up the file by root folder, remote directory and remote name, and skips
 * entries with no stored file. When the file also has metadata, an activity entry is queued and
 * the metadata with its jump actions is deleted before the file row itself. All deletions are
 * saved together after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class AcknowledgeFileDeletedRequest : IRequest
    {
        #region Fields

        private readonly FolderMapping rootFolder;

        private readonly AcknowledgeFileDeltedData[] acknowlegeData;

        #endregion

        #region Public Constructors

        /// <summary>
        /// The array is stored as passed; Execute reads it through AcknowlegeData.
        /// </summary>
        public AcknowledgeFileDeletedRequest(FolderMapping rootFolder, AcknowledgeFileDeltedData[] acknowlegeData)
        {
            this.rootFolder = rootFolder;
            this.acknowlegeData = acknowlegeData;
        }

        #endregion

        #region Public Properties

        public AcknowledgeFileDeltedData[] AcknowlegeData => acknowlegeData;

        #endregion

        #region Implementation of IRequest

        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // The loop variable shadows the field of the same name; inside the loop it holds a
                // single entry.
                foreach (var acknowlegeData in this.AcknowlegeData)
                {
                    var oxFile =
                        unitOfWork.CyleVelFileRepository.FindByRemoteName(
                                                                          rootFolder.LocalFolderPath,
                                                                          acknowlegeData.RemoteDirectoryPath,
                                                                          acknowlegeData.RemoteFilename);

                    if (oxFile != null)
                    {
                        var fileMetadataRepository = unitOfWork.CyleVelFileMetadataRepository;
                        var jumpRepository = unitOfWork.CyleVelFileMetaDataJumpRepository;
                        var metaData = fileMetadataRepository.FindByFullName(oxFile.FullName);

                        // An activity entry is queued only when metadata exists, so a file without
                        // metadata is deleted without one.
                        if (metaData != null)
                        {
                            var activityLogData = new CyleVelActivityLogData
                            {
                                ActivityType = ActivityType.Deleted,
                                CreatedBy = metaData?.CreatedBy,
                                CreatedOn = DateTime.Now,
                                Directory = oxFile.DirectoryName,
                                DirectoryId = metaData?.DirectoryMetaData.DirectoryId,
                                FileName = oxFile.FileName,
                                OriginDestination = null,
                                DisplayName = null,
                                IsDirectory = false,
                                ModifiedBy = metaData?.ModifiedBy,
                                StackCount = 0
                            };
                            // Queued before the deletions, so the entry is added even if a later
                            // delete or SaveChanges throws.
                            Globals.CollectedActivities.Add(activityLogData);

                            // Jump actions are removed before the metadata row that owns them.
                            jumpRepository.Delete(metaData.JumpActions.ToArray());
                            fileMetadataRepository.Delete(metaData);
                        }

                        // The file row is removed whether or not metadata was found.
                        unitOfWork.CyleVelFileRepository.Delete(oxFile);

                    }
                }

                // One commit for the whole batch, made even when no file matched.
                unitOfWork.SaveChanges();
            }

            return new List<IRequest>();
        }

        public FolderMapping RootFolder
        {
            get
            {
                return rootFolder;
            }
        }

        #endregion

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        #endregion

        /// <summary>
        /// Identifies one deleted remote file by its remote folder and file name.
        /// </summary>
        public class AcknowledgeFileDeltedData
        {
            #region Public Properties

            public string RemoteDirectoryPath { get; set; }

            public string RemoteFilename { get; set; }

            #endregion
        }
    }
}
