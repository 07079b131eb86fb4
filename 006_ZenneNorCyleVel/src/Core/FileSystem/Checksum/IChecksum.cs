/*
 * Contract for producing string checksums from bytes, files or directories through an exposed
 * HashAlgorithm. Convert turns a raw hash into the same string form.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public interface IChecksum
    {
        HashAlgorithm Algorithm { get; }

        string ChecksumFromBytes(byte[] bytes);

        string ChecksumFromFile(string file, FileAccess access = FileAccess.Read);

        /// <summary>
        /// notAccessibleOut and filteredFilesOut are ordinary list parameters, not out parameters,
        /// so the caller must supply the lists; fileFilter, getCachedChecksum and access are
        /// optional.
        /// </summary>
        string ChecksumFromDirectory(FolderMapping rootFolderMapping, string path,
            IList<FileDescription> additionalFiles, IList<FileDescription> notAccessibleOut,
            IList<FilePattern> filteredFilesOut, System.Func<FolderMapping, string, FilePattern> fileFilter = null,
            System.Func<string, string> getCachedChecksum = null, FileAccess access = FileAccess.Read);

        string ChecksumForEmptyDirectory();

        string Convert(byte[] hash);
    }
}
