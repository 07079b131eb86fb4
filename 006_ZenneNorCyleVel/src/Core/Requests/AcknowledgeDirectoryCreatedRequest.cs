using System.Collections.Generic;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class AcknowledgeDirectoryCreatedRequest : IRequest
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AcknowledgeDirectoryCreatedRequest" /> class.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        public AcknowledgeDirectoryCreatedRequest(FolderMapping rootFolder, AcknowledgeDirectoryCreatedData[] acknowledgeData)
        {
            RootFolder = rootFolder;
            AcknowledgeData = acknowledgeData;
        }

        /// <summary>
        ///     Gets the acknowledge data.
        /// </summary>
        /// <value>The acknowledge data.</value>
        public AcknowledgeDirectoryCreatedData[] AcknowledgeData { get; private set; }

        public FolderMapping RootFolder { get; private set; }

        /// <summary>
        ///     Executes this instance.
        /// </summary>
        /// <returns></returns>
        public IList<IRequest> Execute()
        {
            // If a directory is acknowledged that is not known by the client it is simply created 
            // with an acknowledgement and the checksum. This process is flawed as the client does
            // not know if the directories structure is correct, e.g. files can have been ommited
            // due to local erros. Each checksum is initially as dirty that each directory contains
            // is checksummed again inside the verification step. Although the initial checksum is
            // false.
            using (var uow = IocContainer.Get<IUnitOfWork>())
            {
                foreach (var acknowledgeData in AcknowledgeData)
                {
                    var directory = uow.CyleVelDirectoryRepository.FindByRemoteName(RootFolder.LocalFolderPath,
                                                                            acknowledgeData.RemoteDirectoryPath);

                    if (directory == null)
                    {
                        directory = new CyleVelDirectory
                                        {
                                            Checksum = acknowledgeData.AcknowledgedChecksum,
                                            AcknowledgedChecksum = acknowledgeData.AcknowledgedChecksum,
                                            DirectoryName =
                                                DirectoryManager.Instance.RemotePathToLocalPath(RootFolder,
                                                                                                acknowledgeData.
                                                                                                    RemoteDirectoryPath),
                                            RemoteDirectoryName = acknowledgeData.RemoteDirectoryPath
                                        };
                        uow.CyleVelDirectoryRepository.Create(directory, "Execute");
                    }
                    else
                    {
                        directory.AcknowledgedChecksum = acknowledgeData.AcknowledgedChecksum;
                        uow.CyleVelDirectoryRepository.Update(directory);
                    }

                    IocContainer.Get<IErrorManager>().ClearErrors(directory.DirectoryName);
                    Logger.Verbose("Acknowledged directory {0} with checksum {1} on time {2}",
                                   directory.DirectoryName, acknowledgeData.AcknowledgedChecksum, directory.ChecksumCreatedOn);
                }

                uow.SaveChanges("Execute");
            }

            return new List<IRequest>();
        }

        public class AcknowledgeDirectoryCreatedData
        {
            public string RemoteDirectoryPath { get; set; }

            public string AcknowledgedChecksum { get; set; }
        }

        public bool Optimized { get; set; }
    }
}
