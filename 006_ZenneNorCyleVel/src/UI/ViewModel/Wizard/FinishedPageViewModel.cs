/*
 * Backs the last wizard page, which finishes setting up the folder mapping handed over by the
 * previous page and then starts synchronizing. On activation it fills that mapping with the
 * default remote root folder and a local folder under the default directory. It then validates and
 * stores the mapping, creates the folder and adds an Explorer favorite. While the page is open the
 * user can pick other remote folders or move the local folder, and the mapping's favorite or
 * navigation pane entry follows that move. Finish logs in once to cache remote settings, then
 * raises the finished event with delegates that open the folder and start sync, and starts a
 * background update check. Every command works on the folderMapping field, which only
 * ActivateInternal sets, so activation must come before any command.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Favorites;
using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Update;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

#endregion

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class FinishedPageViewModel : PageViewModel
    {
        private readonly IConfiguration configuration;
        /// <summary>
        /// Built once in the constructor and handed to the wizard framework inside the finish or
        /// previous-page event arguments, to be called later.
        /// </summary>
        private readonly Func<bool> openCyleVelFolderAction;
        private readonly Func<bool> startSyncAction;
        /// <summary>
        /// Starts true, so the local folder is opened on finish unless the user clears the option.
        /// </summary>
        private bool openCyleVelFolder = true;
        private ICommand finishCommand;
        private FolderMapping folderMapping;
        private List<FolderMapping> additionalFolderMappings;
        private ICommand previousPageCommand;
        private ITranslationManager translationManager;
        private ICommand advancedCommand;
        /// <summary>
        /// Chooses which branch FinishInternal takes; when true, the folder-opening action is left
        /// out and the preferences window is brought forward.
        /// </summary>
        private readonly bool openPreferences;
        private ICommand _changeLocalFolderCommand;
        private ICommand _selectSyncFolderCommand;
        private ICommand _backCommand;
        /// <summary>
        /// Backing field for SelectedIndex; BackCommand sets it to 0 and AdvancedCommand sets it to
        /// 1.
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Dependencies come from the IoC container instead of the constructor, so the container
        /// must be set up before this page is created.
        /// </summary>
        public FinishedPageViewModel()
        {
            startSyncAction = StartSynchronizing;
            openCyleVelFolderAction = OpenCyleVelFolderInternal;

            configuration = IocContainer.Get<IConfiguration>();
            translationManager = IocContainer.Get<ITranslationManager>();
        }

        public string LocalFolder
        {
            // Falls back to an empty string before activation, when no mapping has been received
            // yet.
            get { return folderMapping == null ? string.Empty : folderMapping.MainFolderPath; }
        }

        public string ApplicationName
        {
            get { return configuration.ApplicationName; }
        }

        public ICommand PreviousPageCommand
        {
            get
            {
                if (previousPageCommand == null)
                    previousPageCommand = new RelayCommand(x => PreviousPageInternal());

                return previousPageCommand;
            }
        }

        public ICommand FinishCommand
        {
            get
            {
                if (finishCommand == null)
                    finishCommand = new RelayCommand(FinishInternal);

                return finishCommand;
            }
        }

        public ICommand AdvancedCommand
        {
            get
            {
                if (advancedCommand == null)
                    advancedCommand = new RelayCommand(AdvancedCommandInternal);

                return advancedCommand;
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public ICommand SelectSyncFolderCommand
        {
            get
            {
                if (_selectSyncFolderCommand == null)
                    _selectSyncFolderCommand = new RelayCommand(SelectSyncFolderCommandInternal);

                return _selectSyncFolderCommand;
            }
        }

        /// <summary>
        /// The three visibility properties use Hidden rather than Collapsed, so a disallowed
        /// control still takes up its layout space.
        /// </summary>
        public Visibility CustomizeFolderSettingsVisibility
        {
            get
            {
                return configuration.CustomizeFolderSettingsAllowed ? 
                    Visibility.Visible : 
                    Visibility.Hidden;
            }
        }

        public Visibility ChangeLocalSyncFolderVisibility
        {
            get
            {
                return configuration.ChangeLocalSyncFolderAllowed ? 
                    Visibility.Visible : 
                    Visibility.Hidden;
            }
        }

        public Visibility ChangeFoldersToSyncVisibility
        {
            get
            {
                return configuration.ChangeFoldersToSyncAllowed ? 
                    Visibility.Visible : 
                    Visibility.Hidden;
            }
        }

        /// <summary>
        /// Any error is logged and not shown to the user, so a failed dialog or save leaves the
        /// page as it was.
        /// </summary>
        private void SelectSyncFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("About to show select sync folder dialog (Wizard)...");

                if (folderMapping != null)
                {
                    Logger.Verbose("Current profile is {0}", folderMapping.ShortDescription);

                    // The dialog is scoped to the account of the mapping being set up.
                    var window = new SelectFolderToSynchronizeWindow(folderMapping.Account);

                    if (window.ShowDialog() == true)
                    {
                        try
                        {
                            // Only a confirmed dialog is acted on; a null result is logged and
                            // skipped, so the stored mappings stay as they are.
                            var mappings = window.FolderMappings;
                            Logger.Verbose("About to save new chosen foldermappings...");
                            if (mappings != null)
                            {
                                // Merges the new selection into the stored mappings under this
                                // mapping's LinkID.
                                IocContainer.Get<IConfiguration>().ConsolidateFolderMappingsAfterNewSelection(folderMapping.LinkID, mappings);
                            }
                            else
                            {
                                Logger.Verbose("New foldermappings are null...");
                            }

                        }
                        catch (Exception x)
                        {
                            Logger.Error("Error select sync folder command internal: {0}", x.Message);
                            Logger.Verbose(x.StackTrace);
                        }
                    }
                }
                else
                {
                    Logger.Error(""); 
                }
            }
            catch (Exception x)
            {
                Logger.Error("Error select sync folder command internal: {0}", x.Message);
                Logger.Verbose(x.StackTrace);
            }
        }

        public ICommand ChangeLocalFolderCommand
        {
            get
            {
                if (_changeLocalFolderCommand == null)
                    _changeLocalFolderCommand = new RelayCommand(ChangeLocalFolderCommandInternal);

                return _changeLocalFolderCommand;
            }
        }

        /// <summary>
        /// Moves the mapping to a folder the user picks. The whole method is wrapped in one try
        /// block, and any exception is shown in a message box as well as logged.
        /// </summary>
        private void ChangeLocalFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("Trying to change local folder (Wizard)...");
                Logger.Verbose("Foldermapping is: {0}", folderMapping.ShortDescription);

                var configuration = IocContainer.Get<IConfiguration>();
                var currentMainFolder = folderMapping.MainFolderPath;

                // For example, if the current main folder is D:\Old\ and the user picks E:\New,
                // the new folder becomes E:\New\ and a local path of D:\Old\X\ becomes E:\New\X\.
                string newLocalFolder = null;
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    SelectedPath = currentMainFolder,
                    Description = IocContainer.Get<ITranslationManager>().Translate("Open_Folder_Info",
                            ApplicationName)
                        .ToString()
                };

                var result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog returns a path with no trailing backslash; one is added so the
                    // value matches the MainFolderPath format that SetDefaultOptions produces.
                    newLocalFolder = String.Format("{0}\\", folderBrowserDialog.SelectedPath);
                    Logger.Verbose("New local folder should be: {0}", newLocalFolder);

                    // Choosing the same folder again is treated like a cancel; only the log
                    // message follows.
                    if (newLocalFolder != currentMainFolder)
                    {
                        var mappings = configuration.GetFolderMappings(false);
                        // Plain string comparison against every stored mapping's main folder; a
                        // match stops the move and shows the folder-in-use message.
                        if (mappings.All(x => x.MainFolderPath != newLocalFolder))
                        {
                            Logger.Verbose("Unlocking mapping...");
                            // Locks are released before any path changes, so the old folder tree
                            // can be deleted at the end.
                            DirectoryManager.Instance.UnlockAll();

                            configuration = IocContainer.Get<IConfiguration>();
                            // Replace swaps every occurrence of the old main path in the local
                            // path, which keeps the subfolder under the new root.
                            folderMapping.LocalFolderPath = folderMapping.LocalFolderPath.Replace(currentMainFolder, newLocalFolder);
                            folderMapping.MainFolderPath = newLocalFolder;

                            Logger.Verbose("Changing local folder for mapping {0} to {1}", folderMapping.ShortDescription, folderMapping.LocalFolderPath);

                            // Explorer integration is moved in one of two ways: either the
                            // navigation pane entry is rebuilt, or the plain favorite is swapped.
                            if (Globals.NavigationPaneEntryPossible)
                            {
                                // The shortcut target is either the main folder itself or its
                                // Globals.MyFilesString subfolder, depending on ShortcutToRoot;
                                // SetDefaultOptions picks its target the same way.
                                var favoriteDirectoryInformation = configuration.ShortcutToRoot
                                    ? new DirectoryInfo(folderMapping.MainFolderPath)
                                    : new DirectoryInfo(Path.Combine(folderMapping.MainFolderPath,
                                        Globals.MyFilesString));

                                Logger.Verbose("Trying to delete navigation pane entry for GUID: {0}", folderMapping.NavPaneGUID);
                                // The old entry is removed by the GUID stored on the mapping. The
                                // new entry's GUID is saved back onto the mapping before the
                                // mapping is persisted below.
                                NavigationPaneEntry.DeleteNavigationPaneEntry(folderMapping.NavPaneGUID);

                                Logger.Verbose("trying to generate navigation pane entry ({0}) ({1}) {2}",
                                    favoriteDirectoryInformation.Name, favoriteDirectoryInformation.FullName,
                                    ((BitmapImage)
                                     IocContainer.Get<IIconTheme>().CyleVelLogo)
                                        .UriSource.LocalPath);

                                folderMapping.NavPaneGUID = NavigationPaneEntry.GenerateNavigationPaneEntry(
                                    configuration.ApplicationName,
                                    favoriteDirectoryInformation.FullName,
                                    ((BitmapImage)
                                        IocContainer.Get<IIconTheme>().CyleVelLogo)
                                        .UriSource.LocalPath);

                            }
                            else
                            {
                                var favoriteDirectoryInformation = configuration.ShortcutToRoot
                                    ? new DirectoryInfo(folderMapping.MainFolderPath)
                                    : new DirectoryInfo(Path.Combine(folderMapping.MainFolderPath,
                                        Globals.MyFilesString));

                                // The old favorite is looked up by folder name only. The new
                                // folder has the same final component, so the name matches when
                                // ShortcutToRoot is false.
                                IocContainer.Get<IFavorites>().RemoveFromWindowsExplorerFavorites(
                                    favoriteDirectoryInformation.Name);

                                IocContainer.Get<IFavorites>().AddToWindowsExplorerFavorites(configuration.ApplicationName,
                                    favoriteDirectoryInformation.FullName, null);
                            }
                            // The mapping is saved before the new folder is created and before the
                            // old one is deleted.
                            configuration.UpdateFolderMappings(new[] { folderMapping });

                            if (!Directory.Exists(folderMapping.LocalFolderPath))
                                Directory.CreateDirectory(folderMapping.LocalFolderPath);

                            // The old main folder and everything under it is deleted, not copied;
                            // errors are only logged by DeleteDirectory.
                            DeleteDirectory(currentMainFolder);
                        }
                        else
                        {
                            // The translated text takes a newline as its {0} argument.
                            MessageBox.Show(string.Format(translationManager.Translate("Preferences_Folder_Used").ToString(),
                                Environment.NewLine), configuration.ApplicationName, MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {
                        Logger.Verbose("User canceled choosing folder...");
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Logger.Error("Error changing local folder (Wizard): {0}", x.Message);
                Logger.Verbose(x.StackTrace);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                    _backCommand = new RelayCommand(BackCommandInternal);

                return _backCommand;
            }
        }

        private void BackCommandInternal(object obj)
        {
            // Back and Advanced only switch SelectedIndex between 0 and 1; the view decides what
            // each index shows.
            SelectedIndex = 0;
        }

        private void AdvancedCommandInternal(object obj)
        {
            SelectedIndex = 1;
        }

        public bool OpenCyleVelFolder
        {
            get { return openCyleVelFolder; }
            set { openCyleVelFolder = value; OnPropertyChanged("OpenCyleVelFolder"); }
        }

        private void folderMapping_LocalFolderPathChanged()
        {
            OnPropertyChanged("LocalFolder");
        }

        private void PreviousPageInternal()
        {
            // The mapping and the extra mappings go back under the same keys ActivateInternal
            // reads, so the previous page gets the mapping with the changes made here.
            OnPreviousPage(new PageViewModelEventArgs
            {
                Actions = new List<Func<bool>> {startSyncAction}.ToArray(),
                NavigationParameter = new Dictionary<string, NavigationParameter>()
                {
                    {"DefaultFolderMapping", new NavigationParameter() { Value = folderMapping}},
                    {"AdditionalFolderMappings", new NavigationParameter() { Value = additionalFolderMappings}}
                }
            });
        }

        /// <summary>
        /// Remote settings are fetched first and the update check runs last. A failed login is only
        /// logged and does not stop finishing.
        /// </summary>
        private void FinishInternal(object obj)
        {
            GetRemoteSettings(folderMapping);

            if (openPreferences)
            {
                OnFinished(new PageViewModelEventArgs
                {
                    Actions = new List<Func<bool>> {startSyncAction}.ToArray()
                });

                // Setting Topmost to true and then false brings the preferences window to the
                // front without leaving it always on top.
                var window = CreateViewService.FindWindow<PreferencesWindowViewModel>();
                if (window != null)
                {
                    window.Activate();
                    window.Topmost = true;
                    window.Topmost = false;
                    window.Focus();
                }
            }
            else
            {
                OnFinished(new PageViewModelEventArgs
                {
                    Actions = new List<Func<bool>> {openCyleVelFolderAction, startSyncAction}.ToArray()
                });
            }

            CheckForUpdates();
        }

        /// <summary>
        /// Logs in with the mapping's account, caches its remote settings in
        /// Globals.RemoteCapabilities under the LinkID, then logs out with that account's executor.
        /// </summary>
        private void GetRemoteSettings(FolderMapping mapping)
        {
            var executorLogic = IocContainer.Get<IConnectionManager>();
            var loginManager = IocContainer.Get<ILoginManager>();

            Logger.Verbose("Trying login for {0}", mapping.ShortDescription);

            if (loginManager.Login(mapping.Account, null))
            {
                Logger.Verbose("Login successful");
                var settings = RemoteSettingsCache.GetSettings(mapping.Account);
                Globals.RemoteCapabilities.Add(mapping.LinkID, settings);
                loginManager.Logout(executorLogic.GetExecutor(mapping.Account, true));
                Logger.Verbose("Logout");
            }
            else
            {
                Logger.Error("Login failed");
            }
        }

        /// <summary>
        /// Marks the wizard as completed before starting. If Continue reports false, a full Start
        /// is tried. The method returns true whenever nothing throws, even when Continue fails and
        /// Start runs; it returns false only after an exception, which is shown and logged.
        /// </summary>
        private bool StartSynchronizing()
        {
            try
            {
                configuration.WizardCompleted = true;

                var success = StartStopFacade.Continue();

                if (!success)
                    StartStopFacade.Start();

                return true;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Logger.Error(x.Message);
                Logger.Verbose(x.StackTrace);
                return false;
            }
        }

        private bool OpenCyleVelFolderInternal()
        {
            try
            {
                // When the option is off this still returns true, so the action counts as done.
                if (OpenCyleVelFolder)
                    Process.Start(folderMapping.LocalFolderPath);

                return true;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Logger.Error(x.Message);
                Logger.Verbose(x.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Both keys must be present in the parameters, or the dictionary indexer throws. The
        /// return value of SetDefaultOptions is not checked, so the handler is subscribed and
        /// LocalFolder refreshed even after a failure.
        /// </summary>
        protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter,
            NavigationDirection direction)
        {
            folderMapping = (FolderMapping) navigationParameter["DefaultFolderMapping"].Value;
            additionalFolderMappings = (List<FolderMapping>)navigationParameter["AdditionalFolderMappings"].Value;

            SetDefaultOptions();

            // DeActivateInternal removes this handler, which keeps a single subscription when the
            // page is entered again.
            folderMapping.MainFolderPathChanged += folderMapping_MainFolderPathChanged;
            OnPropertyChanged("LocalFolder");
        }

        private void folderMapping_MainFolderPathChanged()
        {
            OnPropertyChanged("LocalFolder");
        }

        /// <summary>
        /// Only the MainFolderPathChanged subscription is undone here; the folder, favorite and
        /// stored mapping created on activation remain.
        /// </summary>
        protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
        {
            if (folderMapping != null)
                folderMapping.MainFolderPathChanged -= folderMapping_MainFolderPathChanged;
        }

        /// <summary>
        /// Runs on every activation and replaces any paths already on the mapping. Steps after a
        /// failing one are skipped, the error is shown and false is returned. Validation failure
        /// goes through the same path by throwing.
        /// </summary>
        private bool SetDefaultOptions()
        {
            try
            {
                var defaultRoot = IocContainer.Get<ILocalDefaultDirectory>().GetLocalDefaultDirectory();

                folderMapping.RemoteFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(folderMapping);
                folderMapping.RemoteFolderName = InfostoreDefaultFolder.GetDefaultRootFolderTitle(folderMapping);
                folderMapping.LocalFolderPath = defaultRoot;
                // For example, a default directory of C:\Sync gives C:\Sync\ as MainFolderPath.
                // The next statement then makes LocalFolderPath C:\Sync\ followed by
                // Globals.MyFilesString and a backslash. A default of C:\Sync\ gives the same two
                // results.
                folderMapping.MainFolderPath = folderMapping.LocalFolderPath.EndsWith("\\")
                    ? folderMapping.LocalFolderPath
                    : String.Format("{0}{1}", folderMapping.LocalFolderPath, "\\");
                folderMapping.LocalFolderPath += folderMapping.LocalFolderPath.EndsWith("\\") ?
                    String.Format("{0}{1}", Globals.MyFilesString, "\\") :
                    String.Format("{0}{1}{0}", "\\", Globals.MyFilesString);

                string message;
                var validationSucceeded = IocContainer.Get<IFolderMappingValidationSet>().ValidateFolderMappings(folderMapping, out message);
                if (!validationSucceeded)
                    throw new Exception(message);

                // An existing copy is removed before the add, so coming back to this page does not
                // store the mapping twice.
                if (configuration.FolderMappingExists(folderMapping))
                    configuration.RemoveFolderMappings(new[] {folderMapping});

                if (!Directory.Exists(folderMapping.LocalFolderPath))
                    Directory.CreateDirectory(folderMapping.LocalFolderPath);

                configuration.AddFolderMappings(new[] { folderMapping });

                // Runs after the mapping is added, so the folder consolidation sees the new
                // mapping.
                DirectoryManager.Instance.ConsolidateFolders();

                var favorites = IocContainer.Get<IFavorites>();

                var favoriteDirectoryInformation = configuration.ShortcutToRoot
                    ? new DirectoryInfo(folderMapping.MainFolderPath)
                    : new DirectoryInfo(Path.Combine(folderMapping.MainFolderPath,
                        Globals.MyFilesString));

                // Unlike the favorite added when the folder is moved, this one is tied to the
                // mapping's account.
                favorites.AddToWindowsExplorerFavorites(configuration.ApplicationName, 
                    favoriteDirectoryInformation.FullName, folderMapping.Account);

                // Records this mapping against the two version strings, keyed by Id for one and by
                // LinkID for the other.
                configuration.SetRunUpdate("2.0.0", folderMapping.Id);
                configuration.SetRunUpdate("2.2.0", folderMapping.LinkID);

                return true;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Logger.Error(x.Message);
                Logger.Verbose(x.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Removes a tree from the bottom up and clears attributes first, so read-only files can be
        /// deleted. Each level catches its own errors: a child that fails is logged, and the
        /// parent's non-recursive delete of a now non-empty folder then fails and is logged too.
        /// </summary>
        private void DeleteDirectory(string target_dir)
        {
            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, false);
            }
            catch (Exception x)
            {
                Logger.Error("Error deleting directory \"{0}\": {1}", target_dir, x.Message);
                Logger.Verbose(x.StackTrace);
            }
        }

        /// <summary>
        /// async void, so FinishInternal does not wait for it; every exception is caught here,
        /// because an uncaught one would otherwise go to the dispatcher.
        /// </summary>
        private async void CheckForUpdates()
        {
            try
            {
                bool noUpdatesAvailable = true;
                var update = await UpdateAccess.IsUpdatesAvailable();

                // Any non-null result counts as an available update.
                if (update != null)
                    noUpdatesAvailable = false;

                if (!noUpdatesAvailable)
                {
                    var translationManager = IocContainer.Get<ITranslationManager>();
                    var configuration = IocContainer.Get<IConfiguration>();
                    
                    var balloonTitle = configuration.ApplicationName;
                    var balloonMessage =
                        string.Format(translationManager.Translate("Preferences_Update_UpdateAvailable").ToString(),
                            configuration.ApplicationName);
                    // Clicking the balloon opens preferences as a dialog and selects the tab named
                    // TabItemAbout. This relies on the created view being a PreferencesWindow.
                    var balloonClickAction = (Action) (() =>
                    {
                        var preferencesWindow = CreateViewService.ShowDialog<PreferencesWindowViewModel>(true, null);

                        ((PreferencesWindow)preferencesWindow).FocusMessageTabByName("TabItemAbout");
                    });

                    TrayIconService.ShowSystemBalloon(balloonTitle,
                        balloonMessage,
                        BalloonIcon.None,
                        balloonClickAction);
                }
            }
            catch (Exception x)
            {
                Logger.Error("Error checking for updates at startup: {0}", x.Message);
                Logger.Verbose(x.StackTrace);
            }
        }
    }
}
