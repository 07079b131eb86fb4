using System;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// One file to download: the remote file, the temporary file it is written to and the place it
    /// is moved to once complete.
    /// </summary>
    public class CyleVelDownloadItem
    {
        /// <summary>
        /// The folder mapping the file belongs to.
        /// </summary>
        public FolderMapping RootFolder { get; set; }

        /// <summary>
        /// The remote directory path of the file, relative to the root folder ("/" for the root).
        /// </summary>
        public string RemoteDirectoryPath { get; set; }

        /// <summary>
        /// The file name.
        /// </summary>
        public string RemoteFileName { get; set; }

        /// <summary>
        /// The checksum of the remote file.
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// The temporary file the data is written to.
        /// </summary>
        public string TemporaryDownloadDestination { get; set; }

        /// <summary>
        /// The full local path of the finished file.
        /// </summary>
        public string FullLocalDestination { get; set; }

        /// <summary>
        /// The total length of the file.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// The number of bytes already in the temporary file when the download starts.
        /// </summary>
        public long Offset { get; set; }

        /// <summary>
        /// The number of bytes downloaded so far.
        /// </summary>
        public long DownloadedLengh { get; set; }

        /// <summary>
        /// The creation time of the remote file (UTC).
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// The modification time of the remote file (UTC).
        /// </summary>
        public DateTime? Modified { get; set; }

        /// <summary>
        /// True when the file is only simulated locally and its data is not transferred.
        /// </summary>
        public bool Virtual { get; set; }
    }
}
