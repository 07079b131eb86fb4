using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public interface IFilesystemItemStateHandler
    {
        bool HasFileStateChanged(string fullFileName);

        bool HasDirectoryStateChanged(string fullPath);

        void AddFileState(string fullFileName);

        void AddDirectoryState(string fullPath);

        IEnumerable<string> GetWatchedFiles();

        IEnumerable<string> GetWatchedDirectories();
    }
}
