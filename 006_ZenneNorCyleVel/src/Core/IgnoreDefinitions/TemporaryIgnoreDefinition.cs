/*
 * Ignores files and directories registered with the temporary-item handler. Every registration is
 * cleared at the start of each sync cycle, so an item stays ignored only until the next cycle
 * begins. Files give exact patterns. Directories give a glob pattern, made by appending "*" to the
 * remote path.
 */
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions {
    public class TemporaryIgnoreDefinition : IIgnoreDefinition {
        public void PrepareSync() {
            /* nothing to do here */
        }

        public void PrepareSyncCycle() {
            // Runs at the start of every cycle and drops all temporary items. Anything that should
            // stay ignored must be registered again during the new cycle.
            IocContainer.Get<ITemporaryFilesystemItemHandler>().RemoveAll();
        }

        public IgnoreState IsFileIgnored(string fileName) {
            return IocContainer.Get<ITemporaryFilesystemItemHandler>().ContainsFile(fileName)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName) {
            if (IsFileIgnored(fileName) == IgnoreState.Ignored) {
                var fileInfo = new FileInfo(fileName);

                var pattern = new FilePattern {
                    CaseSensitive = true,
                    Name = fileInfo.Name,
                    Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, fileInfo.DirectoryName),
                    Type = PatternType.Exact
                };

                return pattern;
            }

            return null;
        }

        public IgnoreState IsDirectoryIgnored(string path) {
            return IocContainer.Get<ITemporaryFilesystemItemHandler>().ContainsDirectory(path)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        /// <summary>
        /// The trailing "*" turns the directory's remote path into a glob prefix. For example, the
        /// remote path "/a/tmp" becomes "/a/tmp*".
        /// </summary>
        public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path) {
            if (IsDirectoryIgnored(path) == IgnoreState.Ignored) {
                var pattern = new DirectoryPattern {
                    CaseSensitive = true,
                    Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, path) + "*",
                    Type = PatternType.Glob
                };

                return pattern;
            }

            return null;
        }

        /// <summary>
        /// Each listed directory goes back through GetIgnoreDirectoryPattern. An entry that no
        /// longer passes ContainsDirectory gives null and is skipped.
        /// </summary>
        public IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder) {
            List<DirectoryPattern> dirs = new List<DirectoryPattern>();
            foreach (var dir in IocContainer.Get<ITemporaryFilesystemItemHandler>().GetAllDirectories()) {
                var pattern = GetIgnoreDirectoryPattern(rootFolder, dir);
                if (pattern != null) {
                    dirs.Add(pattern);
                }
            }

            return dirs;
        }

        /// <summary>
        /// Checks each listed file again through GetIgnoreFilePattern and keeps only the patterns
        /// that are not null.
        /// </summary>
        public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder) {
            List<FilePattern> files = new List<FilePattern>();
            foreach (var file in IocContainer.Get<ITemporaryFilesystemItemHandler>().GetAllFiles()) {
                var pattern = GetIgnoreFilePattern(rootFolder, file);
                if (pattern != null) {
                    files.Add(pattern);
                }
            }

            return files;
        }
    }
}
