/*
 * Reports an error the server returned for a file and, when quarantine is requested, first records
 * the file in quarantine in the local database. Execute maps the remote path to a local one and,
 * for quarantine, stores a quarantine item, drops the file record and flags the directory
 * checksum. It then hands a RemoteSynchronizationError to the error manager and returns an empty
 * list.
 */
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class ErrorRequest : IRequest
    {
        private readonly Public.Ajax.Common.OXError error;
        private readonly IErrorManager errorManager;
        private readonly string fileName;
        private readonly bool quarantine;
        private readonly string remotePath;
        private readonly FolderMapping rootFolder;
        private readonly bool stop;

        public ErrorRequest(FolderMapping rootFolder, string remotePath, string fileName, Public.Ajax.Common.OXError error, bool quarantine, bool stop)
        {
            this.remotePath = remotePath;
            this.fileName = fileName;
            this.error = error;
            this.quarantine = quarantine;
            this.stop = stop;
            this.rootFolder = rootFolder;
            // The error manager is resolved once at construction, not at each Execute.
            errorManager = IocContainer.Get<IErrorManager>();
        }

        public Public.Ajax.Common.OXError OxError => error;

        public IList<IRequest> Execute()
        {
            var localPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, remotePath);
            // The mail flag ends up true whether or not quarantine is set, while stop is passed
            // through as given.
            var sendErrorMail = true;
            if (quarantine)
            {
                sendErrorMail = true;
                // All quarantine changes are committed together by the single SaveChanges at the
                // end of this block.
                using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    // Remmember that this file is in quarantine, because something was wrong with it.
                    CyleVelQuarantineItem quarantineItem = new CyleVelQuarantineItem
                    {
                        Directory = localPath,
                        FileName = this.fileName,
                        CreatedOn = DateTime.Now,
                        CreatedBy = "backend",
                        Description = error.GetErrorMessage()
                    };
                    unitOfWork.CyleVelQuarantineItemRepository.Create(quarantineItem);

                    // Remove the file entry, so it is treated as a new item.
                    string fileName = Path.Combine(localPath, this.fileName);
                    var currentFile = unitOfWork.CyleVelFileRepository.FindByFullName(fileName);
                    if (currentFile != null)
                    {
                        unitOfWork.CyleVelFileRepository.Delete(currentFile);
                    }

                    // Set the checksum for this directory.
                    var currentDirectory = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(rootFolder.LocalFolderPath, remotePath);
                    if (currentDirectory != null) {
                        // A MinValue ChecksumCreatedOn marks the directory checksum for
                        // recreation; when there is no directory record, this step is skipped.
                        currentDirectory.ChecksumCreatedOn = DateTime.MinValue;
                        unitOfWork.CyleVelDirectoryRepository.Update(currentDirectory);
                    }

                    unitOfWork.SaveChanges("Execute");
                }
            }
            // The error is attributed to backend and carries the local path and the original file
            // name; the returned list is always empty.
            var serverError = new RemoteSynchronizationError(rootFolder, error, localPath, fileName, "backend");
            errorManager.AddError(serverError, sendErrorMail, stop);
            return new List<IRequest>();
        }

        public FolderMapping RootFolder
        {
            get { return rootFolder; }
        }

        /// <summary>
        ///     Gets or sets if this request was optimized.
        /// </summary>
        public bool Optimized { get; set; }


    }
}
