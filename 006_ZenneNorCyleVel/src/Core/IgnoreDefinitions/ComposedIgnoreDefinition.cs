/*
 * Combines several ignore definitions into one, so that an item counts as ignored only when every
 * inner definition ignores it. Calls to PrepareSync and PrepareSyncCycle are forwarded to the
 * inner definitions in array order. The single-item checks ask each inner definition in turn. The
 * pattern methods build exact patterns from the combined answer, whichever inner definition
 * matched. The "known" lists are the concatenation of what each inner definition reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions {
    public class ComposedIgnoreDefinition : IIgnoreDefinition {

        /// <summary>
        /// Inner definitions, kept in the order they were passed; the array is held as given, not
        /// copied.
        /// </summary>
        private readonly IIgnoreDefinition[] ignoreDefinitions;

        public ComposedIgnoreDefinition(params IIgnoreDefinition[] ignoreDefinitions) {
            this.ignoreDefinitions = ignoreDefinitions;
        }
        
        public void PrepareSync() {
            foreach (var definition in ignoreDefinitions) {
                definition.PrepareSync();
            }
        }
        
        public void PrepareSyncCycle() {
            foreach (var definition in ignoreDefinitions) {
                definition.PrepareSyncCycle();
            }
        }

        /// <summary>
        /// An item is not ignored as soon as any inner definition says NotIgnored; Any stops at
        /// that first one. For example, the answers Ignored and NotIgnored give NotIgnored. An
        /// empty array makes Any false, so everything counts as Ignored.
        /// </summary>
        public IgnoreState IsFileIgnored(string fileName) {
            return ignoreDefinitions.Any(definition =>
                definition.IsFileIgnored(fileName) == IgnoreState.NotIgnored)
                ? IgnoreState.NotIgnored
                : IgnoreState.Ignored;
        }


        /// <summary>
        /// Builds the pattern itself instead of asking the inner definitions. The result is an
        /// exact, case-sensitive match on the file name inside the remote form of its parent
        /// directory.
        /// </summary>
        public FilePattern GetIgnoreFilePattern(FolderMapping rootFolder, string fileName) {
            if (IsFileIgnored(fileName) != IgnoreState.Ignored) {
                return null;
            }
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
        /// Uses the same rule as IsFileIgnored: the directory is ignored only if no inner
        /// definition says NotIgnored.
        /// </summary>
        public IgnoreState IsDirectoryIgnored(string path) {
            return ignoreDefinitions.Any(definition =>
                definition.IsDirectoryIgnored(path) == IgnoreState.NotIgnored)
                ? IgnoreState.NotIgnored
                : IgnoreState.Ignored;
        }

        /// <summary>
        /// Gives an exact pattern on the directory's remote path, or null when the combined answer
        /// is not Ignored.
        /// </summary>
        public DirectoryPattern GetIgnoreDirectoryPattern(FolderMapping rootFolder, string path) {
            if (IsDirectoryIgnored(path) != IgnoreState.Ignored) {
                return null;
            }

            var pattern = new DirectoryPattern {
                CaseSensitive = true,
                Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolder, path),
                Type = PatternType.Exact
            };

            return pattern;
        }

        /// <summary>
        /// Appends each inner list in array order without removing duplicates. It also does not
        /// apply the all-must-ignore rule, so one inner definition is enough for an entry to appear
        /// here.
        /// </summary>
        public IEnumerable<DirectoryPattern> GetAllIKnownIgnoredDirectories(FolderMapping rootFolder) {
            List<DirectoryPattern> patterns = new List<DirectoryPattern>();

            foreach (var definition in ignoreDefinitions) {
                patterns.AddRange(definition.GetAllIKnownIgnoredDirectories(rootFolder));
            }

            return patterns;
        }

        public IEnumerable<FilePattern> GetAllKnownIgnoredFiles(FolderMapping rootFolder) {
            List<FilePattern> patterns = new List<FilePattern>();

            foreach (var definition in ignoreDefinitions) {
                patterns.AddRange(definition.GetAllKnownIgnoredFiles(rootFolder));
            }

            return patterns;
        }
    }
}
