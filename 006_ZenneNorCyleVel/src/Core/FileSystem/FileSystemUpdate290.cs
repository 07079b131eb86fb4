/*
 * For each account not yet marked "2.9.0", walks every folder mapping's local folder and all its
 * subfolders. It deletes desktop.ini wherever the folder has directory metadata not flagged
 * DefaultFolder, then marks the account done. Configurations other than RegistryConfiguration get
 * no work and a true result. An exception, such as a mapping folder that does not exist, returns
 * false, and that account stays unmarked so it is retried.
 */
using System;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using System.Collections.Generic;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class FileSystemUpdate290 : IFileSystemUpdateTask
    {
        public string Description => $"Adjusting file system according to rootfolder path handling";

        public string Name => $"File system updater for rootfolder path handling";
        

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            try
            {
                Logger.Verbose($"About to update file system for CyleVel 2.9.0");

                if (configuration is RegistryConfiguration)
                {
                    // GO THROUGH ALL ACCOUNTS
                    var accounts = DirectoryManager.Instance.Accounts;

                    foreach (var account in accounts)
                    {
                        // SKIP IF THE UPDATE WAS ALREADY RUN
                        if (!configuration.HasUpdateRun($"2.9.0", account.Id))
                        {
                            // FOR ALL FOLDER MAPPINGS IN AN ACCOUNT
                            foreach (var folderMapping in account.FolderMappings)
                            {
                                // One unit of work per mapping, used here only for metadata
                                // lookups.
                                using (var worker = IocContainer.Get<IUnitOfWork>())
                                {
                                    // GRAB LOCAL FOLDER PATH FROM FOLDER MAPPING AND ALL SUBDIRECTORIES
                                    var localFolders = new List<string> { folderMapping.LocalFolderPath };
                                    // The recursive listing includes every nested folder; a
                                    // missing mapping folder throws and aborts the whole update.
                                    localFolders.AddRange(AlphaFS.Directory.GetDirectories(folderMapping.LocalFolderPath, "*", System.IO.SearchOption.AllDirectories));

                                    foreach (var localFolder in localFolders)
                                    {
                                        // PROCESS LOCAL FOLDERS AND DELETE DESKTOP.INI TO PREVENT ISSUES WITH SYNC TP AFTER CHANGIN ROOT FOLDER

                                        var metadata = worker.CyleVelDirectoryMetadataRepository.FindByName(localFolder.EndsWith("\\")
                                            ? localFolder : localFolder + "\\");

                                        // Folders with no metadata, or flagged DefaultFolder, keep
                                        // their desktop.ini.
                                        if (metadata != null && !metadata.DefaultFolder)
                                        {
                                            var iniLocation = localFolder.EndsWith("\\") 
                                                ? localFolder + "desktop.ini"
                                                : localFolder + "\\desktop.ini";

                                            if (AlphaFS.File.Exists(iniLocation))
                                            {
                                                AlphaFS.File.Delete(iniLocation);
                                            }
                                        }
                                    }
                                }
                            }

                            // SET THIS UPDATE TO COMPLETE AND SAVE CHANGES
                            configuration.SetRunUpdate($"2.9.0", account.Id);
                        }

                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Error updating file system: {e.Message}");
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

    }
}
