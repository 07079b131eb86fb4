/*
 * Records in the local database the files that the remote side acknowledged as created, adding
 * directory and file rows where they are missing. Execute walks the acknowledgement entries in
 * order. For each one it resolves the directory and then the file, first from the repository and
 * then from the rows already created in this batch, so repeated paths in one batch share one row.
 * New files take the acknowledged checksum as both of their checksums, existing files only have
 * their acknowledged checksum replaced, and errors recorded for the directory are cleared.
 * Everything is saved with a single SaveChanges after the loop.
 */
using System.Collections.Generic;
using System.IO;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class AcknowledgeFileCreatedRequest : IRequest
    {
        #region Fields

        private readonly FolderMapping rootFolder;

        #endregion

        #region Public Constructors

        public AcknowledgeFileCreatedRequest(FolderMapping rootFolder,
                                             AcknowledgeFileCreatedData[] acknowledgeData)
        {
            this.rootFolder = rootFolder;
            this.AcknowledgeData = acknowledgeData;
        }

        #endregion

        #region Public Properties

        public AcknowledgeFileCreatedData[] AcknowledgeData { get; private set; }

        public FolderMapping RootFolder
        {
            get { return this.rootFolder; }
        }

        #endregion

        #region Implementation of IRequest

        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // Rows created in this batch are kept here because nothing is saved until the end;
                // the lookups below fall back to these lists before creating a duplicate.
                var createdDirectories = new List<CyleVelDirectory>();
                var createdFiles = new List<CyleVelFile>();

                foreach (var ack in this.AcknowledgeData)
                {
                    var dir =
                        unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(
                                                                               rootFolder.LocalFolderPath,
                                                                               ack.RemoteDirectoryPath);
                    // Example: two entries for the same new remote folder. The first creates the
                    // directory row, and the second finds it in createdDirectories instead of
                    // creating another.
                    if (dir == null)
                    {
                        dir =
                            createdDirectories.Find(d => d.RemoteDirectoryName == ack.RemoteDirectoryPath);
                    }

                    if (dir == null)
                    {
                        dir =
                            new CyleVelDirectory
                            {
                                DirectoryName =
                                    DirectoryManager.Instance.RemotePathToLocalPath(
                                                                                    this.rootFolder,
                                                                                    ack.RemoteDirectoryPath),
                                RemoteDirectoryName = ack.RemoteDirectoryPath
                            };
                        unitOfWork.CyleVelDirectoryRepository.Create(dir);
                        createdDirectories.Add(dir);
                        // Only newly created directories are passed to the checksum creator,
                        // together with the same unit of work.
                        IocContainer.Get<IChecksumCreator>().UpdateIfNecessary(rootFolder, dir, unitOfWork);
                    }

                    var oxFile =
                        unitOfWork.CyleVelFileRepository.FindByRemoteName(
                                                                          rootFolder.LocalFolderPath,
                                                                          ack.RemoteDirectoryPath,
                                                                          ack.RemoteFileName);

                    if (oxFile == null)
                    {
                        oxFile = createdFiles.Find(f =>
                                                   f.Directory.RemoteDirectoryName ==
                                                   ack.RemoteDirectoryPath && f.FileName == ack.RemoteFileName);
                    }

                    if (oxFile == null)
                    {
                        // A new file starts with Checksum equal to AcknowledgedChecksum, so it
                        // begins in the acknowledged state.
                        oxFile =
                            new CyleVelFile
                            {
                                AcknowledgedChecksum =
                                    ack.AcknowledgedChecksum,
                                Checksum = ack.AcknowledgedChecksum,
                                Directory = dir,
                                FileName = ack.RemoteFileName
                            };

                        // When the file's full name is known, a matching entry in the temporary
                        // cache supplies ChecksumCreatedOn; without a match the value is left
                        // unset.
                        if (!string.IsNullOrEmpty(oxFile.FullName))
                        {
                            var cacheFile = DirectoryManager.Instance.SearchingTemporaryCache(oxFile.FullName);
                            if (cacheFile != null)
                                oxFile.ChecksumCreatedOn = cacheFile.ChecksumCreatedOn;
                        }

                        unitOfWork.CyleVelFileRepository.Create(oxFile);
                        createdFiles.Add(oxFile);
                    }
                    else
                    {
                        // An existing file keeps its Checksum; only the acknowledged value
                        // changes.
                        oxFile.AcknowledgedChecksum =
                            ack.AcknowledgedChecksum;
                        unitOfWork.CyleVelFileRepository.Update(oxFile);
                    }

                    // Errors are cleared by local directory name once per entry, for new and
                    // existing files alike.
                    IocContainer.Get<IErrorManager>().ClearErrors(dir.DirectoryName);
                }
                // Called even when AcknowledgeData is empty.
                unitOfWork.SaveChanges();
            }

            return new List<IRequest>();
        }

        #endregion

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        /// <summary>
        /// Shows the first entry's remote directory, or the default type name when there are no
        /// entries.
        /// </summary>
        public override string ToString()
        {
            if (AcknowledgeData != null && AcknowledgeData.Length > 0)
            {
                return AcknowledgeData[0].RemoteDirectoryPath;
            }

            return base.ToString();
        }

        /// <summary>
        /// One acknowledged file: its remote folder, its remote name and the checksum the remote
        /// side confirmed.
        /// </summary>
        public class AcknowledgeFileCreatedData
        {
            #region Public Properties

            public string RemoteDirectoryPath { get; set; }

            public string RemoteFileName { get; set; }

            public string AcknowledgedChecksum { get; set; }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// Joins folder and name with a slash; for example, folder docs and name a.txt give
            /// docs/a.txt.
            /// </summary>
            public override string ToString()
            {
                return this.RemoteDirectoryPath + "/" + this.RemoteFileName;
            }

            #endregion
        }

        #endregion
    }
}
