using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     Defines a request that cause the server to reset the currently know checksum of the directories
    /// </summary>
    public class ResetChecksumRequest : IRequest
    {
        private readonly string remotePath;

        private readonly FolderMapping rootFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetChecksumRequest"/> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        public ResetChecksumRequest(FolderMapping rootFolder)
        {
            this.rootFolder = rootFolder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetChecksumRequest"/> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="remotePath">The directory to reset the path from.</param>
        public ResetChecksumRequest(FolderMapping rootFolder, string remotePath)
        {
            this.rootFolder = rootFolder;
            this.remotePath = remotePath;
        }

        private void ResetPathByRemoteName(string resetPath)
        {
            using (var uow = IocContainer.Get<IUnitOfWork>())
            {
                var resetRoot = uow.CyleVelDirectoryRepository.FindByRemoteName(rootFolder.LocalFolderPath, resetPath);

                // Do not reset the checksum for the virtual folder.
                if (resetRoot != null && !resetRoot.Virtual)
                {
                    Logger.Info("Resetting checksum for directory {0} as claimed by the server.", resetPath);
                    resetRoot.Checksum = string.Empty;
                    resetRoot.AcknowledgedChecksum = string.Empty;
                    resetRoot.ChecksumCreatedOn = System.DateTime.MinValue;

                    // Reset the checksum of all files too. This is require as it is not enough to reset 
                    // the files checksum only. During the scanning process already discovered directories
                    // could otherwise be skipped through the checksum comparison. Thus the single files
                    // need to be checksummed again too.
                    foreach (var file in resetRoot.Files)
                    {
                        // Do not reset the checksum for the virtual file.
                        if (!file.Virtual)
                        {
                            Logger.Info("Resetting checksum for  file {0} in directory {1} as claimed by the server.",
                                        file.FileName, resetPath);
                            file.Checksum = string.Empty;
                            file.AcknowledgedChecksum = string.Empty;
                            file.ChecksumCreatedOn = System.DateTime.MinValue;
                            uow.CyleVelFileRepository.Update(file);
                        }
                    }

                    uow.CyleVelDirectoryRepository.Update(resetRoot);
                    uow.SaveChanges("ResetPathByRemoteName");
                }
                else
                {
                    Logger.Error("Directory {0} marked for resetting not known by the client", resetPath);
                }
            }
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public IList<IRequest> Execute()
        {
            if (!string.IsNullOrEmpty(remotePath))
            {
                ResetPathByRemoteName(remotePath);
            }
            else
            {
                Logger.Info("Resetting every single known checksum as claimed by the server.", remotePath);
                var dirs = IocContainer.Get<ICyleVelDirectoryRepository>().GetAll();

                foreach (var dir in dirs)
                {
                    ResetPathByRemoteName(dir.RemoteDirectoryName);
                }
            }

            return null;
        }

        public FolderMapping RootFolder
        {
            get { return rootFolder; }
        }

        public bool Optimized { get; set; }
    }
}
