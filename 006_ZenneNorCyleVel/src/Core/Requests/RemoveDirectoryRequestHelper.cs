/*
 * Cleans up a local folder after its sharing access has changed, through two independent entry
 * points. SaveUnsyncedData only scans folders whose metadata is marked shared. It gathers
 * quarantined paths, files missing from the database or whose checksum differs from the stored
 * one, and empty subfolders that the checksum creator still flags. If the ACL flag is raised, it
 * offers to move them under a folder the user picks. DeleteAccessRevokedDirectory removes the
 * database records for the folder and saves, then deletes the files on disk and finally the
 * folder. FindCommonParentPath supplies the prefix that decides where each saved path lands in the
 * chosen folder.
 */
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using FileAttributes = System.IO.FileAttributes;

namespace ZenneNor.CyleVel.Core.Requests
{
    public static class RemoveDirectoryRequestHelper
    {
        /// <summary>
        /// Save all non-synced data and move them in a user-chosen folder.
        /// </summary>
        /// <param name="directory"></param>
        public static void SaveUnsyncedData(CyleVelDirectory directory)
        {
            // The unit of work is only read from in this method and is disposed when the method
            // ends, also after the outer catch has logged an error.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                try
                {
                    // Raised by the ACL scan in step 3. Together with a non-empty save list, it
                    // triggers the prompt in step 4.
                    var rootFolderAccessLost = false;

                    // Paths to preserve: files, plus folders from the empty-subfolder check. They
                    // are moved later in the order they were added.
                    List<string> filesForSaving = new List<string>();
                    // Paths whose move threw. They are reported together in one warning at the end
                    // instead of stopping the move loop.
                    List<string> faultFilesForSaving = new List<string>();

                    var directoryMetaData = unitOfWork.CyleVelDirectoryMetadataRepository
                        .FindByName(directory.DirectoryName);

                    // For a missing or non-shared metadata record the save list stays empty, so
                    // the method falls through to the fault report, which then shows nothing.
                    if (directoryMetaData != null && directoryMetaData.Shared)
                    {
                        // 1. Get all from the quarantine
                        unitOfWork.CyleVelQuarantineItemRepository
                            .GetAll().Where(q => q.Directory.StartsWith(directory.DirectoryName))
                            .ToList().ForEach(q => filesForSaving.Add(q.FullFileName));


                        // 2. Get all not synchronized after a failure
                        #region Not synchronized after a failure

                        var allFilesInFolder = Directory.GetFiles(directory.DirectoryName, "*.*",
                            System.IO.SearchOption.AllDirectories).ToList();

                        // Every file on disk under the folder is compared, recursively, with its
                        // database record.
                        foreach (string file in allFilesInFolder)
                        {
                            // Quarantined paths were already added in step 1. Skipping them keeps
                            // each path in the list once and saves computing their checksum.
                            if (filesForSaving.Contains(file))
                            {
                                continue;
                            }
                            CyleVelFile sqlVersion = unitOfWork.CyleVelFileRepository.FindByFullName(file);
                            // A file without a database record has never been synced, so it is
                            // kept.
                            if (sqlVersion == null)
                            {
                                filesForSaving.Add(file);
                            }
                            else
                            {
                                // Calculate checksum

                                string localComputedChecksum = IocContainer.Get<IChecksum>().
                                    ChecksumFromFile(file, System.IO.FileAccess.Read);

                                // A differing checksum means local content the database does not
                                // know. An equal checksum drops the file from the save list.
                                if (sqlVersion.Checksum != localComputedChecksum)
                                {
                                    filesForSaving.Add(file);
                                }
                            }
                        }

                        // 2.1) Sub folders 
                        var subFolders = Directory.GetDirectories(directory.DirectoryName, "*.*", System.IO.SearchOption.AllDirectories).ToList();
                        foreach (var subFolder in subFolders)
                        {
                            // Only folders with no direct files are checked here. Moving a file
                            // recreates its parent folders at the destination, so folders holding
                            // files are already covered.
                            if (Directory.GetFiles(subFolder).Length == 0)
                            {                                                                
                                // The lookup key is the folder path with a trailing backslash
                                // appended. A folder without a record is ignored.
                                var oxFolder = unitOfWork.CyleVelDirectoryRepository.FindByName(subFolder + "\\");
                                if (oxFolder != null)
                                {
                                    var folderMapping = DirectoryManager.Instance.GetRootFolderForItem(subFolder);
                                    // An empty file-pattern list is passed. Only the boolean
                                    // result decides whether the empty folder is kept; the
                                    // directory pattern from the out parameter is not read.
                                    if (IocContainer.Get<IChecksumCreator>().IsUpdateNecessary(folderMapping, oxFolder, new List<Public.Ajax.Drive.FilePattern>(), out Public.Ajax.Drive.DirectoryPattern directoryPattern, unitOfWork))
                                    {
                                        filesForSaving.Add(subFolder);
                                    }                                                                                                         
                                }
                            }                                                
                        }
                        #endregion

                        // 3. Check if user has access in the sub folders
                        foreach (var dirMetadata in unitOfWork.CyleVelDirectoryMetadataRepository
                                                        .GetAll().Where(d => d.DirectoryName.StartsWith(directory.DirectoryName)))
                        {
                            // Get all ACLs
                            var extPerms = JsonConvert.DeserializeObject<List<Public.Ajax.Folders.ExtendedPermission>>(
                                            dirMetadata.ExtendedPermissionJson);
                            // Check if user is in one of these perms
                            foreach (var extPerm in extPerms)
                            {
                                // The flag is raised when any ACL entry's Entity equals the
                                // standard account's user id. The inner break and the check below
                                // end both loops at the first match. If the JSON deserializes to
                                // null, the foreach throws and the outer catch ends the method.
                                if (extPerm.Entity == DirectoryManager.Instance.StandardAccount.UserId)
                                {
                                    rootFolderAccessLost = true;
                                    break;
                                }
                            }

                            if (rootFolderAccessLost)
                            {
                                break;
                            }
                        }

                        // 4. User should save data
                        if (rootFolderAccessLost && filesForSaving.Count > 0)
                        {
                            // Answering No here ends the method without moving anything. Yes opens
                            // the folder-picker loop.
                            if (MessageBox.Show(IocContainer.Get<ITranslationManager>()
                                                .Translate("Sharing_Remove_Directory_Non_Root", directory.DirectoryName).ToString(),
                            IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                System.Windows.Forms.DialogResult dialogResult;
                                string selectedPath;
                                // Each round shows the picker. On OK everything is moved and the
                                // loop is left. Otherwise the security question follows: No shows
                                // the picker again, Yes gives up without saving.
                                do
                                {
                                    // Both values are reset each round, so a cancelled dialog
                                    // never reuses the previous result or path.
                                    dialogResult = System.Windows.Forms.DialogResult.None;
                                    selectedPath = null;
                                    // The dialog is built and shown on the WPF dispatcher thread.
                                    // Wait blocks this thread until that operation finishes, so
                                    // dialogResult and selectedPath are set when read below.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                                        folderBrowserDialog.SelectedPath = directory.DirectoryName;
                                        folderBrowserDialog.Description = IocContainer.Get<ITranslationManager>()
                                            .Translate("Sharing_Remove_Directory_Non_Root_Folder_Browser").ToString();
                                        // A new TopMost form is passed as owner so the picker is
                                        // shown above other windows.
                                        dialogResult = folderBrowserDialog.ShowDialog(new System.Windows.Forms.Form { TopMost = true });
                                        selectedPath = folderBrowserDialog.SelectedPath;
                                    })).Wait();

                                    if (dialogResult == System.Windows.Forms.DialogResult.OK)
                                    {
                                        // Move all found files to this path
                                        var commonPath = Path.GetDirectoryName(FindCommonParentPath(filesForSaving.ToArray())) + "\\";

                                        foreach (string szPath in filesForSaving)
                                        {
                                            try
                                            {
                                                // Paths that no longer exist, such as a quarantine
                                                // entry whose file is gone, are skipped without
                                                // being reported.
                                                if ((Directory.Exists(szPath) || File.Exists(szPath)))
                                                {
                                                    // The common prefix is swapped for the chosen
                                                    // folder. A trailing backslash is added to the
                                                    // chosen folder when it lacks one, so the separators
                                                    // line up.
                                                    var destinationPath = szPath.Replace(commonPath,
                                                        selectedPath.EndsWith("\\") ? selectedPath : selectedPath + "\\");
                                                    // The destination's parent is created before the
                                                    // move, so nested paths land in matching subfolders.
                                                    if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                                                    {
                                                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                                    }
                                                    FileAttributes attr = File.GetAttributes(szPath);
                                                    // Try to move it
                                                    if (!attr.HasFlag(FileAttributes.Directory))
                                                    {
                                                        // The file is moved, not copied, so it leaves the
                                                        // shared folder.
                                                        File.Move(szPath, destinationPath);
                                                    }
                                                    else
                                                    {
                                                        // Folder entries come only from the empty-subfolder
                                                        // check, so an empty folder is created at the
                                                        // destination. The source folder stays in place.
                                                        Directory.CreateDirectory(destinationPath);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                faultFilesForSaving.Add(szPath);
                                            }
                                        }
                                        // The do-while is left after one move pass, whatever the
                                        // outcome for each path.
                                        break;
                                    }
                                } while (MessageBox.Show(IocContainer.Get<ITranslationManager>()
                                                 .Translate("Sharing_Remove_Directory_Non_Root_Security_Question").ToString(),
                                IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No);
                            }
                        }
                    }

                    // Failed paths are joined one per line after a leading blank line and passed
                    // as an argument to the translated warning text.
                    if (faultFilesForSaving.Count > 0)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.AppendLine(System.Environment.NewLine);
                        foreach (string faultFile in faultFilesForSaving)
                        {
                            stringBuilder.AppendLine(faultFile);
                        }
                        MessageBox.Show(IocContainer.Get<ITranslationManager>()
                            .Translate("Sharing_Remove_Directory_Non_Root_Saving_Failed",
                                    stringBuilder.ToString()).ToString(),
                                        IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so the caller cannot tell whether saving
                    // worked.
                    Logger.Error("Error SaveUnsyncedData: " + e.Message);
                    Logger.Verbose(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Delete removed root folders if the access was removed.
        /// </summary>
        public static void DeleteAccessRevokedDirectory(CyleVelDirectory directory)
        {
            // Unlike SaveUnsyncedData, this method rethrows after logging, so a failure in any
            // step reaches the caller. The using block still disposes the unit of work.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                try
                {                                          

                    // 1. Delete the desktop.ini files
                    foreach (string desktopIni in Directory.GetFiles(directory.DirectoryName, "desktop.ini",
                                            System.IO.SearchOption.AllDirectories))
                    {
                        // Every desktop.ini below the folder is handed to UnlockDesktopIni before
                        // the database and disk deletion steps run.
                        DirectoryManager.Instance.UnlockDesktopIni(desktopIni);
                    }

                    // 2. Delete from directories and files
                    var directoriesToDelete = unitOfWork.CyleVelDirectoryRepository
                        .FindForDirectory(directory.DirectoryName);

                    // For each directory record FindForDirectory returns, the method removes its
                    // file records, the record itself, its directory and file metadata, its jump
                    // entries, and any quarantine entry with the same name, and clears its
                    // recorded errors.
                    foreach (CyleVelDirectory dir in directoriesToDelete)
                    {
                        unitOfWork.CyleVelFileRepository.Delete(dir.Files.ToArray());
                        unitOfWork.CyleVelDirectoryRepository.Delete(dir);
                        // Delete metadata
                        unitOfWork.CyleVelDirectoryMetadataRepository.DeleteForDirectory(dir);
                        // Delete jump actions
                        unitOfWork.CyleVelDirectoryMetaDataJumpActionRepository.DeleteForDirectory(dir);
                        // Delete metadata of all files
                        unitOfWork.CyleVelFileMetadataRepository.DeleteForDirectory(dir);
                        // Delete all file action jumps
                        unitOfWork.CyleVelFileMetaDataJumpRepository.DeleteForDirectory(dir);
                        // Delete from quarantine if exists
                        var quarantineItem = unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(dir.DirectoryName);
                        if (quarantineItem != null)
                        {
                            unitOfWork.CyleVelQuarantineItemRepository.Delete(quarantineItem);
                        }
                        IocContainer.Get<Error.IErrorManager>().ClearErrors(dir.DirectoryName);                        
                    }

                    // All record removals are written in one SaveChanges before anything on disk
                    // is touched. If this save throws, no file is deleted.
                    unitOfWork.SaveChanges("RemoveDirectoryRequest");

                    // 3. Delete files                                        
                    bool couldNotAccessSomeFiles = false;
                    // Each file is deleted on its own, so one file that cannot be deleted does not
                    // stop the rest.
                    foreach (string directoryName in Directory.GetFiles(directory.DirectoryName,
                        "*.*", System.IO.SearchOption.AllDirectories))
                    {
                        try
                        {
                            // The second argument makes AlphaFS delete read-only files as well.
                            File.Delete(directoryName, true);
                        }
                        catch (Exception e)
                        {
                            couldNotAccessSomeFiles = true;
                        }
                    }

                    // 4. Delete folder
                    if (couldNotAccessSomeFiles)
                    {
                        // When any file failed, the folder and the failed files stay on disk and
                        // the user is warned. The database records are already gone at this point.
                        MessageBox.Show(IocContainer.Get<ITranslationManager>()
                            .Translate("Sharing_Remove_Directory_Access",
                                    IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                                    directory.DirectoryName).ToString(), IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        // Recursive delete that also removes read-only entries. It is reached only
                        // when every file deletion succeeded.
                        Directory.Delete(directory.DirectoryName, true, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error DeleteAccessRevokedDirectory: " + e.Message);
                    Logger.Verbose(e.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the deepest folder that every path starts with as a string prefix. The first
        /// path sets the start: the path itself if it is an existing folder, otherwise its parent;
        /// a path that no longer exists counts as a file. Each further path is made full and walks
        /// the candidate up one level until it matches. If the candidate runs out, the method
        /// throws. Example: C:\A\B\x.txt then C:\A\C\y.txt gives C:\A\B, then C:\A.
        /// </summary>
        private static string FindCommonParentPath(string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                throw new ArgumentException("The paths array is null or empty.");
            }

            FileAttributes attr = FileAttributes.Normal;
            if (Alphaleonis.Win32.Filesystem.File.Exists(paths[0]) || Alphaleonis.Win32.Filesystem.Directory.Exists(paths[0]))
            {
                attr = Alphaleonis.Win32.Filesystem.File.GetAttributes(paths[0]);
            }            

            string commonPath = null;
            if (attr.HasFlag(FileAttributes.Directory))
            {
                commonPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(paths[0]);
            }
            else
            {
                commonPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(paths[0]);
            }

            for (int i = 1; i < paths.Length; i++)
            {
                string currentPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(paths[i]);

                while (!currentPath.StartsWith(commonPath))
                {
                    commonPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(commonPath);

                    if (string.IsNullOrEmpty(commonPath))
                    {
                        throw new ArgumentException("No common parent path found.");
                    }
                }
            }

            return commonPath;
        }
    }
}
