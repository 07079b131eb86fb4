/*
 * Quarantine entries are loaded once per sync into an in-memory list, and every other member reads
 * only that snapshot. The file and directory checks share one lookup that compares exact full
 * paths. The pattern getters repeat that lookup and turn a match into an exact pattern whose path
 * is mapped from local to remote form through DirectoryManager. The bulk getters filter the
 * snapshot by root folder and tell folders from files by whether FileName is empty. PrepareSync
 * must run first; before it, the list is empty and nothing is reported as ignored.
 */
using System;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions
{
    /// <summary>
    /// The quarantine ignore definition.
    /// </summary>
    internal class QuarantineIgnoreDefinition : IIgnoreDefinition
    {
        /// <summary>
        /// Starts empty rather than null, so calls made before PrepareSync return NotIgnored or no
        /// patterns instead of throwing.
        /// </summary>
        private List<CyleVelQuarantineItem> items = new List<CyleVelQuarantineItem>();

        /// <summary>
        /// The check for quarantine.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="IgnoreState"/>.
        /// </returns>
        private IgnoreState CheckForQuarantine(string item)
        {
            // The lookup is a linear scan using ordinal, case-sensitive string equality, so a path
            // that differs only in letter case or separators does not match.
            if (this.items.Find(i => i.FullFileName == item) != null)
            {
                return IgnoreState.Ignored;
            }

            return IgnoreState.NotIgnored;
        }

        #region IIgnoreDefinition Members

        /// <summary>
        /// The prepare sync.
        /// </summary>
        public void PrepareSync()
        {
            // The whole list is replaced, so entries removed from the repository stop being
            // ignored at the next sync; the List constructor copies the results into a list this
            // class owns.
            this.items = new List<CyleVelQuarantineItem>(IocContainer.Get<ICyleVelQuarantineItemRepository>().GetAll());
        }

        /// <summary>
        /// The prepare sync cycle.
        /// </summary>
        public void PrepareSyncCycle()
        {
        }

        /// <summary>
        /// The is file ignored.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <returns>
        /// The <see cref="IgnoreState"/>.
        /// </returns>
        public IgnoreState IsFileIgnored(string fileName)
        {
            return CheckForQuarantine(fileName);
        }

        /// <summary>
        /// The get ignore file pattern.
        /// </summary>
        /// <param name="rootFolder">
        /// The root folder.
        /// </param>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <returns>
        /// The <see cref="FilePattern"/>.
        /// </returns>
        public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName)
        {
            if (this.IsFileIgnored(fileName) == IgnoreState.Ignored)
            {
                var fi = new FileInfo(fileName);
                // Name is the last path segment and Path is the mapped parent folder; for
                // C:\Sync\Docs\a.txt, Name is a.txt and Path is the remote form of C:\Sync\Docs.
                return new FilePattern { CaseSensitive = true, Name = fi.Name, Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, fi.DirectoryName), Type = PatternType.Exact };
            }

            return null;
        }

        /// <summary>
        /// The is directory ignored.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="IgnoreState"/>.
        /// </returns>
        public IgnoreState IsDirectoryIgnored(string path)
        {
            return CheckForQuarantine(path);
        }

        /// <summary>
        /// The get ignore directory pattern.
        /// </summary>
        /// <param name="rootFolder">
        /// The root folder.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="DirectoryPattern"/>.
        /// </returns>
        public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path)
        {
            if (this.IsDirectoryIgnored(path) == IgnoreState.Ignored)
            {
                var di = new DirectoryInfo(path);
                // A directory pattern has no Name; the directory's full path itself is mapped and
                // matched exactly.
                return new DirectoryPattern { CaseSensitive = true, Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, di.FullName), Type = PatternType.Exact };
            }

            return null;
        }

        public IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder)
        {
            var patterns = new List<DirectoryPattern>();
            foreach (var item in this.items)
            {
                // Only entries under this root with an empty FileName count as folders. A pattern
                // results only when item.Directory also equals some entry's FullFileName;
                // otherwise null comes back and the entry is skipped.
                if (DirectoryManager.Instance.GetRootFolderForItem(item.FullFileName) == rootFolder && string.IsNullOrEmpty(item.FileName))
                {
                    // item is a folder
                    var directory = GetIgnoreDirectoryPattern(rootFolder, item.Directory);

                    if (directory != null)
                    {
                        patterns.Add(directory);
                    }
                }
            }

            return patterns;
        }

        public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder)
        {
            var patterns = new List<FilePattern>();

            foreach (var item in this.items)
            {
                // Entries with a FileName count as files; their FullFileName is already in the
                // list, so the lookup inside GetIgnoreFilePattern matches.
                if (DirectoryManager.Instance.GetRootFolderForItem(item.FullFileName) == rootFolder && !string.IsNullOrEmpty(item.FileName))
                {
                    // item is a file
                    var file = GetIgnoreFilePattern(rootFolder, item.FullFileName);

                    if (file != null)
                    {
                        patterns.Add(file);
                    }
                }
            }

            // Both bulk getters return a new list, which is empty when no entry belongs to the
            // root.
            return patterns;
        }

        #endregion
    }
}
