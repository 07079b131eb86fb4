/*
 * Stand-in for ZetaLongPaths' ZlpFileInfo, ZlpDirectoryInfo and ZlpFileOrDirectoryInfo (not served
 * by NuGet): the members the client calls, handing the work to System.IO.
 */
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    /// <summary>
    /// A file (or any file system item, for its attributes).
    /// </summary>
    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        /// <summary>
        /// The full path of the item.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// The attributes of the item, read now; a directory has FileAttributes.Directory.
        /// </summary>
        /// <exception cref="FileNotFoundException">The item does not exist.</exception>
        public Native.FileAttributes Attributes
        {
            get { return (Native.FileAttributes)File.GetAttributes(FullName); }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public void Delete()
        {
            File.Delete(FullName);
        }
    }

    /// <summary>
    /// A directory.
    /// </summary>
    public class ZlpDirectoryInfo
    {
        private readonly string fullName;

        public ZlpDirectoryInfo(string path)
        {
            fullName = Path.GetFullPath(path);
        }

        /// <summary>
        /// The files directly in the directory.
        /// </summary>
        /// <exception cref="DirectoryNotFoundException">The directory does not exist.</exception>
        public ZlpFileInfo[] GetFiles()
        {
            return Directory.GetFiles(fullName).Select(f => new ZlpFileInfo(f)).ToArray();
        }
    }

    /// <summary>
    /// A path that may name a file or a directory.
    /// </summary>
    public class ZlpFileOrDirectoryInfo
    {
        private readonly string path;

        public ZlpFileOrDirectoryInfo(string fullPath)
        {
            path = fullPath;
        }

        /// <summary>
        /// The item seen as a file, e.g. to read its attributes.
        /// </summary>
        public ZlpFileInfo File
        {
            get { return new ZlpFileInfo(path); }
        }
    }
}
