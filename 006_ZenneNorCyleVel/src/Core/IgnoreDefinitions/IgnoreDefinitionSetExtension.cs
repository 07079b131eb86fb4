using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Comparer;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions
{
    /// <summary>
    /// Asks all definitions of an ignore definition set at once, and extends exclusion pattern lists
    /// with the patterns the definitions know.
    /// </summary>
    public static class IgnoreDefinitionSetExtension
    {
        /// <summary>
        /// A file is ignored when any definition of the set ignores it.
        /// </summary>
        public static IgnoreState IsFileIgnored(this IIgnoreDefinitionSet ignoreDefinitionSet, string fileName)
        {
            return ignoreDefinitionSet.IgnoreDefinitions.Any(d => d.IsFileIgnored(fileName) == IgnoreState.Ignored)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        /// <summary>
        /// A directory is ignored when any definition of the set ignores it.
        /// </summary>
        public static IgnoreState IsDirectoryIgnored(this IIgnoreDefinitionSet ignoreDefinitionSet, string path)
        {
            return ignoreDefinitionSet.IgnoreDefinitions.Any(d => d.IsDirectoryIgnored(path) == IgnoreState.Ignored)
                ? IgnoreState.Ignored
                : IgnoreState.NotIgnored;
        }

        /// <summary>
        /// Returns the pattern of the first definition that ignores the file, or null if none does.
        /// </summary>
        public static FilePattern GetIgnoreFilePattern(this IIgnoreDefinitionSet ignoreDefinitionSet, FolderMapping rootFolder, string fileName)
        {
            foreach (var definition in ignoreDefinitionSet.IgnoreDefinitions)
            {
                var pattern = definition.GetIgnoreFilePattern(rootFolder, fileName);
                if (pattern != null)
                {
                    return pattern;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the pattern of the first definition that ignores the directory, or null if none
        /// does.
        /// </summary>
        public static DirectoryPattern GetIgnoreDirectoryPattern(this IIgnoreDefinitionSet ignoreDefinitionSet, FolderMapping rootFolder, string path)
        {
            foreach (var definition in ignoreDefinitionSet.IgnoreDefinitions)
            {
                var pattern = definition.GetIgnoreDirectoryPattern(rootFolder, path);
                if (pattern != null)
                {
                    return pattern;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the ignored files known to the registered ignore definitions for the root folder to
        /// the patterns, without repeats.
        /// </summary>
        public static IEnumerable<FilePattern> ExtendIgnoredFilesPatterns(this IEnumerable<FilePattern> patterns, FolderMapping rootFolder)
        {
            var known = IocContainer.Get<IIgnoreDefinitionSet>().IgnoreDefinitions
                .SelectMany(d => d.GetAllKnownIgnoredFiles(rootFolder) ?? Enumerable.Empty<FilePattern>());

            return (patterns ?? Enumerable.Empty<FilePattern>()).Concat(known).Distinct(new FilePatternComparer());
        }

        /// <summary>
        /// Adds the ignored directories known to the registered ignore definitions for the root
        /// folder to the patterns, without repeats.
        /// </summary>
        public static IEnumerable<DirectoryPattern> ExtendIgnoredDirectoriesPatterns(this IEnumerable<DirectoryPattern> patterns, FolderMapping rootFolder)
        {
            var known = IocContainer.Get<IIgnoreDefinitionSet>().IgnoreDefinitions
                .SelectMany(d => d.GetAllIKnownIgnoredDirectories(rootFolder) ?? Enumerable.Empty<DirectoryPattern>());

            return (patterns ?? Enumerable.Empty<DirectoryPattern>()).Concat(known).Distinct(new DirectoryPatternComparer());
        }

        /// <summary>
        /// Logs each file pattern.
        /// </summary>
        public static void Log(this IEnumerable<FilePattern> patterns)
        {
            foreach (var pattern in patterns)
            {
                Logger.Verbose("Ignored file pattern: path={0} name={1} type={2} caseSensitive={3}", pattern.Path, pattern.Name, pattern.Type, pattern.CaseSensitive);
            }
        }

        /// <summary>
        /// Logs each directory pattern.
        /// </summary>
        public static void Log(this IEnumerable<DirectoryPattern> patterns)
        {
            foreach (var pattern in patterns)
            {
                Logger.Verbose("Ignored directory pattern: path={0} type={1} caseSensitive={2}", pattern.Path, pattern.Type, pattern.CaseSensitive);
            }
        }
    }
}
