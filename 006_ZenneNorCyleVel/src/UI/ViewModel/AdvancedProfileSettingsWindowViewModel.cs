/*
 * View model for a dialog showing one FolderMapping. The constructor subscribes to the mapping's
 * MainFolderPathChanged event, loads theme icons and copies the main folder path into LocalFolder,
 * while OK removes the subscription before closing. One command lets the user pick a new main
 * folder, rewrites the mapping's paths, saves them through IConfiguration and creates the new
 * local folder. The other opens a sync-folder selection window and recursively deletes the local
 * folders of mappings the configuration drops. Errors are logged, and only the change-folder
 * command also shows them in a message box.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media;
using System.Windows.Input;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class AdvancedProfileSettingsWindowViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and used for ClientProductName; the command handlers
        /// resolve IConfiguration again from the container.
        /// </summary>
        private readonly IConfiguration _config;
        private FolderMapping _folderMapping;
        private ImageSource _localFolderImage;
        private string _localFolder;
        private ImageSource _syncImage;
        private ImageSource _syncFolderImage;
        private ICommand _changeLocalFolderCommand;
        private ICommand _selectSyncFolderCommand;
        private ICommand _okCommand;

        public AdvancedProfileSettingsWindowViewModel(FolderMapping mapping)
        {
            FolderMapping = mapping;
            // The handler is removed only in OkInternal.
            FolderMapping.MainFolderPathChanged += FolderMapping_MainFolderPathChanged;

            _config = IocContainer.Get<IConfiguration>();

            IIconTheme theme = IocContainer.Get<IIconTheme>();
            SyncImage = theme.PreferencesSyncDialogStatusOn;
            SyncFolderImage = theme.PreferencesSyncDialogFolderCyleVel;
            LocalFolderImage = theme.PreferencesSyncDialogFolderLocal;
            LocalFolder = FolderMapping.MainFolderPath;
        }

        /// <summary>
        /// Keeps LocalFolder in step with the mapping when its main folder path changes.
        /// </summary>
        void FolderMapping_MainFolderPathChanged()
        {
            LocalFolder = FolderMapping.MainFolderPath;
            OnPropertyChanged("LocalFolder");
        }

        public FolderMapping FolderMapping
        {
            get { return _folderMapping; }
            set
            {
                _folderMapping = value;
                OnPropertyChanged("FolderMapping");
            }
        }

        public ImageSource LocalFolderImage
        {
            get { return _localFolderImage; }
            set
            {
                _localFolderImage = value;
                OnPropertyChanged("LocalFolderImage");
            }
        }

        public ImageSource SyncImage
        {
            get { return _syncImage; }
            set
            {
                _syncImage = value;
                OnPropertyChanged("SyncImage");
            }
        }

        public ImageSource SyncFolderImage
        {
            get { return _syncFolderImage; }
            set
            {
                _syncFolderImage = value;
                OnPropertyChanged("SyncFolderImage");
            }
        }

        public ICommand ChangeLocalFolderCommand
        {
            get
            {
                // Each command is created on first access and cached, so every binding gets the
                // same instance.
                if (_changeLocalFolderCommand == null)
                {
                    _changeLocalFolderCommand = new RelayCommand(ChangeLocalFolderCommandInternal);
                }
                return _changeLocalFolderCommand;
            }
        }

        public ICommand SelectSyncFolderCommand
        {
            get
            {
                if (_selectSyncFolderCommand == null)
                {
                    _selectSyncFolderCommand = new RelayCommand(SelectSyncFolderCommandInternal);
                }
                return _selectSyncFolderCommand;
            }
        }

        public ICommand OkCommand
        {
            get
            {
                if(_okCommand == null)
                {
                    _okCommand = new RelayCommand(OkInternal);
                }
                return _okCommand;
            }
        }

        public ImageSource IconLogo
        {
            // Resolves the theme on every read rather than caching the image.
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }

        public string LocalFolder
        {
            get { return _localFolder; }
            set 
            { 
                _localFolder = value;
                OnPropertyChanged("LocalFolder");
            }
        }

        public string ClientProductName
        {
            get { return _config.ApplicationName; }
        }

        private void OkInternal(object obj)
        {
            // The null check lets OK run even when the mapping was never set.
            if (FolderMapping != null)
            {
                FolderMapping.MainFolderPathChanged -= FolderMapping_MainFolderPathChanged;
            }
            OnRequestClosing(null);
        }

        private void SelectSyncFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("About to show select sync folder dialog (Wizard)...");

                if (FolderMapping != null)
                {
                    Logger.Verbose("Current profile is {0}", FolderMapping.ShortDescription);

                    var selectFolderWindow = new SelectFolderToSynchronizeWindow(FolderMapping.Account);
                    bool? dialogResult = selectFolderWindow.ShowDialog();

                    // GetValueOrDefault is true only when the dialog returned true, so the save
                    // branch runs only for an OK result.
                    if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                    {
                        try
                        {                            
                            var newFolderMappings = selectFolderWindow.FolderMappings;

                            Logger.Verbose("About to save new chosen foldermappings...");

                            if (newFolderMappings != null)
                            {
                                IConfiguration config = IocContainer.Get<IConfiguration>();
                                // The configuration returns the mappings to drop for this LinkID,
                                // and each local folder is deleted recursively with its contents.
                                // The first failure ends the loop, leaving the remaining folders
                                // in place, and is logged by the inner catch.
                                var foldersToDelete = config.ConsolidateFolderMappingsAfterNewSelection(FolderMapping.LinkID, newFolderMappings);

                                foreach (var f in foldersToDelete)
                                {
                                    Logger.Verbose("Deleting directory: {0}", f.LocalFolderPath);

                                    Directory.Delete(f.LocalFolderPath, true);
                                }
                            }
                            else
                            {
                                Logger.Verbose("New foldermappings are null...");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error select sync folder command internal: {0}", ex.Message);
                            Logger.Verbose(ex.StackTrace);
                        }
                    }
                }
                else
                {
                    // A missing mapping is logged with an empty message.
                    Logger.Error("");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error select sync folder command internal: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private void ChangeLocalFolderCommandInternal(object obj)
        {
            string newMainFolder = null;
            
            try
            {
                Logger.Verbose("Trying to change local folder (Wizard)...");
                // FolderMapping is used without a null check; any resulting exception lands in the
                // catch below and is shown to the user.
                Logger.Verbose("Foldermapping is: {0}", FolderMapping.ShortDescription);

                var oldMainFolder = FolderMapping.MainFolderPath;

                FolderBrowserDialog openDir = new FolderBrowserDialog();
                openDir.SelectedPath = oldMainFolder;                
                DialogResult dr = openDir.ShowDialog();

                if (dr == DialogResult.OK)
                {
                    // A backslash is appended, so "D:\Sync" becomes "D:\Sync\"; the plain string
                    // comparison detects the same folder only if oldMainFolder is stored with the
                    // trailing backslash too.
                    newMainFolder = string.Format("{0}\\", openDir.SelectedPath);

                    Logger.Verbose("New local folder should be: {0}", newMainFolder);
                    // The else branch runs when the same folder was picked, while a cancelled
                    // dialog skips both branches.
                    if (newMainFolder != oldMainFolder)
                    {
                        Logger.Verbose("Unlocking mapping...");

                        // Runs before any path on the mapping changes and before the new folder is
                        // created.
                        DirectoryManager.Instance.UnlockAll();

                        var config = IocContainer.Get<IConfiguration>();

                        // Replace swaps every occurrence of the old main path, so with old
                        // "C:\Sync\", new "D:\Data\" and local "C:\Sync\Team\", the local path
                        // becomes "D:\Data\Team\".
                        FolderMapping.LocalFolderPath = FolderMapping.LocalFolderPath.Replace(oldMainFolder, newMainFolder);
                        FolderMapping.MainFolderPath = newMainFolder;

                        Logger.Verbose("Changing local folder for mapping {0} to {1}", FolderMapping.ShortDescription, FolderMapping.LocalFolderPath);

                        // The configuration is saved before the directory is created, so if
                        // creation throws, the stored mapping already points to the new path.
                        config.UpdateFolderMappings(new[] {FolderMapping});
                        if (!Directory.Exists(FolderMapping.LocalFolderPath))
                        {
                            Directory.CreateDirectory(FolderMapping.LocalFolderPath);
                        }
                    }
                    else
                    {
                        Logger.Verbose("User canceled choosing folder...");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the change-folder command are shown to the user as well as logged.
                System.Windows.MessageBox.Show(ex.Message, IocContainer.Get<IConfiguration>().ApplicationName,MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Error("Error changing local folder (Wizard): {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }
    }
}
