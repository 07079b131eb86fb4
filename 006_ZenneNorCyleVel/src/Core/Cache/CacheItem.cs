using ZenneNor.CyleVel.Core.FileSystem;
using System;
using System.Collections.Concurrent;

namespace ZenneNor.CyleVel.Core.Cache
{
    public class CacheItem
    {
        public CacheItem(FolderMapping rootFolder)
        {
            this.RootFolder = rootFolder;
        }

        public FolderMapping RootFolder { get; set; }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public CacheState State { get; set; }

        public long Length { get; set; }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public double Progress { get; set; }

        public override string ToString()
        {
            return Path + FileName;
        }
    }
}
