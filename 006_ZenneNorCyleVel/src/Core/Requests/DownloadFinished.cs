/*
 * Records completed downloads in the local database and stamps the downloaded files with their
 * remote timestamps. Execute handles each item in turn within one unit of work. It finds or
 * creates the directory row, finds or creates the file row in that directory, and sets both
 * checksums and the checksum time. For virtual files it also resets the directory's checksum time.
 * It then copies the creation and modification times onto the local file when a destination path
 * is known, and all rows are saved together after the loop.
 */
using System;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class DownloadFinished : IRequest
    {
        public CyleVelDownloadItem[] Downloads { get; private set; }

        public DownloadFinished(params CyleVelDownloadItem[] downloads)
        {
            this.Downloads = downloads;
        }

        #region Implementation of IRequest

        /// <summary>
        /// creates both - Directory and a File
        /// </summary>
        /// <returns></returns>
        public IList<IRequest> Execute()
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // Directories created in this batch; the lookup falls back to them so that several
                // files in one new folder share one row.
                var createdDirectories = new List<CyleVelDirectory>();

                foreach (var downloadItem in this.Downloads)
                {
                    var rootFolder = downloadItem.RootFolder;
                    var remoteDirectoryPath = downloadItem.RemoteDirectoryPath;
                    var remoteFilename = downloadItem.RemoteFileName;
                    var checksum = downloadItem.Checksum;
                    // ChecksumCreatedOn is set 100 ms past the remote modification time, so
                    // 10:00:00.000 becomes 10:00:00.100; without a remote time the current UTC
                    // time is used.
                    var lastModified = downloadItem.Modified.HasValue ? downloadItem.Modified.Value.AddMilliseconds(100.0D) : DateTime.UtcNow;
                    var virtualFile = downloadItem.Virtual;

                    var dir = unitOfWork.CyleVelDirectoryRepository.FindByRemoteName(rootFolder.LocalFolderPath,
                                                                                     remoteDirectoryPath);

                    if (dir == null)
                    {
                        dir = createdDirectories.Find(d => d.RemoteDirectoryName == remoteDirectoryPath);
                    }

                    if (dir == null)
                    {
                        dir = new CyleVelDirectory
                              {
                                  DirectoryName =
                                      DirectoryManager.Instance.RemotePathToLocalPath(rootFolder,
                                                                                      remoteDirectoryPath),
                                  RemoteDirectoryName = remoteDirectoryPath
                              };

                        unitOfWork.CyleVelDirectoryRepository.Create(dir);
                        createdDirectories.Add(dir);
                    }

                    // True when the directory was created in this batch, including by an earlier
                    // item. Such a directory is persisted by its Create call, so it is not also
                    // updated below.
                    var createDirectory =
                        createdDirectories.Find(d => d.RemoteDirectoryName == remoteDirectoryPath) != null;

                    // The file is looked up in the directory's loaded Files collection, not
                    // through the repository.
                    var oxFile = dir.Files != null
                                     ? dir.Files.Find(x => x.FileName == remoteFilename)
                                     : null;

                    var createFile = false;
                    if (oxFile == null)
                    {
                        oxFile = new CyleVelFile { Directory = dir, FileName = remoteFilename };
                        createFile = true;
                    }

                    // Downloaded content is treated as acknowledged, so both checksums get the
                    // remote value.
                    oxFile.AcknowledgedChecksum = checksum;
                    oxFile.Checksum = checksum;
                    oxFile.ChecksumCreatedOn = lastModified;
                    oxFile.Virtual = virtualFile;

                    // For a virtual file, the directory's checksum time is reset to
                    // DateTime.MinValue.
                    if (oxFile.Virtual)
                    {
                        oxFile.Directory.ChecksumCreatedOn = DateTime.MinValue;
                        if (!createDirectory)
                        {
                            unitOfWork.CyleVelDirectoryRepository.Update(oxFile.Directory);
                        }
                    }

                    // New rows are created and existing ones updated.
                    if (createFile)
                    {
                        unitOfWork.CyleVelFileRepository.Create(oxFile);
                    }
                    else
                    {
                        unitOfWork.CyleVelFileRepository.Update(oxFile);
                    }

                    // Timestamps are written to disk before SaveChanges, so an exception thrown
                    // here skips the commit for the whole batch.
                    if (!string.IsNullOrEmpty(downloadItem.FullLocalDestination))
                    {
                        if (downloadItem.Created.HasValue)
                        {
                            File.SetCreationTimeUtc(downloadItem.FullLocalDestination,
                                                    downloadItem.Created.Value);
                        }

                        if (downloadItem.Modified.HasValue)
                        {
                            // The file's write time is the exact remote time, while the stored
                            // ChecksumCreatedOn is 100 ms later.
                            File.SetLastWriteTimeUtc(downloadItem.FullLocalDestination,
                                                     downloadItem.Modified.Value);
                        }
                    }
                }
                unitOfWork.SaveChanges();
            }

            return new List<IRequest>();
        }

        public FolderMapping RootFolder
        {
            // Root folder of the first item, or null when there are no items.
            get => Downloads.Length > 0 ? Downloads[0].RootFolder : null;
        }

        #endregion

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        #endregion

        /// <summary>
        /// A single item gives its local path plus file name; otherwise only the count is shown,
        /// for example "Download finished for 3 Files".
        /// </summary>
        public override string ToString()
        {
            if (Downloads.Length == 1)
            {
                var localPath = DirectoryManager.Instance.RemotePathToLocalPath(Downloads[0].RootFolder,
                                                                                  Downloads[0].RemoteDirectoryPath);

                return string.Format("Download finished for File {0}{1}",
                                     localPath,
                                     Downloads[0].RemoteFileName);
            }

            return string.Format("Download finished for {0} Files", Downloads.Length);
        }
    }
}
