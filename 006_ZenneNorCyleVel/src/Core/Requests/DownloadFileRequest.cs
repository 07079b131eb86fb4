/*
 * Describes one remote file to download and hands it to the download manager when executed. The
 * data lives in a DownloadFileData object, which the longer constructor builds from its arguments.
 * The properties expose parts of that object, and Progress is derived once from offset and length
 * at construction. Execute copies the data into a download item, checks whether the local target
 * path is simulated, marks the item as virtual if so and may record a simulated error. It returns
 * whatever requests the download manager produces.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.SimulateDefinitions;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class DownloadFileRequest : IRequest
    {
        #region Fields

        private readonly FolderMapping rootFolder;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Convenience overload that packs its arguments into a DownloadFileData and passes it on.
        /// </summary>
        public DownloadFileRequest(FolderMapping rootFolder, string remoteDirectoryPath,
                                   string remoteFilename,
                                   string checksum, long length,
                                   long offset,
                                   DateTime? created, DateTime? modified)
            : this(rootFolder, new DownloadFileData
                               {
                                   RemoteDirectoryPath = remoteDirectoryPath,
                                   RemoteFilename = remoteFilename,
                                   Checksum = checksum,
                                   Length = length,
                                   Offset = offset,
                                   Created = created,
                                   Modified = modified
                               })
        {
        }

        public DownloadFileRequest(FolderMapping rootFolder, DownloadFileData downloadFileData)
        {
            this.rootFolder = rootFolder;
            this.DownloadData = downloadFileData;

            // Percentage already downloaded, computed in float and rounded away from zero: offset
            // 1 of length 8 gives 12.5, shown as 13, and offset 512 of 2048 gives 25. A zero
            // length skips the division and leaves Progress at 0.
            if (downloadFileData.Length != 0)
                this.Progress = Math.Round(downloadFileData.Offset / (float) downloadFileData.Length * 100,
                                           MidpointRounding.AwayFromZero);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Settable, but Progress is not recomputed when it changes.
        /// </summary>
        public DownloadFileData DownloadData { get; set; }

        public double Progress { get; set; }

        public string RemoteDirectoryPath
        {
            get { return this.DownloadData.RemoteDirectoryPath; }
        }

        public string RemoteFilename
        {
            get { return this.DownloadData.RemoteFilename; }
        }

        public long Length
        {
            get { return this.DownloadData.Length; }
        }

        public long Offset
        {
            get { return this.DownloadData.Offset; }
        }

        #endregion
        #region Implementation of IRequest

        public FolderMapping RootFolder
        {
            get { return rootFolder; }
        }

        public IList<IRequest> Execute()
        {
            var downloadManager = IocContainer.Get<IDownloadManager>();
            // The item carries the same remote location, checksum, size, offset and timestamps as
            // DownloadData, plus the root folder.
            var item = new CyleVelDownloadItem
                       {
                           RootFolder = this.rootFolder,
                           RemoteDirectoryPath = this.RemoteDirectoryPath,
                           RemoteFileName = this.RemoteFilename,
                           Checksum = this.DownloadData.Checksum,
                           Length = this.DownloadData.Length,
                           Offset = this.DownloadData.Offset,
                           Created = this.DownloadData.Created,
                           Modified = this.DownloadData.Modified
                       };

            // The simulate check works on local paths, so the remote folder is mapped under the
            // root folder first.
            var localFolder =
                            DirectoryManager.Instance.RemotePathToLocalPath(rootFolder,
                                                                                            RemoteDirectoryPath);
            // Plain concatenation, with no separator added between folder and file name.
            var localPath = localFolder + RemoteFilename;


            var simulateResult = IocContainer.Get<ISimulateDefinitionSet>().IsFileSimulated(localPath);
            // A null result, or one that is not simulated, leaves the item unchanged.
            if (simulateResult != null && simulateResult.IsSimulated)
            {
                // A simulated file is still passed to the download manager, flagged as virtual.
                item.Virtual = true;
                // The error wraps the simulate message with a fixed code appended, and names the
                // local folder and the remote file name.
                if (simulateResult.RaiseError)
                {
                    IocContainer.Get<IErrorManager>().AddError(
                                                               new LocalExceptionSynchronizationError(
                                                                                                      rootFolder,
                                                                                                      new
                                                                                                          CyleVelSimulateException
                                                                                                          (simulateResult.
                                                                                                               Message +
                                                                                                           " (PTL-0001)"),
                                                                                                      localFolder,
                                                                                                      DownloadData
                                                                                                          .RemoteFilename,
                                                                                                      "client"), true);
                }
            }

            // The follow-up requests are whatever the download manager returns.
            return downloadManager.DownloadFile(item);
        }

        #endregion

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        #endregion

        /// <summary>
        /// Example: folder /docs, file a.txt, length 2048 bytes and progress 25 give "Downloading
        /// file /docs/a.txt [2] 25%". The size is in whole kilobytes by integer division.
        /// </summary>
        public override string ToString()
        {
            return "Downloading file " + (RemoteDirectoryPath.EndsWith("/")
                                              ? RemoteDirectoryPath
                                              : string.Format("{0}/", RemoteDirectoryPath)) +
                   RemoteFilename + " [" + DownloadData.Length / 1024 + "] " + Progress + "%";
        }

        /// <summary>
        /// Plain data holder; Offset and Length feed the progress ratio, while Created and Modified
        /// are optional.
        /// </summary>
        public class DownloadFileData
        {
            #region Public Properties

            public string RemoteDirectoryPath { get; set; }

            public string RemoteFilename { get; set; }

            public string Checksum { get; set; }

            public long Length { get; set; }

            public long Offset { get; set; }

            public DateTime? Created { get; set; }

            public DateTime? Modified { get; set; }

            #endregion
        }
    }
}
