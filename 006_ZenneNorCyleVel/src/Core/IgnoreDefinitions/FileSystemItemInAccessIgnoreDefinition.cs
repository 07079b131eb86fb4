/*
 * Ignores files and directories that the in-access handler reports as still being in access. That
 * handler is resolved from the IoC container on each call. It needs no preparation per sync or per
 * cycle. Any ignored item becomes an exact, case-sensitive pattern on its remote path.
 */
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions {
    public class FileSystemItemInAccessIgnoreDefinition : IIgnoreDefinition {

        /// <summary>
        /// The pattern matches the file name exactly within the remote form of its parent
        /// directory, as produced by DirectoryManager.
        /// </summary>
        private FilePattern CreateFilePattern(FolderMapping rootFolder, string fileName) {
            var fileInfo = new FileInfo(fileName);

            var pattern = new FilePattern {
                CaseSensitive = true,
                Name = fileInfo.Name,
                Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, fileInfo.DirectoryName),
                Type = PatternType.Exact
            };

            return pattern;
        }

        /// <summary>
        /// The pattern matches the directory's full remote path exactly.
        /// </summary>
        private DirectoryPattern CreateDirectoryPattern(FolderMapping rootFolder, string path) {
            var pattern = new DirectoryPattern {
                CaseSensitive = true,
                Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, path),
                Type = PatternType.Exact
            };

            return pattern;
        }

        public void PrepareSync() {
            /* nothing to do here */
        }

        public void PrepareSyncCycle() {
            /* nothing to do here */
        }

        /// <summary>
        /// Only the boolean result matters; the out value is discarded.
        /// </summary>
        public IgnoreState IsFileIgnored(string fileName) {
            bool temp;
            return IocContainer.Get<IFileSystemItemInAccessHandler>().IsFileStillInAccess(fileName, out temp)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName) {
            return IsFileIgnored(fileName) == IgnoreState.Ignored ? CreateFilePattern(rootFolder, fileName) : null;
        }

        public IgnoreState IsDirectoryIgnored(string path) {
            // The out value is discarded, as it is for files.
            bool temp;
            return IocContainer.Get<IFileSystemItemInAccessHandler>().IsDirectoryStillInAccess(path, out temp)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path) {
            return IsDirectoryIgnored(path) == IgnoreState.Ignored
                ? CreateDirectoryPattern(rootFolder, path)
                : null;
        }

        /// <summary>
        /// Turns every directory the handler lists as not accessible into a pattern, without asking
        /// IsDirectoryIgnored again.
        /// </summary>
        public IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder) {
            List<DirectoryPattern> dirs = new List<DirectoryPattern>();
            foreach (var dir in IocContainer.Get<IFileSystemItemInAccessHandler>().GetNotAccessibleDirectories()) {
                dirs.Add(CreateDirectoryPattern(rootFolder, dir));
            }

            return dirs;
        }

        /// <summary>
        /// Turns every file the handler lists as not accessible into a pattern, without checking
        /// IsFileIgnored again.
        /// </summary>
        public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder) {
            List<FilePattern> files = new List<FilePattern>();
            foreach (var file in IocContainer.Get<IFileSystemItemInAccessHandler>().GetNotAccessibleFiles()) {
                files.Add(CreateFilePattern(rootFolder, file));
            }

            return files;
        }
    }
}
