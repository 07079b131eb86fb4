/*
 * One-time file-system migration that moves each eligible folder mapping's existing local tree
 * into a My files subfolder. When the server's default root folder differs from the mapping's
 * remote folder, the tree goes to the mapping's relative subpath below My files instead, and the
 * mapping is repointed to that root. A readme.txt is then left in the old root. Eligibility is
 * checked per mapping through HasUpdateRun("2.0.0", mapping.Id). A failed login, a missing root
 * title or a failed move sets Globals.RunUpdate200 to false and returns false at once, leaving
 * later mappings untouched. MoveDirectory recreates directories, moves files with overwrite, then
 * deletes the emptied source folders, using IsInside to keep the target out of its own copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    /// <summary>
    /// Update task identified by fixed Name and Description strings.
    /// </summary>
    class FileSystemUpdate200 : IFileSystemUpdateTask
    {
        public string Description
        {
            get { return "Copies existing files to My files folder"; }
        }

        public string Name
        {
            get { return "Copy to My files updater"; }
        }

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            try
            {
                Logger.Verbose($"About to update file system for CyleVel 2.0.0");

                // Only a RegistryConfiguration is processed; any other configuration, including
                // null, falls through to the error log and a false result.
                if (configuration is RegistryConfiguration)
                {
                    // Mappings come from the DirectoryManager singleton, not from the
                    // configuration passed in.
                    List<FolderMapping> mappings = DirectoryManager.Instance.Folders;

                    Logger.Verbose($"Found {mappings.Count} folder mappings...");

                    foreach (FolderMapping mapping in mappings)
                    {
                        Logger.Verbose($"Updating file system for folder mapping \"{mapping.LocalFolderPath}\"");
                        Logger.Verbose($"Checking if update has already been executed.");

                        // Completion is tracked per mapping Id, so each mapping is judged
                        // independently on later runs.
                        if (!configuration.HasUpdateRun($"2.0.0", mapping.Id))
                        {
                            // A mapping qualifies when its local path does not already end in the
                            // My files name (with or without a trailing backslash) and it either
                            // has no LinkID or is linked to itself. Mappings linked to a different
                            // mapping are skipped.
                            if (
                                (string.IsNullOrEmpty(mapping.LinkID)
                                     && !mapping.LocalFolderPath.EndsWith(Globals.MyFilesString)
                                     && !mapping.LocalFolderPath.EndsWith($"{Globals.MyFilesString}\\"))
                                || (mapping.LinkID == mapping.Id 
                                        && !mapping.LocalFolderPath.EndsWith(Globals.MyFilesString)
                                        && !mapping.LocalFolderPath.EndsWith($"{Globals.MyFilesString}\\")))
                            {
                                var loginManager = IocContainer.Get<ILoginManager>();
                                // Login is attempted only when not already logged in. On failure
                                // the whole run stops so it can retry on the next start; mappings
                                // moved earlier in this loop stay moved.
                                if (!loginManager.IsLoggedIn(mapping.Account) && !loginManager.Login(mapping.Account))
                                {
                                    Logger.Error("Could not login to retrieve RemoteFolderID.");
                                    Logger.Verbose("Cancelling update to retry next start.");

                                    Globals.RunUpdate200 = false;

                                    return false;
                                }

                                // The server's default root folder id and title for this mapping's
                                // account, used to decide whether the mapping points below the
                                // root.
                                var remoteFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(mapping);
                                var remoteFolderName = InfostoreDefaultFolder.GetDefaultRootFolderTitle(mapping);

                                string remoteFolder = null;

                                // remoteFolder stays null, meaning the tree moves straight into My
                                // files, when the root id is empty or already equals the mapping's
                                // remote folder id.
                                if (!string.IsNullOrEmpty(remoteFolderId) && remoteFolderId != mapping.RemoteFolderId)
                                {
                                    if (!string.IsNullOrEmpty(remoteFolderName))
                                    {
                                        // Strips the root title and the following separator, then
                                        // turns slashes into backslashes. For example, root title
                                        // "Root" and RemoteFolderName "Root/Docs/A" give Remove(0,
                                        // 5) = "Docs/A", and then "Docs\A". A name shorter than
                                        // the title plus one makes Remove throw, and the outer
                                        // catch returns false.
                                        remoteFolder = mapping.RemoteFolderName.Remove(0, remoteFolderName.Length + 1).Replace("/", "\\");
                                    }
                                    else
                                    {
                                        Logger.Error("Default root folder title is null.");
                                        Logger.Verbose("Cancelling update to retry next start.");

                                        Globals.RunUpdate200 = false;

                                        return false;
                                    }
                                }

                                var sourceDirectory = mapping.LocalFolderPath;

                                // Combining with a name that ends in a backslash yields the My
                                // files folder inside the mapping's local path, with a trailing
                                // separator.
                                var directoyPath = Path.Combine(sourceDirectory, $"{Globals.MyFilesString}\\");

                                // The modal dialog appears at most once per process across all
                                // mappings, before any file is moved, and blocks until the user
                                // closes it.
                                if (!Globals.ShownUpdate200Information)
                                {
                                    var messageWindow = new Update200InformationWindow(directoyPath);
                                    messageWindow.ShowDialog();

                                    Globals.ShownUpdate200Information = true;
                                }

                                if (remoteFolder == null)
                                {
                                    Logger.Verbose($"Trying to move structure from \"{sourceDirectory}\" to \"{directoyPath}\"");

                                    if (!MoveDirectory(sourceDirectory, directoyPath))
                                    {
                                        Logger.Verbose("Cancelling update to retry next start.");
                                        Globals.RunUpdate200 = false;
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Keeps directoyPath ending in a separator before the remote
                                    // subpath is appended to it.
                                    if (!directoyPath.EndsWith("\\"))
                                    {
                                        directoyPath += "\\";
                                    }

                                    // For example, local path "C:\Sync" and remoteFolder "Docs\A"
                                    // give "C:\Sync\My files\Docs\A".
                                    var targetDirectory = Path.Combine(directoyPath, remoteFolder);
                                    Logger.Verbose($"Trying to move structure from \"{sourceDirectory}\" to \"{targetDirectory}\"");

                                    if (!MoveDirectory(sourceDirectory, targetDirectory))
                                    {
                                        Logger.Verbose("Cancelling update to retry next start.");
                                        Globals.RunUpdate200 = false;
                                        return false;
                                    }

                                    // Only in this branch is the mapping repointed to the server
                                    // root id and title. The change is persisted through the
                                    // configuration from the container, not the one passed in.
                                    mapping.RemoteFolderId = remoteFolderId;
                                    mapping.RemoteFolderName = remoteFolderName;

                                    IocContainer.Get<IConfiguration>().UpdateFolderMappings(mapping);

                                }

                                Logger.Verbose("Moved sucessfully...");

                                Logger.Verbose("Trying to create readme.txt...");

                                // The readme goes into the old root, which now contains only My
                                // files plus anything MoveDirectory skipped.
                                CreateReadMe(sourceDirectory);
                            }
                            else
                            {
                                Logger.Verbose($"Update not necessary...");
                            }
                        }
                        else
                        {
                            Logger.Verbose($"Update has already been executed.");
                        }
                    }

                    // Reached after every mapping was migrated, skipped as not needed, or found
                    // already done.
                    return true;
                }

                Logger.Error("Configuration is null. Can not determine folder mappings. Unable to run file system update.");

                return false;
            }
            catch (Exception e)
            {
                Logger.Error($"Error updating file system: {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Writes the notice only when readme.txt is absent, so reruns never overwrite it. Errors
        /// are logged and swallowed, so a readme failure never fails the migration.
        /// </summary>
        private void CreateReadMe(string path)
        {
            try
            {
                var filePath = Path.Combine(path, "readme.txt");

                Logger.Verbose($"Creating readme.txt: {filePath}");

                if (!File.Exists(filePath))
                {
                    using (System.IO.StreamWriter writer = File.CreateText(filePath))
                    {
                        writer.WriteLine($"{IocContainer.Get<IConfiguration>().ApplicationNameInApp}");
                        writer.WriteLine($"------------------------");
                        writer.WriteLine($"");
                        writer.WriteLine($"Please note that no data is synchronized in this directory.");
                        writer.WriteLine($"Only data in the directory \"My files\" get synchronized.");
                    }
                }
                
                Logger.Verbose("Finished creating readme.txt");
            }
            catch (Exception e)
            {
                Logger.Error($"error creating readme: {e.Message}");
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Runs in three phases: mirror the directory tree under the target, move every file, then
        /// delete the source subdirectories queued in phase one. It returns false on any exception
        /// outside the deletion phase, leaving already-moved files in place.
        /// </summary>
        public bool MoveDirectory(string source, string target)
        {
            try
            {
                Logger.Verbose("Moving directory...");

                var directoriesToDelete = new List<string>();

                // Trailing backslashes and spaces are trimmed so that the paths match the
                // enumerated entries, which never end in a separator, in the Replace calls below.
                var sourcePath = source.TrimEnd('\\', ' ');
                var targetPath = target.TrimEnd('\\', ' ');

                // Directories inside the target, or ancestors of it, are skipped. For source
                // "C:\Sync" and target "C:\Sync\My files", the My files folder and everything
                // under it are never copied into themselves or deleted.
                foreach (var dir in Directory.EnumerateDirectories(sourcePath, "*", System.IO.SearchOption.AllDirectories))
                {
                    if (IsInside(dir, targetPath) || IsInside(targetPath, dir))
                        continue;

                    // For example, "C:\Sync\Docs" maps to "C:\Sync\My files\Docs".
                    string newDirPath = dir.Replace(sourcePath, targetPath);

                    Directory.CreateDirectory(newDirPath);

                    Logger.Verbose($"Creating directory \"{newDirPath}\"");

                    // The source root itself is never queued for deletion.
                    if (NormalizePath(dir) != NormalizePath(source))
                    {
                        Logger.Verbose($"Adding \"{dir}\" to delete after moving...");

                        directoriesToDelete.Add(dir);
                    }
                }

                // Files are grouped by their containing folder so each target folder is checked
                // once; files directly in the source root form the group keyed by the root and
                // land directly in the target.
                foreach (var directory in Directory.EnumerateFiles(sourcePath, "*", System.IO.SearchOption.AllDirectories).GroupBy(s => Path.GetDirectoryName(s)))
                {
                    if (IsInside(directory.Key, targetPath))
                        continue;

                    string newPath = directory.Key.Replace(sourcePath, targetPath);

                    if (!Directory.Exists(newPath))
                        Directory.CreateDirectory(newPath);

                    foreach (string file in directory)
                    {
                        string dest = Path.Combine(newPath, Path.GetFileName(file));

                        // An existing destination file is deleted first, so the source file
                        // replaces it.
                        if (Alphaleonis.Win32.Filesystem.File.Exists(dest))
                        {
                            Alphaleonis.Win32.Filesystem.File.Delete(dest);
                        }

                        Logger.Verbose($"Moving \"{file}\" to \"{dest}\"");

                        Alphaleonis.Win32.Filesystem.File.Move(file, dest);
                    }
                }

                // Deletion runs only after all files are moved. Each failure is logged without
                // failing the move, and entries no longer present are skipped.
                if (directoriesToDelete.Count > 0)
                {
                    foreach (var directory in directoriesToDelete)
                    {
                        if (Directory.Exists(directory))
                        {
                            try
                            {
                                Logger.Verbose($"Deleting directory \"{directory}\"");
                                DirectoryHelper.DeleteDirectory(directory);
                            }
                            catch (Exception e)
                            {
                                Logger.Error($"Error deleting directory: {e.Message}");
                                Logger.Verbose(e.StackTrace);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Error moving directory: {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// True when path equals root or lies below it; appending a separator keeps "C:\ABC" from
        /// counting as inside "C:\AB".
        /// </summary>
        private bool IsInside(string path, string root)
        {
            var p = NormalizePath(path);
            var r = NormalizePath(root);
            return p == r || p.StartsWith(r + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Canonicalises a path for comparison: Uri.LocalPath and GetFullPath normalise the form,
        /// trailing separators are dropped, and upper-casing makes the comparison case-insensitive.
        /// The Uri constructor needs a rooted path and throws on a relative one.
        /// </summary>
        private string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }
    }
}
