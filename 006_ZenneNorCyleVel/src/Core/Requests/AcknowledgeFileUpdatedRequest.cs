/*
 * Applies a remote acknowledgement of a file update, which may also rename the file, to the local
 * database. Execute looks up the stored row under the old remote name and under the new one in the
 * same remote folder. If the old row is missing, nothing is changed or saved. Otherwise the old
 * row is either renamed and given the acknowledged checksum or, when a separate row for the new
 * name exists, that row takes the checksum and the old row is deleted.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class AcknowledgeFileUpdatedRequest : IRequest
    {
        private readonly string acknowledgedChecksum;
        private readonly string newRemoteFileName;
        private readonly string oldRemoteFileName;
        private readonly string remotePath;
        private readonly FolderMapping rootFolder;

        public AcknowledgeFileUpdatedRequest(FolderMapping rootFolder, string remotePath,
                                             string oldRemoteFileName,
                                             string newRemoteFileName,
                                             string acknowledgedChecksum)
        {
            this.rootFolder = rootFolder;
            this.remotePath = remotePath;
            this.oldRemoteFileName = oldRemoteFileName;
            this.newRemoteFileName = newRemoteFileName;
            this.acknowledgedChecksum = acknowledgedChecksum;
        }

        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                var oldCyleVelFile = unitOfWork.CyleVelFileRepository.FindByRemoteName(rootFolder.LocalFolderPath,
                                                                                       remotePath, oldRemoteFileName);
                string oldFullName = string.Empty;

                if (oldCyleVelFile != null)
                {
                    oldFullName = oldCyleVelFile.FullName;
                }

                var newCyleVelFile = unitOfWork.CyleVelFileRepository.FindByRemoteName(rootFolder.LocalFolderPath,
                                                                                       remotePath, newRemoteFileName);


                // Example: old name a.txt, new name b.txt. If a b.txt row exists, it keeps its
                // identity and the a.txt row is deleted; if not, the a.txt row becomes b.txt.
                if (oldCyleVelFile != null)
                {
                    // When the old and new names are equal, both lookups return rows with the same
                    // full name, so the else branch only refreshes the checksum.
                    if (newCyleVelFile != null && newCyleVelFile.FullName != oldCyleVelFile.FullName)
                    {
                        newCyleVelFile.AcknowledgedChecksum = acknowledgedChecksum;
                        unitOfWork.CyleVelFileRepository.Update(newCyleVelFile);
                        unitOfWork.CyleVelFileRepository.Delete(oldCyleVelFile);
                    }
                    else
                    {
                        oldCyleVelFile.FileName = newRemoteFileName;
                        oldCyleVelFile.AcknowledgedChecksum = acknowledgedChecksum;
                        unitOfWork.CyleVelFileRepository.Update(oldCyleVelFile);
                    }

                    // Saving sits inside the branch, so a missing old row leaves the unit of work
                    // without a commit.
                    unitOfWork.SaveChanges();
                }
            }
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
