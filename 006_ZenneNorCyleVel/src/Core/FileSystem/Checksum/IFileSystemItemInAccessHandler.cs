/*
 * Contract that records files and directories as not accessible, with add, query and clear methods
 * for each kind and an ItemAccessibleAgain event.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public interface IFileSystemItemInAccessHandler
    {
        event EventHandler ItemAccessibleAgain;

        bool IsNotAccessibleExecption(Exception exception);

        /// <summary>
        /// wasInAccessBefore is an out parameter, so every implementation must assign it before
        /// returning.
        /// </summary>
        bool IsFileStillInAccess(string fullFileName, out bool wasInAccessBefore);

        IEnumerable<string> GetNotAccessibleFiles();

        IEnumerable<string> GetNotAccessibleDirectories();

        bool IsDirectoryStillInAccess(string fullPath, out bool wasInAccessBefore);

        void AddNotAccessibleFiles(params string[] files);

        void AddNotAccessibleFiles(params FileDescription[] files);

        /// <summary>
        /// Its signature matches ChecksumCreatorEventHandler, so it can be subscribed directly to
        /// that delegate type.
        /// </summary>
        void AddNotAccessibleFiles(object sender, ChecksumCreatorEventArgs e);

        void AddNotAccessibleDirectories(params string[] directories);

        void AddNotAccessibleDirectories(params DirectoryDescription[] directories);

        void ClearNotAccessibleDirectories();

        void ClearNotAccesibleFiles();
    }
}
