/*
 * Wraps one file upload as a queued request: the nested data object holds the remote location,
 * checksum, offset, length and chunking flags. The constructors set an initial progress percentage
 * from how far into the file the offset is. Execute copies the data into an upload item and passes
 * it to the upload manager resolved from the IoC container, returning whatever requests that call
 * produces. Progress has a public setter for updates from outside, and ToString reports it.
 */
using System;
using System.Collections.Generic;

using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.IoC;


namespace ZenneNor.CyleVel.Core.Requests {
    public class UploadFileRequest : IRequest
    {
        public class UploadFileData
        {
            public string Checksum { get; set; }
            /// <summary>
            /// Joins directory and filename with exactly one "/": "docs" and "a.txt" give
            /// "docs/a.txt", as does "docs/". RemoteDirectoryPath must be set before this is read,
            /// since EndsWith is called on it.
            /// </summary>
            public string FullFileName
            {
                get
                {
                    if (RemoteDirectoryPath.EndsWith("/") == true)
                        return (RemoteDirectoryPath + RemoteFilename);
                    else
                        return (RemoteDirectoryPath + "/" + RemoteFilename);
                }
            }
            public long Length { get; set; }
            public long Offset { get; set; }
            public string RemoteDirectoryPath { get; set; }
            public string RemoteFilename { get; set; }
            public bool? NoChunks { get; set; }
            public bool VersionNecessary { get; set; }
        }

        private readonly FolderMapping rootFolder;

        private double progress;

        /// <summary>
        /// Packs the separate arguments into an UploadFileData and hands it to the other
        /// constructor, so both paths share one initialisation.
        /// </summary>
        public UploadFileRequest(FolderMapping rootFolder, string remoteDirectoryPath, string remoteFilename, string checksum, long offset, long length, bool? noChunks, bool versionNecessary)
            : this(rootFolder, new UploadFileData()
            {
                RemoteDirectoryPath = remoteDirectoryPath,
                RemoteFilename = remoteFilename,
                Checksum = checksum,
                Offset = offset,
                Length = length,
                NoChunks = noChunks,
                VersionNecessary = versionNecessary
            })
        {
        }

        public UploadFileRequest(FolderMapping rootFolder, UploadFileData uploadFileData)
        {
            this.rootFolder = rootFolder;
            UploadData = uploadFileData;

            // Starting percentage: offset 250 of length 1000 gives 25. Offset 0 rounds to 0 and is
            // raised to the 0.01 floor. A length of 0 or less skips the division entirely and also
            // yields 0.01.
            this.progress = UploadData.Length > 0 ? Math.Max(Math.Round((float)UploadData.Offset / (float)UploadData.Length * 100f, MidpointRounding.AwayFromZero), 0.01) : 0.01;
        }

        public UploadFileData UploadData { get; private set; }

        public double Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                this.progress = value;
            }
        }

        public string RemoteDirectoryPath
        {
            get
            {
                return UploadData.RemoteDirectoryPath;
            }
        }

        public string RemoteFilename
        {
            get
            {
                return UploadData.RemoteFilename;
            }
        }

        public long Length
        {
            get
            {
                return UploadData.Length;
            }
        }

        public long Offset
        {
            get
            {
                return UploadData.Offset;
            }
        }

        public FolderMapping RootFolder
        {
            get
            {
                return rootFolder;
            }
        }

        public IList<IRequest> Execute()
        {
            CyleVelUploadItem uploadItem = new CyleVelUploadItem (){
                RootFolder = this.rootFolder,
                RemoteDirectoryPath = this.RemoteDirectoryPath,
                RemoteFileName = this.RemoteFilename,
                Checksum = this.UploadData.Checksum,
                Offset = this.UploadData.Offset,
                Length = this.UploadData.Length,
                NoChunks = this.UploadData.NoChunks,
                VersionNecessary = this.UploadData.VersionNecessary
            };

            // The list from the upload manager is returned unchanged to the caller.
            return IocContainer.Get<IUploadManager>().Upload (uploadItem);
        }

        public bool Optimized { get; set; }

        public override string ToString()
        {
            string tempPath = RemoteDirectoryPath;
            if (tempPath.EndsWith("\\") == false)
                tempPath += "\\";
            // Produces text such as "Uploading file docs/a.txt - 25%".
            return string.Format("Uploading file {0} - {1}%", string.IsNullOrEmpty(UploadData.FullFileName) ? tempPath + RemoteFilename : UploadData.FullFileName, this.progress);
        }
    }
}
