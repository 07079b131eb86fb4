/*
 * Drives the last wizard page, which receives a freshly set up account from the previous page,
 * fills in its default local folder and root mapping, and lets the user change the local folder,
 * choose the remote folders to sync, or go back. Activation fills the account and login fields
 * from the navigation parameters. FinishInternal then activates or pauses the account, persists
 * it, adds the Explorer entry, caches its remote settings and hands the open-folder and start-sync
 * actions to the wizard through OnFinished. The page keeps the current account in _account, and
 * the command handlers and finish steps all read and change it.
 */
namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    using ZenneNor.CyleVel.Configuration;
    using ZenneNor.CyleVel.Configuration.Favorites;
    using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
    using ZenneNor.CyleVel.Core;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.Error;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.FileSystem.Watching;
    using ZenneNor.CyleVel.Core.RemoteFolders;
    using ZenneNor.CyleVel.Core.RemoteSettings;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.i18n;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.CyleVel.Legal;
    using ZenneNor.CyleVel.UI.Theming;
    using ZenneNor.CyleVel.UI.View;
    using ZenneNor.CyleVel.UI.View.Helper;
    using ZenneNor.CyleVel.Update;
    using ZenneNor.PublicUI.WPF.MVVM;
    using ZenneNor.PublicUI.WPF.MVVM.Wizard;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using PublicTools = ZenneNor.Public.Tools;

    /// <summary>
    /// Page view model bound to the finished page; SelectedIndex switches between its welcome view
    /// and its advanced settings view.
    /// </summary>
    public class FinishedViewModel : CyleVelPageViewModel
    {
        private readonly IConfiguration configuration;
        private readonly Func<bool> openCyleVelFolderAction;
        private readonly Func<bool> startSyncAction;
        private ICommand finishCommand;
        private ICommand previousPageCommand;
        private ITranslationManager translationManager;
        private ICommand advancedCommand;
        /// <summary>
        /// Starts true, so the sync folder is opened after finishing unless the user clears the
        /// option.
        /// </summary>
        private bool openCyleVelFolder = true;
        private readonly bool openPreferences;
        private ICommand _changeLocalFolderCommand;
        private ICommand _selectSyncFolderCommand;
        private ICommand _backCommand;
        private Account _account;
        private string _username;
        private string _password;
        private string _serverUrl;
        private bool _isEmail;
        /// <summary>
        /// Guard against running FinishInternal twice while a finish is in progress; it is set at
        /// the start of FinishInternal and reset on the NTFS failure and at the end.
        /// </summary>
        private bool _finishButtonTapped;
        /// <summary>
        /// Page the wizard came from, used by PreviousPageInternal to pick which page to return to.
        /// </summary>
        private FlowDirection.WizardWindow _fromPage;
        /// <summary>
        /// Page before _fromPage, passed back when returning to the complete-data page so that page
        /// can in turn go back correctly.
        /// </summary>
        private FlowDirection.WizardWindow _fromPageBefore;
        private int _selectedIndex; // 0 - welcome page; 1 - advanced settings

        /// <summary>
        /// Bound path of the account root folder; it is empty until ActivateInternal has set
        /// _account, and it is refreshed through MainFolderPathChanged.
        /// </summary>
        public string LocalFolder
        {
            get
            {
                if (_account == null)
                {
                    return string.Empty;
                }

                return _account.MainFolderPath;
            }
        }

        public string ApplicationName
        {
            get { return configuration.ApplicationNameInApp; }
        }

        public ICommand PreviousPageCommand
        {
            get
            {
                return previousPageCommand ?? (previousPageCommand = new RelayCommand(x => PreviousPageInternal()));
            }
        }

        /// <summary>
        /// The command is created lazily and only while no finish is in progress; once created, the
        /// same instance is returned and FinishInternal ignores repeat taps itself.
        /// </summary>
        public ICommand FinishCommand
        {
            get
            {
                if (finishCommand == null && !_finishButtonTapped)
                {
                    finishCommand = new RelayCommand(FinishInternal);
                }

                return finishCommand;
            }
        }

        public ICommand AdvancedCommand
        {
            get
            {
                return advancedCommand ?? (advancedCommand = new RelayCommand(AdvancedCommandInternal));
            }
        }

        private void OpenFolderInternal(object obj)
        {
            if (!string.IsNullOrEmpty(LocalFolder))
            {
                System.Diagnostics.Process.Start(LocalFolder);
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

        public ImageSource AccountSetupImage
        {
            get { return IocContainer.Get<IIconTheme>().WizardAccountSetup; }
        }

        public bool ComboBoxActivateIsChecked { get; set; }

        public ICommand SelectSyncFolderCommand
        {
            get { return _selectSyncFolderCommand ?? (_selectSyncFolderCommand = new RelayCommand(SelectSyncFolderCommandInternal)); }
        }

        public Visibility CustomizeFolderSettingsVisibility
        {
            get
            {
                return configuration.CustomizeFolderSettingsAllowed ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility ChangeLocalSyncFolderVisibility
        {
            get
            {
                return configuration.ChangeLocalSyncFolderAllowed ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility ChangeFoldersToSyncVisibility
        {
            get
            {
                return configuration.ChangeFoldersToSyncAllowed ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hidden when there are no accounts or when every existing account is paused, and visible
        /// otherwise; for example, with two accounts of which one is paused, the activate option is
        /// shown.
        /// </summary>
        public Visibility ActivateAccountVisibility
        {
            get
            {
                return DirectoryManager.Instance.Accounts.Count == 0
                    ? Visibility.Hidden
                    : DirectoryManager.Instance.Accounts.All(a => a.IsPaused) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the remote folder picker for the current account and, on OK, saves the chosen
        /// mappings through the configuration; every exception is logged rather than shown.
        /// </summary>
        private void SelectSyncFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("About to show select sync folder dialog (Wizard)...");
                if (_account != null)
                {
                    Logger.Verbose("Current profile is {0}", _account.ShortDescription);
                    var view = new SelectFolderToSynchronizeWindow(_account);
                    var dialogResult = view.ShowDialog();
                    // ShowDialog returns a nullable bool, so only an explicit true counts as
                    // confirmation; closing the window counts as cancel.
                    if (dialogResult.HasValue && dialogResult.Value)
                    {
                        try
                        {
                            var folderMappings = view.FolderMappings;

                            Logger.Verbose("About to save new chosen foldermappings...");
                            // The flag marks that the next sync follows a new folder selection; it
                            // is cleared when the window returned no mappings.
                            if (folderMappings != null)
                            {
                                IocContainer.Get<IConfiguration>().ConsolidateFolderMappingsAfterNewSelection(_account, folderMappings);
                                Globals.IsInitialSyncAfterFolderSelection = true;
                            }
                            else
                            {
                                Logger.Verbose("New foldermappings are null...");
                                Globals.IsInitialSyncAfterFolderSelection = false;
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Error("Error select sync folder command internal: {0}", exc.Message);
                            Logger.Verbose(exc.StackTrace);
                        }
                    }
                }
                else
                {
                    Logger.Error("");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error select sync folder command internal: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        public ICommand ChangeLocalFolderCommand
        {
            get { return _changeLocalFolderCommand ?? (_changeLocalFolderCommand = new RelayCommand(ChangeLocalFolderCommandInternal)); }
        }

        /// <summary>
        /// Lets the user pick a parent folder, places an application-named subfolder in it and
        /// moves the account root and all its mapping paths there, refusing non-NTFS drives and
        /// folders another account already uses.
        /// </summary>
        private void ChangeLocalFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("Trying to change local folder (Wizard)...");

                Logger.Verbose("Foldermapping is: {0}", _account.ShortDescription);
                var config = IocContainer.Get<IConfiguration>();

                string newLocalFolder;
                string oldLocalFolder = _account.MainFolderPath;

                // Each pass shows the dialog once; the loop ends by break only when the new folder
                // is on an NTFS drive, and it returns when the user cancels or picks the current
                // folder.
                while (true) // We might get a non NTFS folder, therefore we check and allow reselect
                {
                    oldLocalFolder = _account.MainFolderPath;
                    string initialSelectDirectory = null;
                    try
                    {
                        // The dialog opens at the parent of the current root, with a trailing
                        // backslash; if the parent cannot be found the current root itself is
                        // used.
                        initialSelectDirectory = Alphaleonis.Win32.Filesystem.Directory.GetParent(_account.MainFolderPath).FullName + "\\";
                    }
                    catch (Exception)
                    {
                        initialSelectDirectory = _account.MainFolderPath;
                    }

                    newLocalFolder = null;

                    var folderDialog = new System.Windows.Forms.FolderBrowserDialog
                    {
                        SelectedPath = initialSelectDirectory,
                        Description =
                            IocContainer.Get<ITranslationManager>().Translate("Open_Folder_Info", ApplicationName).ToString()
                    };

                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The chosen path gets a trailing backslash and then the application name
                        // folder, so picking D:\Data with application name App gives D:\Data\App\.
                        newLocalFolder = folderDialog.SelectedPath.EndsWith("\\")
                            ? folderDialog.SelectedPath
                            : folderDialog.SelectedPath + "\\";
                        newLocalFolder = newLocalFolder + config.ApplicationName + "\\";

                        Logger.Verbose("New local folder should be: {0}", newLocalFolder);

                        // Picking the folder that already holds the account root is treated like a
                        // cancel.
                        if (newLocalFolder != oldLocalFolder)
                        {
                            // An existing folder of that name is not reused: the trailing
                            // backslash is removed so a unique sibling name can be made, then
                            // added back.
                            if (Alphaleonis.Win32.Filesystem.Directory.Exists(newLocalFolder))
                            {
                                newLocalFolder = DragAndDrop.MakeDirectoryNameUnique(newLocalFolder.EndsWith("\\") ? newLocalFolder.TrimEnd('\\') : newLocalFolder);
                                newLocalFolder = newLocalFolder.EndsWith("\\") ? newLocalFolder : newLocalFolder + "\\";
                            }

                            // Only NTFS drives are accepted; on any other drive an error is shown
                            // and the loop shows the dialog again.
                            if (DriveHelper.IsDriveNtfsFormatted(newLocalFolder))
                            {
                                break;
                            }

                            WindowHelper.ShowErrorMessageBoxNonTranslate(translationManager.Translate("Non_NTFS_Error").ToString());
                        }
                        else
                        {
                            Logger.Verbose("User canceled choosing folder...");
                            return;
                        }
                    }
                    else
                    {
                        // User canceled
                        return;
                    }
                }

                // The new root is accepted only if no folder known to DirectoryManager already
                // belongs to an account with that root; otherwise the folder-in-use message is
                // shown.
                if (DirectoryManager.Instance.Folders.All(x => x.Account.MainFolderPath != newLocalFolder))
                {
                    Logger.Verbose("Unlocking mapping...");
                    DirectoryManager.Instance.UnlockAll();

                    config = IocContainer.Get<IConfiguration>();

                    // Each mapping path is rebased by replacing the old root prefix with the new
                    // one, for example C:\Old\App\M\ becomes D:\Data\App\M\, and missing folders
                    // are created right away.
                    _account.FolderMappings.ForEach(x =>
                    {
                        x.LocalFolderPath = x.LocalFolderPath.Replace(oldLocalFolder, newLocalFolder);
                        if (!Alphaleonis.Win32.Filesystem.Directory.Exists(x.LocalFolderPath))
                        {
                            Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(x.LocalFolderPath);
                        }
                    });
                    // Setting MainFolderPath raises MainFolderPathChanged, which refreshes the
                    // bound LocalFolder.
                    _account.MainFolderPath = newLocalFolder;
                    Logger.Verbose("Changing local folder for account {0} to {1}", _account.ShortDescription, _account.MainFolderPath);
                    return;
                }

                // The translated text is used as a format string and gets Environment.NewLine as
                // its argument.
                MessageBox.Show(
                    string.Format(
                        translationManager.Translate("Preferences_Folder_Used").ToString(),
                        Environment.NewLine),
                    config.ApplicationNameInApp,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            catch (Exception e)
            {
                // Any failure, including one from creating folders, is shown to the user and
                // logged, and leaves the account as it was before the failing step.
                MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error("Error changing local folder (Wizard): {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new RelayCommand(BackCommandInternal)); }
        }

        /// <summary>
        /// Returns the page to its first view (index 0); AdvancedCommandInternal below switches to
        /// the advanced view (index 1).
        /// </summary>
        private void BackCommandInternal(object obj)
        {
            SelectedIndex = 0;
        }

        private void AdvancedCommandInternal(object obj)
        {
            SelectedIndex = 1;
        }

        public bool OpenCyleVelFolder
        {
            get
            {
                return openCyleVelFolder;
            }
            set
            {
                openCyleVelFolder = value;
                OnPropertyChanged("OpenCyleVelFolder");
            }
        }

        /// <summary>
        /// The two actions are stored as delegates so FinishInternal can pass them to OnFinished,
        /// which runs them after the wizard closes; the activate option starts checked.
        /// </summary>
        public FinishedViewModel()
        {
            startSyncAction = StartSynchronizing;
            openCyleVelFolderAction = OpenCyleVelFolderInternal;
            configuration = IocContainer.Get<IConfiguration>();
            translationManager = IocContainer.Get<ITranslationManager>();

            ComboBoxActivateIsChecked = true;
        }

        private void folderMapping_LocalFolderPathChanged()
        {
            OnPropertyChanged("LocalFolder");
        }

        /// <summary>
        /// Returns to the page recorded in _fromPage and passes back the entered login data so that
        /// page can show it again; any other value of _fromPage does nothing.
        /// </summary>
        private void PreviousPageInternal()
        {
            switch (_fromPage)
            {
                case FlowDirection.WizardWindow.fdWelcomePage:
                    OnGotoPage<WelcomeViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter = new Dictionary<string, NavigationParameter> {
                            { "UsernameOrEmail", new NavigationParameter { Value = _username } },
                            { "Password", new NavigationParameter { Value = _password } }
                        }
                    });
                    break;
                    
                case FlowDirection.WizardWindow.fdServerUrlPage:
                    OnGotoPage<ServerUrlViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter = new Dictionary<string, NavigationParameter> {
                            { "UsernameOrEmail", new NavigationParameter { Value = _username }                            },
                            { "Password", new NavigationParameter { Value = _password }                                  },
                            { "ServerUrl", new NavigationParameter { Value = _serverUrl }                                },
                            { "IsEmail", new NavigationParameter { Value = _isEmail }                                    }
                        }
                    });
                    break;
                // This page expects the user name under the key Email and receives _fromPageBefore
                // as its own FromPage.
                case FlowDirection.WizardWindow.fdCompleteDataPage:
                    OnGotoPage<CompleteLoginDataViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter = new Dictionary<string, NavigationParameter> {
                            { "Email", new NavigationParameter { Value = _username }                                     },
                            { "Password", new NavigationParameter { Value = _password }                                  },
                            { "ServerUrl", new NavigationParameter { Value = _serverUrl }                                },
                            { "IsEmail", new NavigationParameter { Value = _isEmail }                                    },
                            { "FromPage", new NavigationParameter { Value = _fromPageBefore }                            }
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Commits the wizard result. The steps run in order: check the drive, activate or pause
        /// the account, add it to the configuration, mark the update steps, add the Explorer entry,
        /// save the account, create the folders, cache remote settings and finish the wizard.
        /// </summary>
        private void FinishInternal(object obj)
        {
            // A second call while a finish is in progress returns at once, so accounts are not
            // added twice.
            if (_finishButtonTapped)
            {
                return;
            }

            _finishButtonTapped = true;

            // The account root must be on an NTFS drive; otherwise the advanced view is shown so
            // the folder can be changed, and the guard is reset to allow another try.
            if (!DriveHelper.IsDriveNtfsFormatted(_account.MainFolderPath))
            {
                WindowHelper.ShowErrorMessageBoxNonTranslate(translationManager.Translate("Non_NTFS_Error").ToString());
                SelectedIndex = 1;
                _finishButtonTapped = false;
                return;
            }

            // Activating the new account pauses every existing account, so at most one account
            // syncs after the wizard.
            if (ComboBoxActivateIsChecked)
            {
                var fileWatcher = IocContainer.Get<IFileSystemWatcher>();

                var accounts = DirectoryManager.Instance.Accounts;
                // Each existing account loses the standard flag, is paused, gets the deactivated
                // icon in the Explorer navigation pane, and has its root and mapping folders
                // removed from the file watcher.
                accounts.ForEach(a =>
                {
                    a.StandardAccount = false;
                    a.IsPaused = true;

                    NavigationPaneEntry.ChangeNavigationPaneEntryIcon(a.NavPaneGuid, (IocContainer.Get<IIconTheme>().CyleVelLogoDeactivated as BitmapFrame).Decoder.ToString().Replace("file:///", ""));

                    fileWatcher.RemoveWatchPaths(a.MainFolderPath);
                    foreach (var folder in a.FolderMappings)
                    {
                        fileWatcher.RemoveWatchPaths(folder.LocalFolderPath);
                    }
                });
                // The paused accounts are saved before the new account is added, so the new one is
                // the only unpaused standard account.
                configuration.UpdateAccounts(accounts.ToArray());
                _account.StandardAccount = true;
                _account.IsPaused = false;

                // Sync errors left over from earlier accounts are passed to the resolver and the
                // activity log is emptied, all in one unit of work; a failure here is only logged
                // and does not stop the finish.
                using (var uow = IocContainer.Get<IUnitOfWork>())
                {
                    try
                    {
                        CyleVelSynchronizationErrorData[] cyleVelSynchronizationErrors = uow.CyleVelSynchronizationErrorRepository.GetAll().ToArray();
                        if (cyleVelSynchronizationErrors.Length > 0)
                        {
                            CyleVelSynchronizationErrorResolver.Resolve(cyleVelSynchronizationErrors);
                        }

                        uow.CyleVelActivityLogRepository.DeleteAll();
                        uow.SaveChanges("FinishInternal");
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error removing account data (wizard finish): {0}", e.Message);
                        Logger.Verbose(e.StackTrace);
                    }
                }

                // Show initial notification
                Globals.InitialSyncActivityLog = true;
                // Together with the InitialSyncActivityLog flag set just above, this broadcast
                // makes the notification view show the initial sync entry.
                CommunicationAggregator.BroadCast("updateNotifications");
            }
            else
            {
                // Without activation, the new account is added as paused and not standard.
                _account.StandardAccount = false;
                _account.IsPaused = true;
            }

            // The account is added to the configuration before the run-update marks and the
            // Explorer entry, which use its Id and NavPaneGuid.
            configuration.AddAccounts(_account);

            DirectoryManager.Instance.ConsolidateFolders();

            // The named update steps are recorded per folder mapping Id and then per account Id;
            // one of them is recorded only when the configuration is in DPMode.
            foreach (var folderMapping in _account.FolderMappings)
            {
                configuration.SetRunUpdate("2.0.0", folderMapping.Id);
                configuration.SetRunUpdate("2.2.0", folderMapping.Id);
            }

            configuration.SetRunUpdate("2.6.0", _account.Id);

            if (configuration.DPMode)
            {
                configuration.SetRunUpdate("2.8.0", _account.Id);
            }

            configuration.SetRunUpdate("2.9.0", _account.Id);
            configuration.SetRunUpdate("2.10.0", _account.Id);
            configuration.SetRunUpdate("2.12.0", _account.Id);
            configuration.SetRunUpdate("2.17.1-registry", _account.Id);
            configuration.SetRunUpdate("2.17.1-fileSystem", _account.Id);

            var favorites = IocContainer.Get<IFavorites>();
            // The Explorer entry points at the account root when ShortcutToRoot is set, and
            // otherwise at the MyFilesString subfolder of the root.
            var myFilesFolder = configuration.ShortcutToRoot ? new Alphaleonis.Win32.Filesystem.DirectoryInfo(_account.MainFolderPath) : new Alphaleonis.Win32.Filesystem.DirectoryInfo(Alphaleonis.Win32.Filesystem.Path.Combine(_account.MainFolderPath, Globals.MyFilesString));
            favorites.AddToWindowsExplorerFavorites(configuration.ApplicationName, myFilesFolder.FullName, _account);

            // A paused account gets the deactivated icon on its new navigation pane entry.
            if (!ComboBoxActivateIsChecked)
            {
                NavigationPaneEntry.ChangeNavigationPaneEntryIcon(_account.NavPaneGuid, (IocContainer.Get<IIconTheme>().CyleVelLogoDeactivated as BitmapFrame).Decoder.ToString().Replace("file:///", ""));
            }

            // The account is saved again so the changes made after AddAccounts are persisted, and
            // the folders are then consolidated and the navigation pane entries adjusted to match.
            configuration.UpdateAccounts(_account);

            DirectoryManager.Instance.ConsolidateFolders();
            NavigationPaneEntry.AdjustNavigationPaneEntries();

            // The root and every mapped local folder are created if missing, so that opening and
            // syncing them after the wizard closes can find them.
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(_account.MainFolderPath))
            {
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(_account.MainFolderPath);
            }
            foreach (var folderMapping in _account.FolderMappings)
            {
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(folderMapping.LocalFolderPath))
                {
                    Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(folderMapping.LocalFolderPath);
                }
            }

            // Save remote settings ---
            GetRemoteSettings(_account);

            // Both branches make an activated account the active one before finishing; they differ
            // in the actions handed to OnFinished and in bringing the preferences window forward.
            if (openPreferences)
            {
                if (ComboBoxActivateIsChecked)
                {
                    configuration.SetActiveAccount(_account.Id);
                }

                // When finishing from preferences, only sync is started and no folder is opened.
                OnFinished(new PageViewModelEventArgs
                {
                    Actions = (new List<Func<bool>> { startSyncAction }).ToArray()
                });

                // Setting Topmost to true and back to false brings the existing preferences window
                // in front without keeping it on top.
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
                if (ComboBoxActivateIsChecked)
                {
                    configuration.SetActiveAccount(_account.Id);
                }

                // The folder is opened before sync starts, following the order of the actions in
                // the array.
                OnFinished(new PageViewModelEventArgs
                {
                    Actions = (new List<Func<bool>> { openCyleVelFolderAction, startSyncAction }).ToArray()
                });
            }

            // The guard is reset only here, so an exception in an earlier step leaves
            // FinishCommand ignoring further taps.
            _finishButtonTapped = false;

            // Temporary session data for the account Id is removed once the account is saved.
            PublicTools.RemoveTempSessionAndCookies(_account.Id);

            // CheckForUpdates is async void and is not awaited, so the legal page check runs
            // without waiting for the update result.
            CheckForUpdates();

            LegalPageAccess.CheckLegalPage();
        }

        /// <summary>
        /// Fetches the remote settings of the account through RemoteSettingsCache and stores them
        /// in Globals.RemoteCapabilities under the account Id.
        /// </summary>
        private void GetRemoteSettings(Account account)
        {
            var connectionManager = IocContainer.Get<IConnectionManager>();
            ILoginManager loginManager = IocContainer.Get<ILoginManager>();

            Logger.Verbose("Trying login for {0}", account.ShortDescription);

            Logger.Verbose("Login successful");
            IRemoteSettings remoteSettings = RemoteSettingsCache.GetSettings(account);
            Globals.RemoteCapabilities.Add(account.Id, remoteSettings);
        }

        /// <summary>
        /// Action run after the wizard closes: it marks the wizard as completed, then resumes sync
        /// and starts it only when Continue returns false. It returns false, after showing the
        /// error, if either call throws.
        /// </summary>
        private bool StartSynchronizing()
        {
            try
            {
                configuration.WizardCompleted = true;
                if (!StartStopFacade.Continue())
                {
                    StartStopFacade.Start();
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Action run after the wizard closes: it always makes sure the root exists and opens a
        /// folder in Explorer only when OpenCyleVelFolder is set. It returns false after showing
        /// any error.
        /// </summary>
        private bool OpenCyleVelFolderInternal()
        {
            try
            {
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(_account.MainFolderPath))
                {
                    Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(_account.MainFolderPath);
                }

                if (OpenCyleVelFolder)
                {
                    string directory = null;
                    if (IocContainer.Get<IConfiguration>().ShortcutToRoot)
                    {
                        directory = _account.MainFolderPath;
                    }
                    else
                    {
                        // Without ShortcutToRoot it opens the first mapping whose path ends in the
                        // folder My files, falling back to the account root when there is none.
                        var mapping = _account.FolderMappings.FirstOrDefault(x => x.LocalFolderPath.EndsWith("My files\\"));
                        directory = mapping != null ? mapping.LocalFolderPath : _account.MainFolderPath;
                    }

                    if (!Alphaleonis.Win32.Filesystem.Directory.Exists(directory))
                    {
                        Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(directory);
                    }

                    System.Diagnostics.Process.Start(directory);
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Expects the keys Account, UsernameOrEmail, Password, ServerUrl, IsEmail and FromPage,
        /// and indexing a missing one throws; FromPageBefore is optional and keeps its earlier
        /// value when absent.
        /// </summary>
        protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
        {
            _account = (Account)navigationParameter["Account"].Value;
            _username = (string)navigationParameter["UsernameOrEmail"].Value;
            _password = (string)navigationParameter["Password"].Value;
            _serverUrl = (string)navigationParameter["ServerUrl"].Value;
            _isEmail = (bool)navigationParameter["IsEmail"].Value;
            _fromPage = (FlowDirection.WizardWindow)navigationParameter["FromPage"].Value;
            if (navigationParameter.ContainsKey("FromPageBefore")) _fromPageBefore = (FlowDirection.WizardWindow)navigationParameter["FromPageBefore"].Value;

            // The default folders are set before the handler is attached, so LocalFolder is raised
            // by hand afterwards to show the new root.
            SetDefaultOptions();

            _account.MainFolderPathChanged += folderMapping_MainFolderPathChanged;

            OnPropertyChanged("LocalFolder");
        }

        private void folderMapping_MainFolderPathChanged()
        {
            OnPropertyChanged("LocalFolder");
        }

        protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
        { }

        /// <summary>
        /// Resets the first mapping of the account to the default remote root and the default local
        /// folder, and derives the account root from it. Errors, including a failed validation, are
        /// shown and logged, and false is returned.
        /// </summary>
        private bool SetDefaultOptions()
        {
            try
            {
                string defaultLocalDirectory = IocContainer.Get<ILocalDefaultDirectory>().GetLocalDefaultDirectory();

                // The account must already have at least one mapping; index 0 is taken as the main
                // mapping.
                FolderMapping folderMapping = _account.FolderMappings[0];
                folderMapping.RemoteFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(_account);
                folderMapping.RemoteFolderName = InfostoreDefaultFolder.GetDefaultRootFolderTitle(_account);
                folderMapping.LocalFolderPath = defaultLocalDirectory;

                // The root is the default directory with a trailing backslash, and the mapping
                // path gets the MyFilesString folder inside it. With default D:\Sync and
                // MyFilesString M, the root becomes D:\Sync\ and the mapping D:\Sync\M\.
                _account.MainFolderPath = folderMapping.LocalFolderPath.EndsWith("\\")
                    ? folderMapping.LocalFolderPath
                    : string.Format("{0}{1}", folderMapping.LocalFolderPath, "\\");

                folderMapping.LocalFolderPath += folderMapping.LocalFolderPath.EndsWith("\\")
                    ? string.Format("{0}{1}", Globals.MyFilesString, "\\")
                    : string.Format("{0}{1}{0}", "\\", Globals.MyFilesString);

                // validate folder mapping
                string error;
                // A mapping that fails validation throws with the validator's message, which the
                // catch below shows.
                if (!IocContainer.Get<IFolderMappingValidationSet>().ValidateFolderMappings(folderMapping, out error))
                {
                    throw new Exception(error);
                }

                // A mapping already stored in the configuration is removed from its account first,
                // so the fresh one is not stored twice.
                if (configuration.FolderMappingExist(folderMapping))
                {
                    configuration.RemoveFolderMappingsFromAccount(folderMapping);
                }

                _account.FolderMappings[0] = folderMapping;

                // The new account becomes the standard account when none exists yet.
                if (DirectoryManager.Instance.StandardAccount == null)
                {
                    _account.StandardAccount = true;
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Shows a toast when an update is available; clicking it opens the preferences window at
        /// its About tab. Errors are logged, since nothing awaits this method.
        /// </summary>
        private async void CheckForUpdates()
        {
            try
            {
                bool isUpToDate = true;
                // A non-null result from IsUpdatesAvailable means an update exists.
                if (await UpdateAccess.IsUpdatesAvailable() != null)
                {
                    isUpToDate = false;
                }

                if (!isUpToDate)
                {
                    var translationManager = IocContainer.Get<ITranslationManager>();
                    var configuration = IocContainer.Get<IConfiguration>();
                    ToastNotification.Notify.ShowToastNotification(string.Format(translationManager.Translate("Preferences_Update_UpdateAvailable").ToString(), configuration.ApplicationNameInApp), IocContainer.Get<IConfiguration>().ApplicationNameInApp, IocContainer.Get<IIconTheme>().AppImageString, () =>
                    {
                        ((PreferencesWindow)CreateViewService.ShowDialog<PreferencesWindowViewModel>(true)).FocusMessageTabByName("TabItemAbout");
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error checking for updates at startup: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }
    }
}
