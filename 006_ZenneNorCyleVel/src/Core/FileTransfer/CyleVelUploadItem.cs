using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// One file to upload: the local file below the root folder that the server asked for, and how
    /// much of it has already been sent.
    /// </summary>
    public class CyleVelUploadItem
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
        /// The checksum of the local file the server expects.
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// The number of bytes already on the server.
        /// </summary>
        public long Offset { get; set; }

        /// <summary>
        /// The total length of the file.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// True when the file has to be sent in one request.
        /// </summary>
        public bool? NoChunks { get; set; }

        /// <summary>
        /// True when the upload replaces a known version, which is then sent along.
        /// </summary>
        public bool VersionNecessary { get; set; }
    }
}
