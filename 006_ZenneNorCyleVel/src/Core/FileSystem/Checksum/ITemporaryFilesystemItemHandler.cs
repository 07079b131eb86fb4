/*
 * Contract over file and directory strings: add, remove and contains calls return bool, and
 * RemoveAll and enumerators cover each kind.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public interface ITemporaryFilesystemItemHandler
    {
        bool AddFile(string file);

        bool RemoveFile(string file);

        bool AddDirectory(string directory);

        bool RemoveDirectory(string directory);

        void RemoveAll();

        bool ContainsFile(string file);

        bool ContainsDirectory(string directory);

        IEnumerable<string> GetAllFiles();

        IEnumerable<string> GetAllDirectories();
    }
}
