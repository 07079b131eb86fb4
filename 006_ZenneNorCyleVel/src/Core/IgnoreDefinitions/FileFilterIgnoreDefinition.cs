/*
 * Ignores items whose full path matches one of the regular expressions in the global file filter
 * list. That list is read once, in PrepareSync. Until then the filter list is null and nothing is
 * ignored. Directories are checked with the same filters as files. The patterns it returns carry
 * each filter's glob form instead of the item's own name.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.Public.Ajax.Drive;
using System.Text.RegularExpressions;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions {
    internal class FileFilterIgnoreDefinition : IIgnoreDefinition {

        /// <summary>
        /// Stays null until PrepareSync runs. It refers to whatever list Globals.FileFilters held
        /// at that moment.
        /// </summary>
        private IList<CyleVelFileFilter> filters;

        /// <summary>
        /// Walks the filters in list order and stops at the first one whose regex matches. That
        /// filter is reported through matchingFilter. Regex.IsMatch is not anchored, so a pattern
        /// may match anywhere in the full path string. For example, "tmp" matches
        /// "C:\a\tmpdir\x.txt".
        /// </summary>
        private IgnoreState IsFileIgnoredInternal(string fileName, out CyleVelFileFilter matchingFilter) {
            matchingFilter = null;
            if (filters != null) {
                foreach (CyleVelFileFilter filter in filters) {
                    if (Regex.IsMatch(fileName, filter.Pattern)) {
                        matchingFilter = filter;
                        return IgnoreState.Ignored;
                    }
                }
            }

            return IgnoreState.NotIgnored;
        }


        public void PrepareSync() {
            // Runs once per sync. PrepareSyncCycle leaves the list alone, so filter changes are
            // only picked up on the next PrepareSync.
            this.filters = Globals.FileFilters;
        }

        public void PrepareSyncCycle() {
            /* nothing to do here */
        }

        public IgnoreState IsFileIgnored(string fileName) {
            CyleVelFileFilter matchingFilter;
            return IsFileIgnoredInternal(fileName, out matchingFilter);
        }

        /// <summary>
        /// Name is taken from the filter's glob pattern, not from the file itself. The path is the
        /// remote form of the file's parent directory.
        /// </summary>
        public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName) {
            CyleVelFileFilter matchingFilter;
            if (IsFileIgnoredInternal(fileName, out matchingFilter) == IgnoreState.Ignored) {
                var fileInfo = new FileInfo(fileName);

                var pattern = new FilePattern {
                    CaseSensitive = true,
                    Name = matchingFilter.GlobPattern,
                    Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, fileInfo.DirectoryName),
                    Type = PatternType.Glob
                };

                return pattern;
            }

            return null;
        }

        /// <summary>
        /// Directory paths are matched against the same file filters.
        /// </summary>
        public IgnoreState IsDirectoryIgnored(string path) {
            return IsFileIgnored(path);
        }

        /// <summary>
        /// The path is the filter's glob pattern as it stands. Unlike the file pattern, it is not
        /// converted through rootFolder.
        /// </summary>
        public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path) {
            CyleVelFileFilter matchingFilter;
            if (IsFileIgnoredInternal(path, out matchingFilter) == IgnoreState.Ignored) {
                var pattern = new DirectoryPattern {
                    CaseSensitive = true,
                    Path = matchingFilter.GlobPattern,
                    Type = PatternType.Glob
                };

                return pattern;
            }

            return null;
        }

        /// <summary>
        /// An explicit interface implementation, so it can only be called through an
        /// IIgnoreDefinition reference. It always returns an empty set.
        /// </summary>
        IEnumerable<DirectoryPattern> IIgnoreDefinition.GetAllIKnownIgnoredDirectories(FolderMapping rootFolder) {
            return new DirectoryPattern[] {};
        }

        /// <summary>
        /// Gives one glob pattern per filter, using the literal path ".*", whether or not any file
        /// currently matches. It returns an empty list before PrepareSync has loaded the filters.
        /// </summary>
        public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder) {
            List<FilePattern> files = new List<FilePattern>();

            if (filters == null) {
                return files;
            }

            foreach (var filter in filters) {
                files.Add(new FilePattern {
                    CaseSensitive = true,
                    Name = filter.GlobPattern,
                    Path = ".*",
                    Type = PatternType.Glob
                });
            }

            return files;
        }
    }
}
