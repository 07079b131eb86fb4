/*
 * Answers the overlay query for one path with a string of the form "<path>:<STATE>", reading only
 * the first parameter. The checks run in a fixed order and the first match wins: connection,
 * synchronized folder, paused account, partial sync, error records, quarantine, ignore rules,
 * in-progress items, then whether a file or directory record exists. Because of that order, a
 * partially synchronized folder shows PARTIALLY even if it also has errors, and an ignored item
 * shows UNKNOWN_ITEM even if it has a database record. Every directory lookup uses the path with a
 * trailing separator appended.
 */
using System;
using System.IO;
using System.Linq;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Cache;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZetaLongPaths;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    /// <summary>
    /// This command is used as a replacement for GetFileAttributes on client side so that only one query for all questions is needed
    /// to display the overlays. Therefore it must replace all calls which check for directory/file existence for the overlay management and must produce the same results.
    /// </summary>
    internal class GetSyncStateCommand : AbstractIPCCommand
    {
        public override string Execute(string[] parameters)
        {
            var fileName = parameters[0];
            // result format is <FILENAME>:<STATE>
            var connectionCheck = IocContainer.Get<IConnectionCheck>();
            if (!connectionCheck.IsConnected())
            {
                return $"{fileName}:UNKNOWN_ITEM";
            }
            var directoryManager = DirectoryManager.Instance;
            if (directoryManager.IsInSynchronizedFolder(fileName))
            {
                var account = directoryManager.GetAccountForItem(fileName);
                // A null account does not match this pattern, so an item without an account goes
                // on to the checks below.
                if (account is { IsPaused: true })
                {
                    return $"{fileName}:UNKNOWN_ITEM";
                }

                using (var context = IocContainer.Get<IUnitOfWork>())
                {
                    var isFile = File.Exists(fileName);
                    // The trailing-separator form built here is the same key shape used for the
                    // directory error, quarantine, ignore and directory-repository lookups below.
                    var isDirectory = Directory.Exists($"{fileName}{Path.DirectorySeparatorChar}");
                    var fileError = context.CyleVelSynchronizationErrorRepository.FindByFullName(fileName);

                    //Partially synchronized
                    if (isDirectory && directoryManager.CheckForPartiallySync(fileName))
                    {
                        return $"{fileName}:PARTIALLY";
                    }

                    // file or directory has error
                    if (fileError == null && Path.HasExtension(fileName))
                    {
                        var directoryPath = TransformFolder.GetParentFolderPath(fileName);
                        // The separator is added only when it is missing, so "C:\Sync\a" becomes
                        // "C:\Sync\a\" and "C:\Sync\a\" stays as it is.
                        if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            directoryPath = $"{directoryPath}{Path.DirectorySeparatorChar}";
                        }
                        var parentDirectoryError = context.CyleVelSynchronizationErrorRepository.FindByFullName(directoryPath);
                        if (parentDirectoryError != null)
                        {
                            return $"{fileName}:SYNCHRONIZING_ERROR";
                        }
                    }

                    // A file's own error record changes the overlay only when that record has
                    // AffectSyncState set.
                    if (isFile && fileError is { AffectSyncState: true })
                    {
                        return $"{fileName}:SYNCHRONIZING_ERROR";
                    }

                    if (isDirectory)
                    {
                        // Any error record stored under this directory prefix marks the whole
                        // directory as failed.
                        var directoryError = context.CyleVelSynchronizationErrorRepository.FindByDirectory($"{fileName}{Path.DirectorySeparatorChar}");
                        if (directoryError.Any())
                        {
                            return $"{fileName}:SYNCHRONIZING_ERROR";
                        }
                    }

                    // Is file or directory in quarantine list
                    if (new ZlpFileOrDirectoryInfo(fileName).File.Attributes.HasFlag(ZetaLongPaths.Native.FileAttributes.Directory))
                    {
                        // The type is taken from the ZetaLongPaths attributes rather than from
                        // isDirectory. Directories are looked up in quarantine with a trailing
                        // separator, and files by their plain name.
                        if (context.CyleVelQuarantineItemRepository.FindByFullName($"{fileName}{Path.DirectorySeparatorChar}") != null)
                        {
                            return $"{fileName}:SYNCHRONIZING_ERROR";
                        }
                    }
                    else
                    {
                        if (context.CyleVelQuarantineItemRepository.FindByFullName(fileName) != null)
                        {
                            return $"{fileName}:SYNCHRONIZING_ERROR";
                        }
                    }

                    // Is ignored
                    var ignoreDefinitionSet = IocContainer.Get<IIgnoreDefinitionSet>();
                    // Both the file form and the directory form are checked for every path,
                    // whatever its type.
                    if (ignoreDefinitionSet.IsFileIgnored(fileName) == IgnoreState.Ignored ||
                        ignoreDefinitionSet.IsDirectoryIgnored($"{fileName}{Path.DirectorySeparatorChar}") == IgnoreState.Ignored)
                    {
                        return $"{fileName}:UNKNOWN_ITEM";
                    }

                    // This check comes after the error and ignore checks, so a failing item that
                    // is still being transferred shows the error state.
                    if (IocContainer.Get<IItemCache>().IsItemSynchronizing(fileName))
                    {
                        return $"{fileName}:IS_SYNCHRONIZING";
                    }

                    // nothing done on this file or directory --> not synced
                    if (isFile && context.CyleVelFileRepository.FindByFullName(fileName) == null)
                    {
                        return $"{fileName}:UNSYNCED";
                    }
                    if (isDirectory)
                    {
                        if (context.CyleVelDirectoryRepository.FindByName($"{fileName}{Path.DirectorySeparatorChar}") == null)
                        {
                            return $"{fileName}:UNSYNCED";
                        }
                    }

                    // nothing happened recently, so things are ready
                    if (isFile && context.CyleVelFileRepository.FindByFullName(fileName) != null)
                    {
                        return $"{fileName}:NOT_SYNCHRONIZING";
                    }
                    if (isDirectory)
                    {
                        if (context.CyleVelDirectoryRepository.FindByName($"{fileName}{Path.DirectorySeparatorChar}") != null)
                        {
                            return $"{fileName}:NOT_SYNCHRONIZING";
                        }
                    }
                }
            }
            // This is reached for paths outside synchronized folders and for paths that are
            // neither an existing file nor a directory.
            return $"{fileName}:UNKNOWN_ITEM";
        }

        public override string Caption
        {
            get
            {
                return this.Name;
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }

        public override bool IsVisible(string[] parameters)
        {
            // The menu shows this command only for a single selected item.
            return parameters.Length == 1;
        }
    }
}
