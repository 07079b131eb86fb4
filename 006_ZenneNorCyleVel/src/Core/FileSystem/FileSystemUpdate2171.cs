/*
 * Per-account rebranding migration that runs only when the registry configuration's Company equals
 * the company field. For each account not yet marked "2.17.1-fileSystem", it renames oldAppName to
 * newAppName in the main folder on disk and in every mapping path, then saves the account. It next
 * rewrites database directory and file records to the new location and recreates the shell
 * navigation pane entry under a new GUID. ChangeDbEntries and ChangeNavigationPaneEntry log and
 * swallow their own exceptions. The account is therefore marked complete whenever the disk rename
 * and registry save succeed. An exception from the rename or registry steps returns false, leaving
 * that account unmarked for a later run.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Favorites;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using System;
using System.Linq;
using System.Windows.Media.Imaging;

using Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class FileSystemUpdate2171 : IFileSystemUpdateTask
    {
        /// <summary>
        /// Compared against RegistryConfiguration.Company to decide whether the rebranding applies;
        /// oldAppName and newAppName are the path substrings swapped below.
        /// </summary>
        private string company = "SoltaLin";
        private string oldAppName = "Mail Business Drive";
        private string newAppName = "Brivano Drive Pro";

        public string Description => "File system update for ZALVEZA branding";

        public string Name => "File system updater for ZALVEZA branding";

        public FileSystemUpdate2171()
        {

        }

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            try
            {
                Logger.Verbose($"About to update file system for CyleVel 2.17.1 (ZALVEZA branding)");

                // The pattern match both checks the type and binds registryConfiguration for the
                // company test and the later registry calls.
                if (configuration is RegistryConfiguration registryConfiguration && registryConfiguration.Company == company)
                {
                    // ZALVEZA BRANDING
                    // GET ALL ACCOUNTS
                    var accounts = DirectoryManager.Instance.Accounts;

                    foreach (var account in accounts)
                    {
                        // IF THE UPDATE HAS NOT BEEN PROCESSED YET
                        if (!registryConfiguration.HasUpdateRun($"2.17.1-fileSystem", account.Id))
                        {
                            // RENAMING FILE SYSTEM ON THE MAIN FOLDER PATH - "MAIN FOLDER NAME -> NEW MAIN FOLDER NAME"
                            var oldLocalMainFolderPath = account.MainFolderPath;
                            var newLocalMainFolderPath = account.MainFolderPath.Replace(oldAppName, newAppName);
                            // The folder is moved only when it exists and the name actually
                            // changes. Directory.Move throws if the new path already exists, and
                            // the outer catch then returns false before the account is marked.
                            if (Directory.Exists(oldLocalMainFolderPath) && oldLocalMainFolderPath != newLocalMainFolderPath)
                                Directory.Move(oldLocalMainFolderPath, newLocalMainFolderPath);

                            // CHANGING ACCOUNT MAIN FOLDER PATH IN THE REGISTRY
                            account.MainFolderPath = newLocalMainFolderPath;

                            // CHANING FOLDER MAPPING ABSOLUTE PATHS
                            foreach (var folderMapping in account.FolderMappings)
                            {
                                // Mapping paths get the same substring swap whether or not they
                                // lie under the main folder.
                                folderMapping.LocalFolderPath = folderMapping.LocalFolderPath.Replace(oldAppName, newAppName);
                            }

                            // APPLY CHANGES IN REGISTRY
                            registryConfiguration.UpdateAccounts(account);

                            // CHANGE CYLEVEL FOLDERS - FILES PATH IN DATABASE
                            if (oldLocalMainFolderPath != newLocalMainFolderPath)
                                ChangeDbEntries(oldLocalMainFolderPath, newLocalMainFolderPath, oldAppName, newAppName);

                            // CHANGING NAV PANE ENTRIES
                            ChangeNavigationPaneEntry(account, registryConfiguration);

                            // SET THE 2.17.1 UPDATE AS COMPLETE
                            registryConfiguration.SetRunUpdate($"2.17.1-fileSystem", account.Id);
                        }
                    }
                }
                else if (configuration is RegistryConfiguration)
                {
                    // A registry configuration for another company needs no work; non-registry
                    // configurations also return true without logging.
                    Logger.Verbose($"No ZALVEZA branding, no update necessary...");
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Error updating file system for CyleVel 2.17.1 (ZALVEZA branding): {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Finds every directory record under the old root and writes a renamed copy through
        /// Create, along with its files except ".drive-meta". It then deletes the record still
        /// under the old name, together with its files, their metadata and jump entries, the
        /// directory metadata, directory jump actions and virtual files. All changes are committed
        /// by one SaveChanges after the loop.
        /// </summary>
        private bool ChangeDbEntries(string oldLocalFolder, string newLocalFolder, string oldAppName, string newAppName)
        {
            try
            {
                using (var worker = IocContainer.Get<IUnitOfWork>())
                {
                    var componentsToChange = worker.CyleVelDirectoryRepository.FindForDirectory(oldLocalFolder.TrimEnd('\\'));

                    foreach (var component in componentsToChange)
                    {
                        var oldDirectoryName = component.DirectoryName;
                        var newBaseDirectory = newLocalFolder.TrimEnd('\\');
                        var newDirectoryName = (component.DirectoryName).Replace(oldLocalFolder.TrimEnd('\\'), newBaseDirectory);

                        // UPDATE DATABASE FOR DIRECTORY BASE ITEM
                        component.DirectoryName = newDirectoryName;
                        worker.CyleVelDirectoryRepository.Create(component);

                        // IF THERE WERE ANY FILES IN THIS FOLDER
                        // UPDATE DATABASE FOR FILE ITEMS
                        var filesToChange = worker.CyleVelFileRepository.FindForDirectory(oldDirectoryName).ToList();
                        filesToChange.ForEach(f =>
                        {
                            // ".drive-meta" entries are not carried to the new directory; they are
                            // removed with the old directory's files below.
                            if (f.FileName != ".drive-meta")
                            {
                                f.DirectoryName = newDirectoryName;
                                worker.CyleVelFileRepository.Create(f);
                            }
                        });

                        // REMOVE THE ENTRY STILL HOLDING THE OLD DIRECTORY NAME TOGETHER WITH ITS FILES
                        var oldDirectory = worker.CyleVelDirectoryRepository.FindByName(oldDirectoryName);
                        if (oldDirectory != null)
                        {
                            // File, metadata and jump entries under the old name are deleted only
                            // when the old directory record reports at least one file.
                            if (oldDirectory.Files != null && oldDirectory.Files.Count > 0)
                            {
                                foreach (var file in worker.CyleVelFileRepository.FindForDirectory(oldDirectoryName).ToList())
                                {
                                    var metadataEntry = worker.CyleVelFileMetadataRepository.FindByFullName(file.FullName);
                                    if (metadataEntry != null)
                                    {
                                        worker.CyleVelFileMetadataRepository.Delete(metadataEntry);
                                    }

                                    var metadataJumpActions = worker.CyleVelFileMetaDataJumpRepository.FindByFullName(file.FullName);
                                    if (metadataJumpActions != null)
                                    {
                                        worker.CyleVelFileMetaDataJumpRepository.Delete(metadataJumpActions.ToArray());
                                    }

                                    worker.CyleVelFileRepository.Delete(file);
                                }
                            }

                            worker.CyleVelDirectoryRepository.Delete(oldDirectory);
                        }

                        var directoryMetadata = worker.CyleVelDirectoryMetadataRepository.FindByName(oldDirectoryName);
                        if (directoryMetadata != null)
                        {
                            worker.CyleVelDirectoryMetadataRepository.Delete(directoryMetadata);
                        }

                        var directoryMetaJumps = worker.CyleVelDirectoryMetaDataJumpActionRepository.FindByName(oldDirectoryName);
                        worker.CyleVelDirectoryMetaDataJumpActionRepository.Delete(directoryMetaJumps.ToArray());

                        var virtualFolderFiles = worker.CyleVelFileRepository.FindVirtual(oldDirectoryName).ToList();
                        worker.CyleVelFileRepository.Delete(virtualFolderFiles.ToArray());
                    }

                    // Called once after every directory is processed; an exception before it skips
                    // this call and is logged as a false result.
                    worker.SaveChanges();

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error changing db entries while FS update 2.17.1: {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        private bool ChangeNavigationPaneEntry(Account account, RegistryConfiguration configuration)
        {
            try
            {
                var directory = configuration.ShortcutToRoot 
                    ? new DirectoryInfo(account.MainFolderPath) 
                    : new DirectoryInfo(Path.Combine(account.MainFolderPath, Globals.MyFilesString));

                Logger.Verbose("Trying to delete navigation pane entry for GUID: {0}", account.NavPaneGuid);
                NavigationPaneEntry.DeleteNavigationPaneEntry(account.NavPaneGuid);

                Logger.Verbose("trying to generate navigation pane entry ({0}) ({1}) {2}", directory.Name, directory.FullName, (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapFrame).Decoder.ToString().Replace("file:///", ""));
                var user = (account.AuthenticationHandler as CredentialAuthenticationHandler).Username;

                var displayMappings = string.Format("{0} ({1}, {2})", configuration.ApplicationName, user, new Uri(account.RemoteServer).Host);
                // Creates the entry with the same label, target folder and icon path, and stores
                // its GUID on the account before the registry update below.
                account.NavPaneGuid = NavigationPaneEntry.GenerateNavigationPaneEntry(displayMappings, directory.FullName, (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapFrame).Decoder.ToString().Replace("file:///", ""));

                // replace guid for that account in registry
                configuration.UpdateAccounts(account);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Error changing navigation pane entry while FS update 2.17.1: {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }
    }
}
