/*
 * Contract that classifies files and directories as IgnoreState values and returns matching
 * patterns for each root FolderMapping. It also has two preparation hooks, one per sync and one
 * per sync cycle.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions
{
    public interface IIgnoreDefinition
    {
        void PrepareSync();

        void PrepareSyncCycle();

        /// <summary>
        /// Unlike the pattern getters, the state checks take no root FolderMapping.
        /// </summary>
        IgnoreState IsFileIgnored(string fileName);

        FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName);

        IgnoreState IsDirectoryIgnored(string path);

        DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path);

        IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder);

        IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder);
    }
}
