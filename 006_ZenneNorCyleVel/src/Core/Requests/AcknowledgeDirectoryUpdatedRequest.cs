using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class AcknowledgeDirectoryUpdatedRequest : IRequest
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AcknowledgeDirectoryUpdatedRequest" /> class.
        /// </summary>
        /// <param name="oldRemoteDirectoryPath">The old remote directory path.</param>
        /// <param name="newRemoteDirectoryPathstring">The new remote directory pathstring.</param>
        /// <param name="acknowledgedChecksum">The acknowledged checksum.</param>
        public AcknowledgeDirectoryUpdatedRequest(FolderMapping rootFolder, String oldRemoteDirectoryPath,
                                                  String newRemoteDirectoryPathstring, String acknowledgedChecksum)
        {
            RootFolder = rootFolder;
            OldRemoteDirectoryPath = oldRemoteDirectoryPath;
            NewRemoteDirectoryPath = newRemoteDirectoryPathstring;
            AcknowledgedChecksum = acknowledgedChecksum;
        }

        /// <summary>
        ///     Gets the old remote directory path.
        /// </summary>
        /// <value>The old remote directory path.</value>
        public String OldRemoteDirectoryPath { get; private set; }

        /// <summary>
        ///     Gets the new remote directory path.
        /// </summary>
        /// <value>The new remote directory path.</value>
        public String NewRemoteDirectoryPath { get; private set; }

        /// <summary>
        ///     Gets the acknowledged checksum.
        /// </summary>
        /// <value>The acknowledged checksum.</value>
        public String AcknowledgedChecksum { get; private set; }

        public FolderMapping RootFolder { get; private set; }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public IList<IRequest> Execute()
        {
            // It is not an error if we receive directory ids that are not known by the client.
            // This can be the case if the user undid some changes right after they have been 
            // registered but before the communication server has picked them up.
            using (var uow = IocContainer.Get<IUnitOfWork>())
            {
                CyleVelDirectory directory = null;

                // Named this way for readability.
                var oldDirectory = uow.CyleVelDirectoryRepository.FindByRemoteName(RootFolder.LocalFolderPath,
                                                                            OldRemoteDirectoryPath);
                var newDirectory = uow.CyleVelDirectoryRepository.FindByRemoteName(RootFolder.LocalFolderPath,
                                                                            NewRemoteDirectoryPath);

                directory = oldDirectory;
                var directoryNameHasChanged = false;

                if (OldRemoteDirectoryPath != NewRemoteDirectoryPath && newDirectory != null)
                {
                    directory = newDirectory;
                    directoryNameHasChanged = true;
                }

                if (directory != null)
                {
                    // We must not need to update the checksum of the directory 
                    // as the request will take care for us.
                    directory.AcknowledgedChecksum = AcknowledgedChecksum;

                    // Updating remote directory and file names seems to be stupid. However
                    // it is required to not produce endless loops of move operations. Whenever
                    // the directory is rescanned it would usually be flagged as renamed as the
                    // remote path is not changed inside the database. That typically causes a 
                    // second move request to be issued.
                    // FYI: The RemotePath must be updated AFTER the LocalPath has been updated.
                    // We update the remote paths for sure as the request could have been directly
                    // caused by a verification run on a changed directory. In that case it would 
                    // thus be also necessary to update the checksum.
                    directory.RemoteDirectoryName = NewRemoteDirectoryPath;
                    directory.DirectoryName = DirectoryManager.Instance.RemotePathToLocalPath(RootFolder, NewRemoteDirectoryPath);
                    uow.CyleVelDirectoryRepository.Update(directory);
                }
                else
                {
                    return new List<IRequest>();
                }

                // Remove existing known old remote directory name in any way.
                if (directoryNameHasChanged)
                {
                    uow.CyleVelDirectoryRepository.Delete(oldDirectory);
                }

                uow.SaveChanges("Execute");
            }

            return new List<IRequest>();
        }

        public bool Optimized { get; set; }
    }
}
