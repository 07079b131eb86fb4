/*
 * Backs the preferences window by copying settings from the injected configuration into its own
 * fields when it is built. The bound view edits those copies, and they are written back only when
 * the apply or OK command runs. It also builds the account list (one profile item per main folder
 * mapping, filled in asynchronously with server version and quota), loads stored synchronization
 * errors into a notification list off the UI thread, tracks the Explorer shell-extension install
 * state and runs update checks. Handlers for service events (sync state, finished cycles,
 * broadcasts, unlinking, update progress, language changes) switch to the dispatcher thread where
 * they touch bound state. Account commands such as unlink, pause, moving the local folder and
 * choosing synced folders stop or pause synchronization around their changes and restart it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FolderMapping = ZenneNor.CyleVel.Core.FileSystem.FolderMapping;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    using System.Net;

    using ZenneNor.CyleVel.Configuration;
    using ZenneNor.CyleVel.Configuration.Favorites;
    using ZenneNor.CyleVel.Core;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.Error;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.Core.IPC;
    using ZenneNor.CyleVel.Core.IPC.Commands;
    using ZenneNor.CyleVel.Core.RemoteSettings;
    using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
    using ZenneNor.CyleVel.Core.Requests;
    using ZenneNor.CyleVel.DAL;
    using ZenneNor.CyleVel.i18n;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.CyleVel.Update;
    using ZenneNor.CyleVel.UI.Theming;
    using ZenneNor.CyleVel.UI.View;
    using ZenneNor.PublicUI.WPF.MVVM;
    using ZenneNor.PublicUI.WPF.MVVM.Wizard;

    /// <summary>
    /// Implements IWeakEventListener so the translation manager's language-changed event can reach
    /// this instance through LanguageChangedEventManager. The constructor adds the listener and the
    /// finalizer removes it, so the manager does not have to hold a strong reference to the window
    /// model.
    /// </summary>
    internal class PreferencesWindowViewModel : ViewModel, IWeakEventListener
    {
        #region Fields

        /// <summary>
        /// Resolves the configuration from the container on every read instead of using the cached
        /// config field, so it works even when the constructor could not set that field.
        /// </summary>
        public string ProductName => IocContainer.Get<IConfiguration>().ApplicationName;

        /// <summary>
        /// The synchronization errors shown on the notification tab. Every add and clear is routed
        /// onto the dispatcher thread, because this collection is the source of the bound
        /// notificationViewSource and WPF only accepts changes to it from the UI thread.
        /// </summary>
        private readonly ObservableCollection<CyleVelSynchronizationErrorData> notifications = new ObservableCollection<CyleVelSynchronizationErrorData>();

        /// <summary>
        /// One ProfileItem per main folder mapping. ReloadProfiles clears and refills it, and the
        /// view sees it only through the grouped ProfilesViewSource that UpdateProfileSource
        /// rebuilds.
        /// </summary>
        private readonly ObservableCollection<ProfileItem> profiles = new ObservableCollection<ProfileItem>();

        /// <summary>
        /// Follows the sync state. It is false for NotConfigured, FolderNotAccessible,
        /// Synchronizing and UpdatingClient, and true for Synchronized, Stopped and NotConnected.
        /// Any other state leaves the last value in place.
        /// </summary>
        private bool _canEdit;

        private int selectedIndex;

        /// <summary>
        /// Read once in the constructor. It stays null if resolving it throws, and then
        /// CanApplyChangesInternal reports no changes. The other members expect it to be set.
        /// </summary>
        private readonly IConfiguration config;

        private readonly IIconTheme iconTheme;

        /// <summary>
        /// Wraps the notifications collection so the view binds to a collection view rather than to
        /// the raw list. It is created once in the constructor and never replaced.
        /// </summary>
        private readonly CollectionViewSource notificationViewSource;

        private readonly ShellExtensionInstaller shellExtensionInstaller;

        private readonly ITranslationManager translationManager;

        private ICommand applyChangesCommand;

        private ICommand connectFolderCommand;

        private CultureInfo currentLanguage;

        private LanguageInfo currentLanguageInfo;

        private ICommand editProfileCommand;

        private ImageSource elevatedShieldImage;

        private string helpUrl;

        private ICommand installUninstallShellExtensionCommand;

        private ICommand okCommand;

        private ICommand pauseResumeSyncCommand;

        private CollectionViewSource profilesViewSource;

        private ICommand retrySynchronizationCommand;

        private ICommand selectSyncFolderCommand;

        private string shellExtensionInstallCommandText;

        /// <summary>
        /// Tracks a running install or uninstall of the shell extension. While the value is not
        /// Finished, the install/uninstall command cannot execute and UpdateShellExtensionStatus
        /// leaves the shown status untouched. ShellExtensionInstallerFinished sets it back to
        /// Finished.
        /// </summary>
        enum ShellExtensionInstallUninstallProgress
        {
            Finished,
            Installing,
            Uninstalling
        };

        private ShellExtensionInstallUninstallProgress shellExtensionInstallUninstallInProgress;

        private Brush shellExtensionStatusBrush;

        private string shellExtensionStatusText;

        private ICommand showFileFiltersWindowCommand;

        private ICommand showRemoteRootFolderCommand;

        private ICommand startUpdateCommand;

        private ICommand viewLogFileCommand;

        private ICommand saveLogFilesCommand;

        private ICommand copyToClipBoardCommand;

        private ICommand unlinkCommand;

        private ICommand upsellingCommand;

        /// <summary>
        /// Mirrors whether the shell extension is installed. UpdateShellExtensionStatus writes this
        /// field directly, so that refresh raises no change notification for
        /// ComboBoxExplorerIntegrationChecked itself, only for the status texts and brush.
        /// </summary>
        private bool comboBoxExplorerIntegrationChecked;
        private Visibility addAccountVisibility;
        private ICommand changeLocalFolderCommand;

        private ICommand deleteNavPaneEntries;

        private ICommand editCommand;

        /// <summary>
        /// A one-shot flag set by ApplyChangesInternal when the proxy settings could not be saved
        /// or the proxy address is empty. OkInternal reads it, resets it and keeps the window open
        /// instead of closing.
        /// </summary>
        private bool doNotClose;

        /// <summary>
        /// Shows the update button only while automatic updates are selected. The AutomaticUpdates
        /// setter keeps it in step with the chosen mode.
        /// </summary>
        private Visibility updateVisibility;

        #endregion Fields

        /// <summary>
        /// Does all setup only when IsRuntimeMode is true, so a designer-created instance stays
        /// empty. The order matters: config and the translation manager come first because later
        /// steps read settings and translate texts, and AllLanguages must be filled before
        /// CurrentLanguageInfo is assigned because its setter searches that list. An exception
        /// after the config lookup skips the remaining setup and is only logged, which can leave
        /// later subscriptions, icons or CanEdit unset.
        /// </summary>
        public PreferencesWindowViewModel()
        {
            if (IsRuntimeMode())
            {
                try
                {
                    try
                    {
                        // Has its own catch, so a failing config lookup is logged and construction
                        // goes on with a null config. The first later use of config then throws
                        // into the outer catch.
                        this.config = IocContainer.Get<IConfiguration>();
                    }
                    catch (Exception exConfig)
                    {
                        Logger.Error("Error getting config: {0}", exConfig.Message);
                        Logger.Verbose(exConfig.StackTrace);
                    }

                    var translationManager = IocContainer.Get<ITranslationManager>();
                    this.translationManager = translationManager;
                    // Registers through the weak event manager so the language change
                    // re-translates the shell-extension texts without the translation manager
                    // keeping this instance alive.
                    LanguageChangedEventManager.AddListener(this.translationManager, this);

                    // Points the shared assembly info at this assembly, which ClientVersion and
                    // ClientCopyright read later.
                    Public.AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
                    // The progress starts as Finished so that the UpdateShellExtensionStatus call
                    // below actually queries the installer and fills the status texts and brush.
                    shellExtensionInstallUninstallInProgress = ShellExtensionInstallUninstallProgress.Finished;
                    shellExtensionInstaller = new ShellExtensionInstaller();
                    shellExtensionInstaller.Finished += ShellExtensionInstallerFinished;
                    UpdateShellExtensionStatus();
                    // Includes non-main mappings (the false argument is passed as-is). It is used
                    // further down only to look up the help link from the first mapping's account.
                    var folderMappings = this.config.GetFolderMappings(false);
                    IocContainer.Get<IUnlinker>().MappingUnlinked += MappingUnlinked;

                    // Set the General properties in 'General' section
                    simultaneousDownloads = this.config.SimultaneousDownloads;
                    simultaneousUploads = this.config.SimultaneousUploads;
                    autostart = this.config.AutoStart;
                    serverDiagnostic = this.config.ServerDiagnostic;
                    // These fields are written directly, bypassing the setters, so no change
                    // notifications fire during construction. CanApplyChangesInternal later
                    // compares these copies with the configuration to decide whether Apply is
                    // enabled.
                    warnIfShellExtensionIsNotInstalled = this.config.WarnIfShellExtensionIsNotInstalled;

                    // Set the proxy settings
                    proxyMode = this.config.ProxyMode;
                    // Proxy values are copied the same way. IsCustomProxyConfigEnabled and
                    // ProxyVisibility are computed from proxyMode, so they read correctly when the
                    // view first binds.
                    proxy = this.config.ProxyHost;
                    proxyPort = this.config.ProxyPort;
                    proxyAuthentication = this.config.ProxyAuthentication;
                    proxyUsername = this.config.ProxyUserName;
                    proxyPassword = this.config.ProxyPassword;

                    // Make list of languages available
                    AllLanguages = new ObservableCollection<LanguageInfo>();
                    var themeService = IocContainer.Get<IIconTheme>();

                    // Builds one LanguageInfo per language the translation provider offers, each
                    // paired with the flag image the icon theme returns for that culture.
                    foreach (var supportedLanguage in translationManager.TranslationProvider.Languages)
                    {
                        var langInfo = new LanguageInfo();
                        langInfo.Info = supportedLanguage;
                        langInfo.Flag = themeService.GetFlag(supportedLanguage);

                        this.AllLanguages.Add(langInfo);
                    }

                    // Add the currently selected language. This is done to allow a translation team to work on a language while doing translation (i18n) of a language. When the translation file is reloaded while Preferences is open (a special version of CyleVel is needed for this) the selected language should be added as it is not a part of 'translationManager.GetAllSupportedLanguages'.
                    var selectedLangInfo = new LanguageInfo();
                    Logger.Verbose("Trying to get flag graphic for: {0} ({1})", translationManager.CurrentLanguage.DisplayName, translationManager.CurrentLanguage.TwoLetterISOLanguageName);
                    selectedLangInfo.Flag = themeService.GetFlag(translationManager.CurrentLanguage);

                    // When the theme has no flag for the current language, the code falls back to
                    // English ("en") and its flag. The selection then goes through the setter's
                    // culture-name search like any other value.
                    if (selectedLangInfo.Flag != null)
                    {
                        selectedLangInfo.Info = translationManager.CurrentLanguage;
                    }
                    else
                    {
                        Logger.Verbose("Flag graphic was not available, setting to default english...");
                        var language = new CultureInfo("en");
                        selectedLangInfo.Flag = themeService.GetFlag(language);
                        selectedLangInfo.Info = language;
                    }

                    // Assigning through the property rather than the field looks up the entry in
                    // AllLanguages with the same culture name, pushes its culture into the
                    // translation manager and config.Language, broadcasts UpdateWhatsNew and
                    // refreshes the profile items. If no entry matches, the stored selection keeps
                    // its previous value.
                    CurrentLanguageInfo = selectedLangInfo;

                    // ReloadProfiles is async void, so construction continues while remote
                    // settings for each account are still being fetched.
                    ReloadProfiles();

                    try
                    {
                        // Only the first mapping's account supplies the help link. With no
                        // mappings or a failing settings lookup, HelpUrl stays null and the
                        // failure is only logged.
                        if (folderMappings.Count > 0)
                        {
                            this.HelpUrl = RemoteSettingsCache.GetSettings(folderMappings.First().Account).HelpLink;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error getting remote settings in preferences: {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                    }

                    notificationViewSource = new CollectionViewSource();
                    notificationViewSource.Source = notifications;

                    // Clears the list and reads all stored errors from the repository on a
                    // background task, then adds them on the dispatcher thread.
                    LoadNotificationsAsync();
                    // Finished sync cycles and the broadcasts "updateNotifications", "updateui"
                    // and "updatePreferencesProxyMode" trigger reloads through the handlers below.
                    // Dispose detaches the broadcast handler.
                    IocContainer.Get<ISynchronizationManager>().FinishedCycle += this.FinishedCycle;
                    CommunicationAggregator.OnMessageTransmitted += this.OnMessageTransmitted;

                    // The setter stores the mode and sets UpdateVisibility. When the mode is
                    // automatic, the update check and the progress subscription are started right
                    // after.
                    this.AutomaticUpdates = this.config.UpdateMode == UpdateMode.Automatic;
                    if (AutomaticUpdates)
                    {
                        this.CheckForUpdates();
                        UpdateAccess.UpdateProgressChanged += this.UpdateAccessUpdateProgressChanged;
                    }

                    // The initial icon set matches case 0 of SelectedIndex: General shows its
                    // selected variant and every other tab its plain one.
                    this.iconTheme = IocContainer.Get<IIconTheme>();
                    this.GeneralLogo = this.iconTheme.PreferencesSyncTabGeneralSelect;
                    this.AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                    this.SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                    this.NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                    this.ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                    this.AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                    this.UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;

                    this.PlusImage = this.iconTheme.PreferencesSyncAdd;
                    this.LocalFolderImage = this.iconTheme.PreferencesSyncDialogFolderLocal;
                    this.SyncOffImage = this.iconTheme.PreferencesSyncDialogStatusOff;
                    this.SyncOnImage = this.iconTheme.PreferencesSyncDialogStatusOn;
                    this.SyncFolderImage = this.iconTheme.PreferencesSyncDialogFolderCyleVel;
                    // Collapsed because the General tab is shown first. Selecting the Account tab
                    // recomputes this value in SelectedIndex.
                    this.AddAccountVisibility = Visibility.Collapsed;
                    this.SyncStartImage = this.iconTheme.PreferencesSyncDialogueStartAnimated;
                    this.SyncStopImage = this.iconTheme.PreferencesSyncDialogueStopAnimated;

                    // Subscribes for later changes and sets CanEdit from the current state using
                    // the same mapping as stateManager_StateChanged.
                    var stateManager = IocContainer.Get<IStateMonitor>();
                    stateManager.StateChanged += stateManager_StateChanged;
                    if (stateManager.State == SyncState.NotConfigured ||
                        stateManager.State == SyncState.FolderNotAccessible)
                    {
                        this.CanEdit = false;
                    }
                    else if (stateManager.State == SyncState.Synchronized)
                    {
                        this.CanEdit = true;
                    }
                    else if (stateManager.State == SyncState.Synchronizing
                        || stateManager.State == SyncState.UpdatingClient)
                    {
                        this.CanEdit = false;
                    }
                    else if (stateManager.State == SyncState.Stopped)
                    {
                        this.CanEdit = true;
                    }
                    else if (stateManager.State == SyncState.NotConnected)
                    {
                        this.CanEdit = true;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                    Logger.Verbose(exc.StackTrace);
                }
            }
        }

        /// <summary>
        /// May run on any thread that raises StateChanged. Off the UI thread it re-posts itself
        /// with BeginInvoke and returns, so CanEdit is only changed on the dispatcher thread. The
        /// sender is cast to IStateMonitor, so the event must be raised by the monitor itself.
        /// </summary>
        private void stateManager_StateChanged(object stateManager, StateManagerEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<object, StateManagerEventArgs>(this.stateManager_StateChanged),
                    new object[] { stateManager, e });
                return;
            }

            var monitor = (IStateMonitor)stateManager;
            if (monitor.State == SyncState.NotConfigured ||
                monitor.State == SyncState.FolderNotAccessible)
            {
                this.CanEdit = false;
            }
            else if (monitor.State == SyncState.Synchronized)
            {
                this.CanEdit = true;
            }
            else if (monitor.State == SyncState.Synchronizing
                || monitor.State == SyncState.UpdatingClient)
            {
                this.CanEdit = false;
            }
            else if (monitor.State == SyncState.Stopped)
            {
                this.CanEdit = true;
            }
            else if (monitor.State == SyncState.NotConnected)
            {
                this.CanEdit = true;
            }
        }

        /// <summary>
        /// Handles only LanguageChangedEventManager, whose event re-translates the shell-extension
        /// status and button texts. Any other manager gets false, which reports the event as not
        /// handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                this.UpdateShellExtensionStatus();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the account list when the unlinker reports a removed mapping, so the removed
        /// account disappears from the view.
        /// </summary>
        void MappingUnlinked(IUnlinker sender, UnlinkerEventArgs args)
        {
            ReloadProfiles();
        }

        /// <summary>
        /// Follows the broadcasts of the other screens: new sync errors, changed accounts and a
        /// proxy mode changed in the wizard.
        /// </summary>
        private void OnMessageTransmitted(string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(OnMessageTransmitted), message);
                return;
            }
            // Unknown messages are ignored. "updatePreferencesProxyMode" copies only the mode from
            // the configuration, while host, port and credentials keep the values currently in the
            // window.
            switch (message)
            {
                case "updateNotifications":
                    LoadNotificationsAsync();
                    break;
                case "updateui":
                    ReloadProfiles();
                    break;
                case "updatePreferencesProxyMode":
                    ProxyMode = this.config.ProxyMode;
                    break;
            }
        }

        /// <summary>
        /// Detaches from the broadcast aggregator before the base cleanup, so later broadcasts no
        /// longer reach this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CommunicationAggregator.OnMessageTransmitted -= this.OnMessageTransmitted;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears the list, then adds one ProfileItem per main folder mapping with ServerVersion
        /// "..." as a placeholder. Because it is async void and awaits remote settings inside the
        /// loop, items appear one at a time and callers never wait for it to finish. In the
        /// connected branch, an exception for one mapping is logged and the loop continues with the
        /// next.
        /// </summary>
        private async void ReloadProfiles()
        {
            this.profiles.Clear();

            // Checked once for all mappings. When offline, only local configuration decides the
            // button visibilities, and server version and quota keep their placeholder state.
            var isConnected = IocContainer.Get<IConnectionCheck>().IsConnected();
            var mainfoldermappings = IocContainer.Get<IConfiguration>().GetMainFolderMappings();
            foreach (var mappedFolder in mainfoldermappings)
            {
                // the profile shows its account's pause
                mappedFolder.IsPaused = IocContainer.Get<IConfiguration>().GetAccount(mappedFolder.LinkID)?.IsPaused == true;
                var profile = new ProfileItem
                {
                    FolderMapping = mappedFolder,
                    ServerVersion = "..."
                };
                this.profiles.Add(profile);

                var confg = IocContainer.Get<IConfiguration>();

                if (isConnected)
                {
                    try
                    {
                        profile.ChangeFolderVisibility = confg.ChangeLocalSyncFolderAllowed ? Visibility.Visible : Visibility.Collapsed;
                        profile.SelectFoldersToSyncVisibility = confg.ChangeFoldersToSyncAllowed ? Visibility.Visible : Visibility.Collapsed;
                        if (!this.config.UpsellAvailable)
                        {
                            profile.BuyQuotaVisibility = Visibility.Collapsed;
                        }

                        // Publishes the list before the await, so the new item is already visible
                        // with placeholder values while its remote settings load.
                        this.UpdateProfileSource();

                        var remoteSettings = await RemoteSettingsCache.GetUpdatedRemoteSettingsAsync(mappedFolder.Account);

                        // An unknown API version, or a major version below 4, hides both
                        // folder-changing buttons even when the configuration allows them. For
                        // example, 3.9 has major 3 and hides them, while 4.0 keeps the configured
                        // visibility.
                        if (remoteSettings.SupportedApiVersion == null || remoteSettings.SupportedApiVersion.Major < 4)
                        {
                            profile.ChangeFolderVisibility = Visibility.Collapsed;
                            profile.SelectFoldersToSyncVisibility = Visibility.Collapsed;
                        }

                        // Locks on this instance while the label and quota fields of the profile
                        // are written, so other code that locks the instance does not interleave
                        // with these writes.
                        lock (this)
                        {
                            var versionstring = "1";
                            if (remoteSettings.SupportedApiVersion != null)
                            {
                                versionstring = remoteSettings.SupportedApiVersion.ToString();
                            }

                            var minApiversionString = "1";
                            if (remoteSettings.MinApiVersion != null)
                            {
                                minApiversionString = remoteSettings.MinApiVersion.ToString();
                            }

                            // Missing versions are shown as "1". For example, server version
                            // "7.10" with API 4.2 and minimum 1.0 gives "7.10 - API: 4.2[1.0]",
                            // and with no API versions it gives "7.10 - API: 1[1]".
                            profile.ServerVersion = string.Format("{0} - API: {1}[{2}]", remoteSettings.ServerVersion, versionstring, minApiversionString);
                            if (remoteSettings.Quota != null)
                            {
                                profile.QuotaPrettyPrinter = QuotaPrettyPrinterFactory.CreatePrettyPrinter(remoteSettings.Quota);
                                // The quota is hidden when both Available and Limit are 0 or when
                                // upsell is unavailable. For example, Available 0 and Limit 0
                                // hides it, while Available 0 and Limit 10 shows it. The buy
                                // button also needs a non-empty quota link.
                                if ((profile.QuotaPrettyPrinter.Quota.Available == 0 && profile.QuotaPrettyPrinter.Quota.Limit == 0) || !this.config.UpsellAvailable)
                                {
                                    profile.QuotaVisibility = Visibility.Collapsed;
                                    profile.BuyQuotaVisibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    profile.QuotaVisibility = Visibility.Visible;
                                    profile.BuyQuotaVisibility = string.IsNullOrEmpty(profile.QuotaPrettyPrinter.Quota.Link) ? Visibility.Collapsed : Visibility.Visible;
                                }
                            }
                            else
                            {
                                profile.QuotaVisibility = Visibility.Collapsed;
                                profile.BuyQuotaVisibility = Visibility.Collapsed;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc.Message);
                        Logger.Verbose(exc.StackTrace);
                    }
                }
                else
                {
                    profile.ChangeFolderVisibility = confg.ChangeLocalSyncFolderAllowed ? Visibility.Visible : Visibility.Collapsed;
                    profile.SelectFoldersToSyncVisibility = confg.ChangeFoldersToSyncAllowed ? Visibility.Visible : Visibility.Collapsed;
                    if (!this.config.UpsellAvailable)
                    {
                        profile.BuyQuotaVisibility = Visibility.Collapsed;
                    }
                }
            }

            // The final refresh after the loop also covers the offline branch, where no refresh
            // ran per item.
            this.UpdateProfileSource();
        }

        /// <summary>
        /// Builds a new CollectionViewSource on every call, so the view rebinds to fresh grouping
        /// by the mapping's RemoteServer. When exactly one profile exists it is expanded, so a
        /// single account opens with its details visible.
        /// </summary>
        private void UpdateProfileSource()
        {
            if (profiles.Count == 1)
            {
                profiles[0].IsExpanded = true;
            }

            var profilesSource = new CollectionViewSource { Source = this.profiles };
            this.GroupCollection(profilesSource, "FolderMapping.RemoteServer");
            this.ProfilesViewSource = profilesSource;
            this.OnPropertyChanged("ProfilesViewSource");
        }

        /// <summary>
        /// Marshals with the synchronous Dispatcher.Invoke, so the installer's thread waits until
        /// the UI work is done. Progress is reset to Finished first; otherwise
        /// UpdateShellExtensionStatus would skip re-reading the install state. The preferences
        /// window is then activated if it is open.
        /// </summary>
        private void ShellExtensionInstallerFinished(
            object sender,
            ShellExtensionEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new Action<object, ShellExtensionEventArgs>(
                        this.ShellExtensionInstallerFinished),
                        new object[] { sender, e });
                return;
            }

            SetShellExtensionInstallUninstallInProgress(ShellExtensionInstallUninstallProgress.Finished);
            UpdateShellExtensionStatus();

            var window = CreateViewService.FindWindow<PreferencesWindowViewModel>();
            if (window != null)
            {
                window.Activate();
            }

            // Assigning the property to itself raises its change notification, so a toggle bound
            // to it snaps back to the state UpdateShellExtensionStatus just read. The error is
            // then shown as an information box.
            if (e.Exception != null)
            {
                ComboBoxExplorerIntegrationChecked =
                    ComboBoxExplorerIntegrationChecked;
                MessageBox.Show(
                    e.Exception.Message,
                    IocContainer.Get<IConfiguration>().ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the instance is collected and removes the weak
        /// language listener registered in the constructor.
        /// </summary>
        ~PreferencesWindowViewModel()
        {
            LanguageChangedEventManager.RemoveListener(this.translationManager, this);
        }

        #region Properties

        /// <summary>
        /// Gets the available languages.
        /// </summary>
        public ObservableCollection<LanguageInfo> AllLanguages { get; set; }

        /// <summary>
        /// Gets or sets the CurrentLanguage.
        /// </summary>
        /// <value>
        /// The CurrentLanguage.
        /// </value>
        public LanguageInfo CurrentLanguageInfo
        {
            get { return currentLanguageInfo; }

            // Matches by TextInfo.CultureName rather than by reference, so a LanguageInfo built
            // elsewhere, such as the constructor's fallback, selects the equal entry of
            // AllLanguages. The value must not be null. The language takes effect at once, not
            // only on Apply: the translation manager and config.Language are both updated.
            set
            {
                LanguageInfo newInfo = null;
                foreach (var info in AllLanguages)
                {
                    if (info.Info.TextInfo.CultureName == value.Info.TextInfo.CultureName)
                    {
                        newInfo = info;
                        break;
                    }
                }

                if (newInfo != null)
                {
                    this.currentLanguageInfo = newInfo;
                    this.OnPropertyChanged("CurrentLanguageInfo");
                }

                // Uses the stored selection, so a value that is not in the list re-applies the
                // previously selected language.
                IocContainer.Get<ITranslationManager>().CurrentLanguage = this.CurrentLanguageInfo.Info;
                this.config.Language = this.CurrentLanguageInfo.Info.Name;
                // The what's-new page exists per language.
                CommunicationAggregator.BroadCast("UpdateWhatsNew");

                // Re-runs each profile item's pause-changed handler after the language switch.
                foreach (var mapItem in this.profiles)
                {
                    mapItem.folderMapping_PausedChanged();
                }
            }
        }

        /// <summary>
        /// Gets the icon logo source
        /// </summary>
        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        /// <summary>
        /// Working copy of the configured download count. The setter has no bounds, and Apply
        /// writes it to the configuration as is.
        /// </summary>
        private uint simultaneousDownloads;
        /// <summary>
        /// Gets or sets the SimultaneousDownloads.
        /// </summary>
        /// <value>
        /// The SimultaneousDownloads.
        /// </value>
        public uint SimultaneousDownloads
        {
            get
            {
                return this.simultaneousDownloads;
            }

            set
            {
                this.simultaneousDownloads = value;
                this.OnPropertyChanged("SimultaneousDownloads");
            }
        }

        private uint simultaneousUploads;
        /// <summary>
        /// Gets or sets the SimultaneousUploads.
        /// </summary>
        /// <value>
        /// The SimultaneousUploads.
        /// </value>
        public uint SimultaneousUploads
        {
            get
            {
                return this.simultaneousUploads;
            }

            set
            {
                this.simultaneousUploads = value;
                this.OnPropertyChanged("SimultaneousUploads");
            }
        }

        public string CurrentConnectionInformation
        {
            get
            {
                var folderMappings = this.config.GetFolderMappings(false);

                if (folderMappings.Count > 0)
                {
                    folderMappings[0].AuthenticationHandler.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the remote server of the first mapping (non-main mappings included), or an empty
        /// string when none exist.
        /// </summary>
        public string Server
        {
            get
            {
                var mappings = this.config.GetFolderMappings(false);
                if (mappings.Count > 0)
                {
                    return mappings[0].RemoteServer;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the ProfilesViewSource.
        /// </summary>
        /// <value>
        /// The ProfilesViewSource.
        /// </value>
        public CollectionViewSource ProfilesViewSource
        {
            get
            {
                return this.profilesViewSource;
            }

            set
            {
                this.profilesViewSource = value;
                this.OnPropertyChanged("ProfilesViewSource");
            }
        }

        /// <summary>
        /// Removes earlier grouping first, so repeated calls never stack group descriptions. A null
        /// property path leaves the source ungrouped.
        /// </summary>
        private void GroupCollection(CollectionViewSource collection, string by)
        {
            collection.GroupDescriptions.Clear();
            if (by != null)
            {
                collection.GroupDescriptions.Add(new PropertyGroupDescription(by));
            }
        }

        private bool autostart;
        /// <summary>
        /// Gets or sets the Autostart.
        /// </summary>
        /// <value>
        /// The Autostart.
        /// </value>
        public bool AutoStart
        {
            get
            {
                return this.autostart;
            }

            set
            {
                this.autostart = value;
                this.OnPropertyChanged("AutoStart");
            }
        }

        private bool serverDiagnostic;
        /// <summary>
        /// Gets or sets the ServerDiagnostic.
        /// </summary>
        /// <value>
        /// The ServerDiagnostic.
        /// </value>
        public bool ServerDiagnostic
        {
            get
            {
                return this.serverDiagnostic;
            }

            set
            {
                this.serverDiagnostic = value;
                this.OnPropertyChanged("ServerDiagnostic");
            }
        }

        /// <summary>
        /// Gets if the custom proxy configuration should be enabled.
        /// </summary>
        public bool IsCustomProxyConfigEnabled => this.proxyMode == ProxyMode.Application;

        private ProxyMode proxyMode;
        /// <summary>
        /// Gets or sets the proxy mode.
        /// </summary>
        public ProxyMode ProxyMode
        {
            get
            {
                return this.proxyMode;
            }

            // Also notifies IsCustomProxyConfigEnabled and ProxyVisibility, because both are
            // computed from the mode and have no setters of their own.
            set
            {
                this.proxyMode = value;
                this.OnPropertyChanged("ProxyMode");
                this.OnPropertyChanged("IsCustomProxyConfigEnabled");
                this.OnPropertyChanged("ProxyVisibility");
            }
        }

        /// <summary>
        /// Gets the proxy visibility.
        /// </summary>
        public Visibility ProxyVisibility => this.ProxyMode == ProxyMode.Application ? Visibility.Visible : Visibility.Collapsed;

        private string proxy;
        /// <summary>
        /// Gets or sets the Proxy.
        /// </summary>
        /// <value>
        /// The Proxy.
        /// </value>
        public string Proxy
        {
            get
            {
                return this.proxy;
            }

            set
            {
                this.proxy = value;
                this.OnPropertyChanged("Proxy");
            }
        }

        private int proxyPort;
        /// <summary>
        /// Gets or sets the ProxyPort.
        /// </summary>
        /// <value>
        /// The ProxyPort.
        /// </value>
        public int ProxyPort
        {
            get
            {
                return this.proxyPort;
            }

            set
            {
                // Only 0 through 65535 are stored. For example, 8080 is kept, while 70000 throws
                // and leaves the previous port in the field.
                if (value >= 0 && value <= 65535)
                {
                    this.proxyPort = value;
                    this.OnPropertyChanged("ProxyPort");
                }
                else
                {
                    throw new Exception("Not a valid port number");
                }
            }
        }

        private bool proxyAuthentication;
        /// <summary>
        /// Gets or sets the ProxyAuthentication.
        /// </summary>
        /// <value>
        /// The ProxyAuthentication.
        /// </value>
        public bool ProxyAuthentication
        {
            get
            {
                return this.proxyAuthentication;
            }

            set
            {
                this.proxyAuthentication = value;
                this.OnPropertyChanged("ProxyAuthentication");
            }
        }

        private string proxyUsername;
        /// <summary>
        /// Gets or sets the ProxyUsername.
        /// </summary>
        /// <value>
        /// The ProxyUsername.
        /// </value>
        public string ProxyUsername
        {
            get
            {
                return this.proxyUsername;
            }

            set
            {
                this.proxyUsername = value;
                this.OnPropertyChanged("ProxyUsername");
            }
        }

        private string proxyPassword;
        /// <summary>
        /// Gets or sets the ProxyPassword.
        /// </summary>
        /// <value>
        /// The ProxyPassword.
        /// </value>
        public string ProxyPassword
        {
            get
            {
                return this.proxyPassword;
            }

            set
            {
                this.proxyPassword = value;
                this.OnPropertyChanged("ProxyPassword");
            }
        }

        /// <summary>
        /// Gets if auto update is enabled for the current update source
        /// </summary>
        public bool IsAutoUpdateEnabled => UpdateAccess.IsAutoUpdateEnabled;

        /// <summary>
        /// Gets or sets the AutomaticUpdates.
        /// </summary>
        public bool AutomaticUpdates
        {
            get
            {
                return this.updateMode == UpdateMode.Automatic;
            }

            // updateModeState is true only when the value switches the mode: true while Manual, or
            // false while Automatic. Only a switch to Automatic starts a check and subscribes to
            // progress, and only a switch to Manual unsubscribes, so setting the same value twice
            // adds no second handler. The configuration is not written here; ApplyChangesInternal
            // persists updateMode.
            set
            {
                var updateModeState = (updateMode == UpdateMode.Automatic && !value) || (updateMode == UpdateMode.Manual && value);

                this.updateMode = value ? UpdateMode.Automatic : UpdateMode.Manual;
                this.UpdateVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                switch (updateMode)
                {
                    case UpdateMode.Automatic:
                        if (updateModeState)
                        {
                            this.CheckForUpdates();
                            UpdateAccess.UpdateProgressChanged += this.UpdateAccessUpdateProgressChanged;
                        }
                        break;
                    case UpdateMode.Manual:
                        if (updateModeState)
                        {
                            UpdateAccess.UpdateProgressChanged -= this.UpdateAccessUpdateProgressChanged;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates if the updatebutton should be displayed or not
        /// </summary>
        public Visibility UpdateVisibility
        {
            get
            {
                return this.updateVisibility;
            }

            set
            {
                this.updateVisibility = value;
                this.OnPropertyChanged("UpdateVisibility");
            }
        }

        /// <summary>
        /// Gets a value indicating if an update is available
        /// </summary>
        public bool UpdateAvailable => !this.IsUpToDate && this.accountWithUpdate != null;

        private bool isUpToDate;
        /// <summary>
        /// Gets if the synchronization client is up to date (means no updates are available)
        /// </summary>
        public bool IsUpToDate
        {
            get
            {
                return isUpToDate;
            }

            private set
            {
                isUpToDate = value;
                OnPropertyChanged("IsUpToDate");
            }
        }

        private bool isDownloadingUpdate;
        /// <summary>
        /// Gets if the update is currently downloaded
        /// </summary>
        public bool IsDownloadingUpdate
        {
            get
            {
                return isDownloadingUpdate;
            }

            private set
            {
                isDownloadingUpdate = value;
                OnPropertyChanged("IsDownloadingUpdate");
                OnPropertyChanged("IsNotDownloadingUpdate");
            }
        }

        /// <summary>
        /// Gets a value indicating if no update is downloaded. (This is supposed to be a proxy for IsDownloadingUpdate)
        /// </summary>
        public bool IsNotDownloadingUpdate => !this.IsDownloadingUpdate;

        private int downloadUpdatePercentage;
        /// <summary>
        /// Gets the update download progress percentage
        /// </summary>
        public int DownloadUpdatePercentage
        {
            get
            {
                return downloadUpdatePercentage;
            }

            private set
            {
                downloadUpdatePercentage = value;
                OnPropertyChanged("DownloadUpdatePercentage");
                OnPropertyChanged("DownloadUpdatePercentageString");
            }
        }

        /// <summary>
        /// Gets the update progress string
        /// </summary>
        public string DownloadUpdatePercentageString => string.Concat(downloadUpdatePercentage, "%");

        private string updateStateMessage;
        /// <summary>
        /// Gets the header for the update view
        /// </summary>
        public string UpdateStateMessage
        {
            get
            {
                return updateStateMessage;
            }

            set
            {
                updateStateMessage = value;
                OnPropertyChanged("UpdateStateMessage");
            }
        }

        /// <summary>
        /// Gets the header for the update description
        /// </summary>
        public string UpdateLabel => string.Format(this.translationManager.Translate("Preferences_Update_Check").ToString(), ClientProductName);

        /// <summary>
        /// Set by CheckForUpdates. Null means no update was found, and StartUpdateCommandInternal
        /// updates this account through its first folder mapping.
        /// </summary>
        private Account accountWithUpdate;

        private bool warnIfShellExtensionIsNotInstalled;

        /// <summary>
        /// The working copy of the update mode. AutomaticUpdates reads and writes it,
        /// CanApplyChangesInternal compares it with the configuration and ApplyChangesInternal
        /// saves it.
        /// </summary>
        private UpdateMode updateMode;

        private ImageSource aboutLogo;
        /// <summary>
        /// Gets or sets the logo for the 'about' tab button
        /// </summary>
        public ImageSource AboutLogo
        {
            get
            {
                return aboutLogo;
            }

            set
            {
                aboutLogo = value;
                OnPropertyChanged("AboutLogo");
            }
        }

        private ImageSource accountLogo;
        /// <summary>
        /// Gets or sets the logo for the 'account' tab button
        /// </summary>
        public ImageSource AccountLogo
        {
            get
            {
                return accountLogo;
            }

            set
            {
                accountLogo = value;
                OnPropertyChanged("AccountLogo");
            }
        }

        private ImageSource generalLogo;
        /// <summary>
        /// Gets or sets the logo for the 'general' tab button
        /// </summary>
        public ImageSource GeneralLogo
        {
            get
            {
                return generalLogo;
            }

            set
            {
                generalLogo = value;
                OnPropertyChanged("GeneralLogo");
            }
        }

        private ImageSource notificationLogo;
        /// <summary>
        /// Gets or sets the logo for the 'notification' tab button
        /// </summary>
        public ImageSource NotificationLogo
        {
            get
            {
                return notificationLogo;
            }

            set
            {
                notificationLogo = value;
                OnPropertyChanged("NotificationLogo");
            }
        }

        private ImageSource proxyLogo;
        /// <summary>
        /// Gets or sets the logo for the 'proxy' tab button
        /// </summary>
        public ImageSource ProxyLogo
        {
            get
            {
                return proxyLogo;
            }

            set
            {
                proxyLogo = value;
                OnPropertyChanged("ProxyLogo");
            }
        }

        private ImageSource syncOptionsLogo;
        /// <summary>
        /// Gets or sets the logo for the 'sync options' tab button
        /// </summary>
        public ImageSource SyncOptionsLogo
        {
            get
            {
                return syncOptionsLogo;
            }

            set
            {
                syncOptionsLogo = value;
                OnPropertyChanged("SyncOptionsLogo");
            }
        }

        private ImageSource updateLogo;
        /// <summary>
        /// Gets or sets the logo for the 'update' tab button
        /// </summary>
        public ImageSource UpdateLogo
        {
            get
            {
                return updateLogo;
            }

            set
            {
                updateLogo = value;
                OnPropertyChanged("UpdateLogo");
            }
        }

        private ImageSource plusImage;

        /// <summary>
        /// Gets or sets the image for the plus symbol in the 'account' tab
        /// </summary>
        public ImageSource PlusImage
        {
            get { return plusImage; }
            set
            {
                plusImage = value;
                OnPropertyChanged("PlusImage");
            }
        }

        private ImageSource localFolderImage;

        /// <summary>
        /// Gets or sets the image for the local folder in the 'account' tab details
        /// </summary>
        public ImageSource LocalFolderImage
        {
            get { return localFolderImage; }
            set
            {
                localFolderImage = value;
                OnPropertyChanged("LocalFolderImage");
            }
        }

        private ImageSource syncOffImage;

        /// <summary>
        /// Gets or sets the 'sync off' image in the 'account' tab details
        /// </summary>
        public ImageSource SyncOffImage
        {
            get { return syncOffImage; }
            set
            {
                syncOffImage = value;
                OnPropertyChanged("SyncOffImage");
            }
        }

        private ImageSource syncOnImage;

        /// <summary>
        /// Gets or sets the 'sync on' image in the 'account' tab details
        /// </summary>
        public ImageSource SyncOnImage
        {
            get { return syncOnImage; }
            set
            {
                syncOnImage = value;
                OnPropertyChanged("SyncOnImage");
            }
        }

        private ImageSource syncFolderImage;

        /// <summary>
        /// Gets or sets the 'sync folder' image in the 'account' tab details
        /// </summary>
        public ImageSource SyncFolderImage
        {
            get { return syncFolderImage; }
            set
            {
                syncFolderImage = value;
                OnPropertyChanged("SyncFolderImage");
            }
        }

        private ImageSource syncStartImage;

        /// <summary>
        /// Gets or sets the 'sync start' image in the 'account' tab details
        /// </summary>
        public ImageSource SyncStartImage
        {
            get { return syncStartImage; }
            set
            {
                syncStartImage = value;
                OnPropertyChanged("SyncStartImage");
            }
        }

        private ImageSource syncStopImage;

        /// <summary>
        /// Gets or sets the 'sync stop' image in the 'account' tab details
        /// </summary>
        public ImageSource SyncStopImage
        {
            get { return syncStopImage; }
            set
            {
                syncStopImage = value;
                OnPropertyChanged("SyncStopImage");
            }
        }

        /// <summary>
        /// Gets the ViewModel for the notificationView
        /// </summary>
        public CollectionViewSource NotificationViewSource => notificationViewSource;

        /// <summary>
        /// Gets or sets the collection of notifications which are shown in the notification view
        /// </summary>
        public ObservableCollection<CyleVelSynchronizationErrorData> Notifications => notifications;

        /// <summary>
        /// Gets the client product name
        /// </summary>
        public string ClientProductName => this.config.ApplicationName;

        /// <summary>
        /// Gets the client version
        /// </summary>
        public string ClientVersion => Public.AssemblyInfo.AssemblyVersion;

        /// <summary>
        /// Gets the client copyright
        /// </summary>
        public string ClientCopyright => string.Format("{0} {1}", Public.AssemblyInfo.AssemblyCopyright, Public.AssemblyInfo.AssemblyCompany);

        /// <summary>
        /// Gets the server product name
        /// </summary>
        public string ServerProductName => "ZenneNor Groupware Server";

        /// <summary>
        /// Gets the system architecture string
        /// </summary>
        public string SystemArchitecture => Configuration.Architecture.Architecture.SystemArchitectureString;

        /// <summary>
        /// Gets the running platform architecture string
        /// </summary>
        public string RuntimeArchitecture => Configuration.Architecture.Architecture.RuntimeArchitectureString;

        /// <summary>
        /// Gets or sets the selectedTab index (using for triggerview styles)
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            // Indices 0 to 5 are General, Account, Sync options, Notification, Proxy and About.
            // Each case assigns every tab icon so that only the selected tab uses its Select
            // variant. Any other index only stores the value. The stored index is set before the
            // switch, so bindings reading SelectedIndex see the new value during these updates.
            set
            {
                selectedIndex = value;

                // Update the logo icon...
                switch (selectedIndex)
                {
                    case 0: // General
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneralSelect;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        this.AddAccountVisibility = Visibility.Collapsed;
                        break;

                    case 1: // Account
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneral;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKontoSelect;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        // With multiple accounts allowed, the add button is always offered.
                        // Otherwise it appears only while no main mapping exists, for example
                        // after the single account was unlinked.
                        if (this.config.AllowMultipleAccounts)
                        {
                            this.AddAccountVisibility = Visibility.Visible;
                        }
                        else
                        {
                            this.AddAccountVisibility = this.config.GetMainFolderMappings().Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        // Reloads on each visit to the Account tab, so the list reflects accounts
                        // added or changed elsewhere since the window opened.
                        this.ReloadProfiles();
                        break;

                    case 2: // Sync options
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneral;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOptionSelect;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        AddAccountVisibility = Visibility.Collapsed;
                        break;
                    case 3: // Notification
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneral;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessageSelect;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        AddAccountVisibility = Visibility.Collapsed;
                        break;

                    case 4: // Proxy
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneral;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxySelect;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAbout;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        AddAccountVisibility = Visibility.Collapsed;
                        break;

                    case 5: // About
                        GeneralLogo = this.iconTheme.PreferencesSyncTabGeneral;
                        AccountLogo = this.iconTheme.PreferencesSyncTabKonto;
                        SyncOptionsLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        NotificationLogo = this.iconTheme.PreferencesSyncTabMessage;
                        ProxyLogo = this.iconTheme.PreferencesSyncTabProxy;
                        AboutLogo = this.iconTheme.PreferencesSyncTabAboutSelect;
                        UpdateLogo = this.iconTheme.PreferencesSyncTabSyncOption;
                        AddAccountVisibility = Visibility.Collapsed;

                        // Reset update button and messages
                        this.RefreshUpdateMessages();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the AddAccountVisibility.
        /// </summary>
        /// <value>
        /// The AddAccountVisibility.
        /// </value>
        public Visibility AddAccountVisibility
        {
            get
            {
                return this.addAccountVisibility;
            }

            set
            {
                this.addAccountVisibility = value;
                OnPropertyChanged("AddAccountVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the combo box explorer integration checked.
        /// </summary>
        /// <value>
        /// The combo box explorer integration checked.
        /// </value>
        public bool ComboBoxExplorerIntegrationChecked
        {
            get
            {
                return comboBoxExplorerIntegrationChecked;
            }

            set
            {
                comboBoxExplorerIntegrationChecked = value;
                OnPropertyChanged("ComboBoxExplorerIntegrationChecked");
            }
        }

        public bool CanEdit
        {
            // Has no validation or side effect besides the change notification; the sync-state
            // handlers decide its value.
            get { return _canEdit; }
            set
            {
                _canEdit = value;
                OnPropertyChanged("CanEdit");
            }
        }

        /// <summary>
        /// Help Url to be referenced in UI.
        /// </summary>
        public string HelpUrl
        {
            get
            {
                return helpUrl;
            }
            set
            {
                helpUrl = value;
                OnPropertyChanged("HelpUrl");
            }
        }
        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        /// <value>
        /// The CloseCommand.
        /// </value>
        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    // Created lazily on first read, so the same command instance is returned to
                    // every binding.
                    this.okCommand = new RelayCommand(x => OkInternal());
                }

                return okCommand;
            }
        }

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        /// <value>
        /// The CloseCommand.
        /// </value>
        public ICommand ApplyChanges
        {
            get
            {
                if (applyChangesCommand == null)
                {
                    // The can-execute part runs CanApplyChangesInternal, so the Apply button is
                    // enabled only while a working copy differs from the configuration.
                    applyChangesCommand = new RelayCommand(x => ApplyChangesInternal(),
                        x => CanApplyChangesInternal());
                }

                return applyChangesCommand;
            }
        }

        /// <summary>
        /// Gets the Unlink command
        /// </summary>
        public ICommand Unlink
        {
            get
            {
                if (unlinkCommand == null)
                {
                    unlinkCommand = new RelayCommand(UnlinkInternal);
                }

                return unlinkCommand;
            }
        }

        /// <summary>
        /// Gets the Edit command
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new RelayCommand(EditCommandInternal);
                }

                return editCommand;
            }
        }

        /// <summary>
        /// Gets the FileFilters command.
        /// </summary>
        /// <value>
        /// The FileFilters command.
        /// </value>
        public ICommand ShowFileFiltersWindow
        {
            get
            {
                if (showFileFiltersWindowCommand == null)
                {
                    showFileFiltersWindowCommand = new RelayCommand(x => ShowIgnoredFilesWindowInternal());
                }

                return showFileFiltersWindowCommand;
            }
        }

        /// <summary>
        /// Install or uninstall shell extension
        /// </summary>
        public ICommand InstallUninstallShellExtensionCommand
        {
            get
            {
                if (installUninstallShellExtensionCommand == null)
                {
                    // Disabled while an install or uninstall runs.
                    // SetShellExtensionInstallUninstallInProgress calls
                    // InvalidateRequerySuggested, so the button state changes as soon as the
                    // progress value does.
                    installUninstallShellExtensionCommand = new RelayCommand(
                        x =>
                        this.InstallUninstallShellExtensionInternal(),
                        x =>
                        this.shellExtensionInstallUninstallInProgress == ShellExtensionInstallUninstallProgress.Finished);
                }

                return installUninstallShellExtensionCommand;
            }
        }

        /// <summary>
        /// Gets the upsell command
        /// </summary>
        public ICommand StartUpsell
        {
            get
            {
                if (upsellingCommand == null)
                {
                    upsellingCommand = new RelayCommand(this.UpsellingInternal);
                } 

                return upsellingCommand;
            }
        }

        /// <summary>
        /// Gets the ShowRemoteRootFolder (of web interface) command
        /// </summary>
        public ICommand ShowRemoteRootFolder
        {
            get
            {
                if (showRemoteRootFolderCommand == null)
                {
                    showRemoteRootFolderCommand = new RelayCommand(this.ShowRemoteRootFolderInternal);
                }

                return showRemoteRootFolderCommand;
            }
        }

        /// <summary>
        /// Gets the EditProfile command
        /// </summary>
        public ICommand EditProfile
        {
            get
            {
                if (editProfileCommand == null)
                {
                    editProfileCommand = new RelayCommand(this.EditProfileInternal);
                }

                return editProfileCommand;
            }
        }

        /// <summary>
        /// Gets the PauseResume command
        /// </summary>
        public ICommand PauseResumeSync
        {
            get
            {
                // The command parameter is passed through unchanged; PauseResumeSyncInternal
                // expects the ProfileItem of the clicked row.
                return pauseResumeSyncCommand ?? (pauseResumeSyncCommand = new RelayCommand(param => this.PauseResumeSyncInternal(param)));
            }
        }

        /// <summary>
        /// Gets the select sync folder command
        /// </summary>
        public ICommand SelectSyncFolderCommand
        {
            get
            {
                return selectSyncFolderCommand ?? (selectSyncFolderCommand = new RelayCommand(param => this.selectSyncFolderCommandInternal(param)));
            }
        }

        /// <summary>
        /// Gets the change local folder command
        /// </summary>
        public ICommand ChangeLocalFolderCommand
        {
            get
            {
                return changeLocalFolderCommand ?? (changeLocalFolderCommand = new RelayCommand(ChangeLocalFolderCommandInternal));
            }
        }

        /// <summary>
        /// Gets the delete nav pane entries
        /// </summary>
        public ICommand DeleteNavPaneEntries
        {
            get { return deleteNavPaneEntries ?? (deleteNavPaneEntries = new RelayCommand(DeleteNavPaneEntriesInternal)); }
        }

        /// <summary>
        /// Searches the current user's Desktop NameSpace key, using the 64-bit registry view on
        /// 64-bit Windows, and collects each subkey whose "OX" value converts to 1909. Subkeys
        /// without that value read as 0 and are kept. Names are gathered first and deleted after
        /// the scan. Any error ends the whole operation and is logged at verbose level only.
        /// </summary>
        private void DeleteNavPaneEntriesInternal(object obj)
        {
            try
            {
                Logger.Verbose("DeleteNavPaneEntries from shortcut...");
                Logger.Verbose("Removing all navigation pane entries...");
                List<string> toRemoveGuids = new List<string>();
                var view = Microsoft.Win32.RegistryView.Registry32;
                if (Environment.Is64BitOperatingSystem)
                {
                    Logger.Verbose("64 bit OS");
                    view = Microsoft.Win32.RegistryView.Registry64;
                }
                var currentUserBase = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, view);
                var nameSpaceKey            = currentUserBase.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace", false);
                if (nameSpaceKey != null)
                {
                    var names = nameSpaceKey.GetSubKeyNames().ToList();

                    if (names.Count > 0)
                    {
                        foreach (var name in names)
                        {
                            Logger.Verbose("Checking entry {0}", name);
                            var subKey = nameSpaceKey.OpenSubKey(name, false);
                            if (subKey != null)
                            {
                                // Convert.ToInt32 throws on a value that is not numeric, which
                                // stops the whole scan through the outer catch before anything is
                                // deleted.
                                var oxMarkerValue = Convert.ToInt32(subKey.GetValue("OX", 0));
                                if (oxMarkerValue == 1909)
                                {
                                    Logger.Verbose("Is OX entry, add toremove list...");
                                    toRemoveGuids.Add(name);
                                }
                            }
                        }
                    }
                }

                if (toRemoveGuids.Count > 0)
                {
                    foreach (string guid in toRemoveGuids)
                    {
                        Logger.Verbose("Removing entry: {0}", guid);
                        NavigationPaneEntry.DeleteNavigationPaneEntry(guid);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Verbose("ERROR deleting navigation pane entry: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Gets the RetrySynchronizationCommand.
        /// </summary>
        /// <value>
        /// The RetrySynchronizationCommand.
        /// </value>
        public ICommand RetrySynchronizationCommand
        {
            get
            {
                if (retrySynchronizationCommand == null)
                {
                    // Enabled only while at least one notification is listed.
                    // AddNotificationToList calls InvalidateRequerySuggested so the button updates
                    // after a load.
                    retrySynchronizationCommand = new RelayCommand(x => this.RetrySynchronisationInternal(),
                        x => this.CanRetrySynchronisationInternal());
                }

                return retrySynchronizationCommand;
            }
        }

        /// <summary>
        /// Gets the command that is executed when the user wants to connect a folder manually.
        /// </summary>
        public ICommand ConnectFolderComand
        {
            get
            {
                if (connectFolderCommand == null)
                {
                    connectFolderCommand = new RelayCommand(x => ConnectFolderComandInternal());
                }

                return connectFolderCommand;
            }
        }

        /// <summary>
        /// Gets the command used to save log files
        /// </summary>
        public ICommand SaveLogFilesCommand
        {
            get
            {
                if (saveLogFilesCommand == null)
                {
                    saveLogFilesCommand = new RelayCommand(x => SaveLogFilesCommandInternal());
                }
                return saveLogFilesCommand;
            }
        }

        /// <summary>
        /// Shows the save dialog modally, so this returns only after the dialog closes. Exceptions
        /// from creating or showing it are only logged.
        /// </summary>
        private async void SaveLogFilesCommandInternal()
        {
            try
            {
                var saveLogFilesWindow = new SaveLogFilesWindow();
                saveLogFilesWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Logger.Error("Error saving log files: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }

        }

        /// <summary>
        /// Gets the command used to view log files
        /// </summary>
        public ICommand ViewLogFileCommand
        {
            get
            {
                if (viewLogFileCommand == null)
                {
                    viewLogFileCommand = new RelayCommand(x => ViewLogFileCommandInternal());
                }
                return viewLogFileCommand;
            }
        }

        /// <summary>
        /// Opens the newest *.log file in the application directory, judged by last write time in
        /// UTC, with the shell's default program. For example, a.log written at 10:00 and b.log at
        /// 11:00 opens b.log. Without log files nothing happens.
        /// </summary>
        private void ViewLogFileCommandInternal()
        {
            try
            {
                var configuration = IocContainer.Get<IConfiguration>();
                var applicationDirectory = new LocalApplicationDirectory(configuration);
                var path = applicationDirectory.ApplicationDirectory;
                var dir = new DirectoryInfo(path);

                List<FileInfo> files = dir.GetFiles("*.log").OrderByDescending(o => o.LastWriteTimeUtc).ToList();

                if (files.Count > 0)
                {
                    string selectedFile = files.First().FullName;
                    Process.Start(selectedFile);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error viewing log file: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Gets the command used to copy error messages to clipboard
        /// </summary>
        public ICommand CopyToClipBoardCommand
        {
            get
            {
                if (copyToClipBoardCommand == null)
                {
                    copyToClipBoardCommand = new RelayCommand(x => CopyToClipBoardCommandInternal());
                }
                return copyToClipBoardCommand;
            }
        }

        /// <summary>
        /// Writes one tab-separated line per notification: directory, file name, message, for
        /// example "Docs", "report.txt" and "Access denied" joined by tabs. With no notifications
        /// the clipboard text is set to an empty string. Clipboard failures are only logged.
        /// </summary>
        private void CopyToClipBoardCommandInternal()
        {
            try
            {
                if (notifications.Count > 0)
                {
                    var sb = new StringBuilder();
                    foreach (var notification in notifications)
                    {
                        sb.AppendLine(string.Format("{0}\t{1}\t{2}", notification.Directory, notification.FileName, notification.Message));
                    }

                    Clipboard.SetText(sb.ToString());
                }
                else
                {
                    Clipboard.SetText(string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error copying messages to clipboard: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }

        }

        /// <summary>
        /// Gets the command that is executed when to start an update
        /// </summary>
        public ICommand StartUpdateCommand
        {
            get
            {
                if (startUpdateCommand == null)
                {
                    startUpdateCommand = new RelayCommand(x => StartUpdateCommandInternal());
                }
                return startUpdateCommand;
            }
        }

        /// <summary>
        /// The RelayCommand lambda discards the returned Task, so all error handling happens here.
        /// The shown text is the outer message followed directly by the inner one, with no
        /// separator: "Download failed" and "Timeout" become "Download failedTimeout".
        /// Notifications are reloaded before the box appears.
        /// </summary>
        private async Task StartUpdateCommandInternal()
        {
            try
            {
                await UpdateAccess.UpdateAsync(this.accountWithUpdate, this.accountWithUpdate.FolderMappings.FirstOrDefault(), false, true);
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                Logger.Verbose(exc.StackTrace);

                var resultMessage = exc.Message;
                if (exc.InnerException != null)
                {
                    Logger.Error("Inner Exception:");
                    Logger.Error(exc.InnerException.Message);
                    Logger.Verbose(exc.InnerException.StackTrace);
                    resultMessage += exc.InnerException.Message;
                }

                this.LoadNotificationsAsync();
                MessageBox.Show(resultMessage, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Open the connect folder window. This is called on a command from the preferences when the user wants to connect a folder manually.
        /// </summary>
        private void ConnectFolderComandInternal()
        {
            // WizardFinished unsubscribes itself, so each wizard instance calls back only once.
            var wizardLoader = new WizardLoader(IocContainer.Get<IWizardLoaderStrategy>());
            wizardLoader.Finished += WizardFinished;
            wizardLoader.ShowWizard();
        }

        /// <summary>
        /// Chooses install or uninstall from the current install state. The progress is set first
        /// so the command disables at once. Both installer calls only start the work; the Finished
        /// event later resets the progress and refreshes the status.
        /// </summary>
        private void InstallUninstallShellExtensionInternal()
        {
            try
            {
                if (!shellExtensionInstaller.IsInstalled())
                {
                    SetShellExtensionInstallUninstallInProgress(ShellExtensionInstallUninstallProgress.Installing);
                    UpdateShellExtensionStatus();
                    InstallShellExtensionInternal();
                }
                else
                {
                    SetShellExtensionInstallUninstallInProgress(ShellExtensionInstallUninstallProgress.Uninstalling);
                    UpdateShellExtensionStatus();
                    UninstallShellExtensionInternal();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Gets or sets the ShellExtensionStatus.
        /// </summary>
        /// <value>
        /// The ShellExtensionStatus.
        /// </value>
        public string ShellExtensionStatusText
        {
            get
            {
                return this.shellExtensionStatusText;
            }

            set
            {
                this.shellExtensionStatusText = value;
                this.OnPropertyChanged("ShellExtensionStatusText");
            }
        }

        /// <summary>
        /// Gets or sets the ShellExtensionInstallCommandText.
        /// </summary>
        /// <value>
        /// The ShellExtensionInstallCommandText.
        /// </value>
        public string ShellExtensionInstallCommandText
        {
            get
            {
                return this.shellExtensionInstallCommandText;
            }

            set
            {
                this.shellExtensionInstallCommandText = value;
                this.OnPropertyChanged("ShellExtensionInstallCommandText");
            }
        }

        /// <summary>
        /// Gets or sets the ShellExtensionStatusBrush.
        /// </summary>
        /// <value>
        /// The ShellExtensionStatusBrush.
        /// </value>
        public Brush ShellExtensionStatusBrush
        {
            get
            {
                return this.shellExtensionStatusBrush;
            }

            set
            {
                this.shellExtensionStatusBrush = value;
                this.OnPropertyChanged("ShellExtensionStatusBrush");
            }
        }

        /// <summary>
        /// Gets the api version.
        /// </summary>
        /// <value>
        /// The api version.
        /// </value>
        public string APIVersion => 5.ToString();

        /// <summary>
        /// Gets or sets the WarnIfShellExtensionIsNotInstalled.
        /// </summary>
        /// <value>
        /// The WarnIfShellExtensionIsNotInstalled.
        /// </value>
        public bool WarnIfShellExtensionIsNotInstalled
        {
            get
            {
                return this.warnIfShellExtensionIsNotInstalled;
            }

            set
            {
                this.warnIfShellExtensionIsNotInstalled = value;
                this.OnPropertyChanged("WarnIfShellExtensionIsNotInstalled");
            }
        }

        /// <summary>
        /// Gets the ElevatedShieldImage
        /// </summary>
        public ImageSource ElevatedShieldImage
        {
            // Converted once from the system shield icon and cached. If conversion fails the field
            // stays null, so the next read tries again.
            get
            {
                if (this.elevatedShieldImage == null)
                {
                    try
                    {
                        var bitmap = System.Drawing.SystemIcons.Shield;
                        this.elevatedShieldImage =
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                bitmap.Handle,
                                System.Windows.Int32Rect.Empty,
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error converting SystemIcons.Shield icon to a ImageSource for the preferences dialog");
                        Logger.Error(exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        this.elevatedShieldImage = null;
                    }
                }

                return this.elevatedShieldImage;
            }
        }

        #endregion Properties

        #region Helper methods

        private void FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            // we need to check for db changes and update the notification view if necessary
            LoadNotificationsAsync();
        }

        /// <summary>
        /// Loads the notifications.
        /// </summary>
        private void LoadNotificationsInternal()
        {
            List<CyleVelSynchronizationErrorData> list = new List<CyleVelSynchronizationErrorData>();
            var repo = IocContainer.Get<ICyleVelSynchronizationErrorRepository>();
            foreach (CyleVelSynchronizationErrorData error in repo.GetAll())
            {
                list.Add(error);
            }

            this.AddNotificationToList(list);
        }

        /// <summary>
        /// Notification sychronize command.
        /// </summary>
        private void RetrySynchronisationInternal()
        {
            // Copied to an array first, because ClearNotificationItems empties the collection that
            // would otherwise be handed to the resolver.
            var viewNotifications = new CyleVelSynchronizationErrorData[this.notifications.Count];
            this.notifications.CopyTo(viewNotifications, 0);

            // Clear the notification items from the notification window (and the database)
            this.ClearNotificationItems();

            // Retry synchronization for the errors in the list
            CyleVelSynchronizationErrorResolver.Resolve(viewNotifications);
            this.RetrySynchronization();
        }

        /// <summary>
        /// Retries the synchronization.
        /// </summary>
        private void RetrySynchronization()
        {
            // Tries the start facade first. Only when it reports that synchronization was not
            // started does it ask the manager to synchronize all mappings.
            var synchManager = IocContainer.Get<ISynchronizationManager>();
            var startResult = StartStopFacade.Start();
            if (!startResult.SynchronizationStarted)
            {
                synchManager.SynchronizeAllAsync();
            }
        }

        /// <summary>
        /// Notification view models that determines if Notification synchronized can be performed.
        /// </summary>
        private bool CanRetrySynchronisationInternal()
        {
            return this.notifications.Count > 0;
        }

        /// <summary>
        /// Add notifitication to notification tab done in this way because of multi thread work with data binding
        /// </summary>
        /// <param name="notificationsToAdd"></param>
        private void AddNotificationToList(IEnumerable<CyleVelSynchronizationErrorData> notificationsToAdd)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<IList<CyleVelSynchronizationErrorData>>(this.AddNotificationToList), new object[] { notificationsToAdd });
                return;
            }

            foreach (CyleVelSynchronizationErrorData error in notificationsToAdd)
            {
                notifications.Add(error);
            }

            OnPropertyChanged("Collection");

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Load notifications in the UI. This goes to the database, so it is done in a task.
        /// </summary>
        private void LoadNotificationsAsync()
        {
            // The clear and the later add both go through the dispatcher when called off the UI
            // thread, queued at the same priority, so the clear runs before the new items are
            // added. Errors reading the repository are logged inside the task and leave the list
            // empty.
            this.ClearNotificationItems();
            var loadNotificationdTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    List<CyleVelSynchronizationErrorData> list = new List<CyleVelSynchronizationErrorData>();
                    ICyleVelSynchronizationErrorRepository notificationRepository = IocContainer.Get<ICyleVelSynchronizationErrorRepository>();
                    foreach (CyleVelSynchronizationErrorData error in notificationRepository.GetAll())
                    {
                        list.Add(error);
                    }

                    this.AddNotificationToList(list);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                    Logger.Verbose(exc.StackTrace);
                }
            });
        }

        /// <summary>
        /// Re-posts itself with BeginInvoke when called off the UI thread, so the clear may happen
        /// after this method returns.
        /// </summary>
        private void ClearNotificationItems()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ClearNotificationItems));
                return;
            }

            notifications.Clear();
        }

        /// <summary>
        /// Upsellings the internal.
        /// </summary>
        /// <param name="commandParam">The command parameter.</param>
        /// <exception cref="System.ArgumentException">Parameter is not an instance of ProfileItem - commandParam</exception>
        /// <exception cref="ArgumentException">Parameter is not an instance of ProfileItem;commandParam</exception>
        private void UpsellingInternal(object commandParam)
        {
            try
            {
                var profileItem = commandParam as ProfileItem;

                if (profileItem == null)
                {
                    throw new ArgumentException("Parameter is not an instance of ProfileItem", "commandParam");
                }

                Logger.Verbose("Showing up-selling link in external Web-Browser");

                if (profileItem.QuotaPrettyPrinter != null)
                {
                    Uri upsellUri;
                    if (Uri.TryCreate(profileItem.QuotaPrettyPrinter.Quota.Link, UriKind.Absolute, out upsellUri)
                        && (upsellUri.Scheme == Uri.UriSchemeHttp || upsellUri.Scheme == Uri.UriSchemeHttps))
                    {
                        // Start webbrowser..
                        Process.Start(upsellUri.AbsoluteUri);
                    }
                    else
                    {
                        Logger.Error("Up-selling link is not a web address: {0}", profileItem.QuotaPrettyPrinter.Quota.Link);
                    }
                }
                else
                {
                    Logger.Error("QuotaPrettyPrinter is null...");
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                Logger.Verbose(exc.StackTrace);
                MessageBox.Show(exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Shows the remote root folder (of web interface) internal.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <exception cref="System.ArrayTypeMismatchException">parameter profile is not an instance of ProfileItem</exception>
        private void ShowRemoteRootFolderInternal(object profile)
        {
            try
            {
                var item = profile as ProfileItem;
                if (item == null)
                {
                    throw new ArrayTypeMismatchException("parameter profile is not an instance of ProfileItem");
                }

                Logger.Verbose($"Launching remote folder for profile {item.FolderMapping.RemoteFolderName} in external Web-Browser");

                var command = new ViewItemInAppSuiteContextMenuCommand();
                command.Execute(new[] { item.FolderMapping.LocalFolderPath });
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                Logger.Verbose(exc.StackTrace);
                MessageBox.Show(exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Update the status of the shellextension in preferences ui
        /// </summary>
        private void UpdateShellExtensionStatus()
        {
            // During an install or uninstall, nothing is refreshed, so the texts from before the
            // operation stay until the Finished handler resets the progress.
            switch (this.shellExtensionInstallUninstallInProgress)
            {
                case ShellExtensionInstallUninstallProgress.Installing:
                case ShellExtensionInstallUninstallProgress.Uninstalling:
                    break;

                default:
                    if (this.shellExtensionInstaller.IsInstalled())
                    {
                        this.comboBoxExplorerIntegrationChecked = true;
                    }
                    else
                    {
                        this.comboBoxExplorerIntegrationChecked = false;
                    }

                    // the status tells whether it is installed, the button what pressing it switches to
                    this.ShellExtensionStatusText = this.translationManager.Translate(this.comboBoxExplorerIntegrationChecked ? "ToggleSwitch_On" : "ToggleSwitch_Off").ToString();
                    this.ShellExtensionInstallCommandText = this.translationManager.Translate(this.comboBoxExplorerIntegrationChecked ? "ToggleSwitch_Off" : "ToggleSwitch_On").ToString();
                    // FindResource throws if the application has no resource with either key.
                    // Installed uses "AlternateMainColorBrush", not installed uses "Warning".
                    this.ShellExtensionStatusBrush = (Brush)Application.Current.FindResource(this.comboBoxExplorerIntegrationChecked ? "AlternateMainColorBrush" : "Warning");
                    break;
            }
        }

        /// <summary>
        /// Wizard finished method to reload profiles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void WizardFinished(WizardLoader sender, EventArgs args)
        {
            // Unsubscribes first, so this wizard instance no longer holds a reference to this
            // handler.
            sender.Finished -= WizardFinished;

            // Reload profile items since a new profile was added.
            this.ReloadProfiles();
            // Expects the tray window to be open; its view model's root folder items are then
            // refreshed to include the new account.
            var trayWindowViewModel = (TrayWindowViewModel)CreateViewService.FindWindow<TrayWindowViewModel>().DataContext;
            trayWindowViewModel.UpdateRootFolderItems();
        }

        /// <summary>
        /// Unlinks the internal.
        /// </summary>
        /// <param name="commandParam">The command parameter.</param>
        /// <exception cref="System.ArgumentException">Parameter is not an instance of ProfileItem - commandParam</exception>
        /// <exception cref="ArgumentException">Parameter is not an instance of ProfileItem;commandParam</exception>
        private void UnlinkInternal(object commandParam)
        {
            var profileItem = commandParam as ProfileItem;

            if (profileItem == null)
            {
                throw new ArgumentException("Parameter is not an instance of ProfileItem", "commandParam");
            }

            string message = (string)this.translationManager.Translate("Preferences_Unlink_Question", new object[] { this.config.ApplicationName });

            MessageBoxResult dialogResult = MessageBox.Show(
                message,
                IocContainer.Get<IConfiguration>().ApplicationName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (dialogResult == MessageBoxResult.Yes)
            {
                // Starts as true so an exception before the unlinker runs shows its error but
                // never triggers the restart.
                bool foldersPresent = true;
                try
                {
                    bool isRunning = IocContainer.Get<ISynchronizationManager>().IsRunning;
                    Logger.Verbose(isRunning ? "Sync was running..." : "Sync was not running");

                    Logger.Verbose("About to unlink account {0}", profileItem.FolderMapping.ShortDescription);

                    List<FolderMapping> allConnectedMappings = IocContainer.Get<IConfiguration>().GetAllFolderMappingsWithID(profileItem.FolderMapping.LinkID, false);
                    Logger.Verbose("Found {0} folder mappings of account.", allConnectedMappings.Count);

                    if (Globals.NavigationPaneEntryPossible)
                    {
                        Logger.Verbose("Trying to find main folder mapping to get navigation pane GUID.");

                        // Indexing the first element throws when no mapping has this LinkID; the
                        // catch then shows the message and nothing is unlinked.
                        FolderMapping mapping = allConnectedMappings[0];
                        string navPaneGuid = null;

                        if (mapping != null)
                        {
                            if (!string.IsNullOrEmpty(mapping.NavPaneGUID))
                            {
                                Logger.Verbose("Found navigation pane GUID: {0}", mapping.NavPaneGUID);
                                navPaneGuid = mapping.NavPaneGUID;
                            }
                            else
                            {
                                Logger.Error("Navigation pane GUID is null or empty.");
                            }
                        }
                        else
                        {
                            Logger.Error("Could not get main folder mapping.");
                        }

                        // Called even when no GUID was found (null), and the result is only
                        // logged, so unlinking goes on either way.
                        if (NavigationPaneEntry.DeleteNavigationPaneEntry(navPaneGuid))
                        {
                            Logger.Verbose("Successfully deleted navigation pane entry for GUID: {0}", navPaneGuid);
                        }
                        else
                        {
                            Logger.Error("Error deleting navigation pane entry.");
                        }
                    }

                    foldersPresent = IocContainer.Get<IUnlinker>().Unlink(allConnectedMappings.ToArray());

                    if (!this.config.AllowMultipleAccounts)
                    {
                        if (this.config.GetMainFolderMappings().Count == 0)
                        {
                            this.AddAccountVisibility = Visibility.Visible;
                        }
                        else
                        {
                            this.AddAccountVisibility = Visibility.Collapsed;
                        }
                    }

                    // Runs after Unlink, releasing the directory locks for every mapping that
                    // belonged to the account.
                    DirectoryManager.Instance.Unlock(allConnectedMappings.ToArray());

                    // Remove id from updates so that the update window will show next time an update is found.
                    var config = IocContainer.Get<IConfiguration>();
                    foreach (var folderMapping in allConnectedMappings)
                    {
                        config.DeleteIdFromUpdates("2.0.0", folderMapping.Id);
                        config.DeleteIdFromUpdates("2.2.0", folderMapping.Id);
                    }

                    if (foldersPresent)
                    {
                        // restart synchronization if it was running
                        if (isRunning)
                        {
                            // Continue first and a fresh Start only when Continue reports false.
                            bool restartResult = StartStopFacade.Continue();

                            if (!restartResult)
                            {
                                Logger.Verbose("Start sync...");
                                StartStopFacade.Start();
                            }
                        }
                        else
                        {
                            Logger.Verbose("Sync was not running before, no need to restart sync.");
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    MessageBox.Show(exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                if (!foldersPresent)
                {
                    RestartCyleVel();
                }
            }
        }

        /// <summary>
        /// Closes every window, then launches the entry executable again with "/restart" followed
        /// by the current process id, for example "/restart 4242". This method does not end the
        /// current process itself.
        /// </summary>
        private void RestartCyleVel()
        {
            var processId = Process.GetCurrentProcess().Id;
            CreateViewService.CloseAllWindows();
            Process.Start(Application.ResourceAssembly.Location, "/restart " + processId);
        }

        private void ShowIgnoredFilesWindowInternal()
        {
            // The dialog is modal, so the reset below runs after it closes, whatever the user
            // chose.
            CreateViewService.ShowDialog<FileFiltersViewModel>(false, null);

            // Updates directories to compare checksum
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                foreach (var directory in unitOfWork.CyleVelDirectoryRepository.GetAll())
                {
                    // DateTime.MinValue marks every directory checksum as older than any real
                    // timestamp. All changes are saved in one unit of work, and then a full
                    // synchronization starts without waiting for it.
                    directory.ChecksumCreatedOn = DateTime.MinValue;
                }

                unitOfWork.SaveChanges();
            }

            IocContainer.Get<ISynchronizationManager>().SynchronizeAllAsync();
        }

        private void SetShellExtensionInstallUninstallInProgress(
            ShellExtensionInstallUninstallProgress progress)
        {
            // Requeries all commands so the install button's can-execute state follows the new
            // progress value immediately.
            shellExtensionInstallUninstallInProgress = progress;
            CommandManager.InvalidateRequerySuggested();
        }

        private void UninstallShellExtensionInternal()
        {
            try
            {
                // Catches only exceptions thrown while starting the uninstall. Failures reported
                // later arrive through the Finished event's Exception and are shown by
                // ShellExtensionInstallerFinished.
                shellExtensionInstaller.UnInstallAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    IocContainer.Get<IConfiguration>().ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private void InstallShellExtensionInternal()
        {
            try
            {
                // Same pattern as the uninstall helper, except the message box prefixes the text
                // with "Error: ".
                shellExtensionInstaller.InstallAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Error: " + ex.Message,
                    IocContainer.Get<IConfiguration>().ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the changes internal.
        /// </summary>
        /// <returns>true or false</returns>
        private bool CanApplyChangesInternal()
        {
            // Defaults to true, so if IsRuntimeMode itself throws, the comparison still runs as at
            // runtime.
            bool runtimeMode = true;
            try
            {
                runtimeMode = this.IsRuntimeMode();
            }
            catch (Exception exc)
            {
                Logger.Error("Error getting runtime mode (CanApplyChangesInternal): {0}", exc.Message);
                Logger.Verbose(exc.StackTrace);
            }

            if (runtimeMode)
            {
                if (config != null)
                {
                    try
                    {
                        if (config.SimultaneousDownloads != this.simultaneousDownloads) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"SimultaneousDownloads\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (config.SimultaneousUploads != this.SimultaneousUploads) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"SimultaneousUploads\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (config.AutoStart != this.AutoStart) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"AutoStart\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (config.ServerDiagnostic != this.ServerDiagnostic) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"ServerDiagnostic\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (config.Language != this.CurrentLanguageInfo.Info.Name) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"CurrentLanguage\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (config.WarnIfShellExtensionIsNotInstalled != this.WarnIfShellExtensionIsNotInstalled)
                            return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"WarnIfShellExtensionIsNotInstalled\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (this.ProxySettingsChanged()) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"ProxySettingsChanged\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                    try
                    {
                        if (this.config.UpdateMode != this.updateMode) return true;
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error checking field \"UpdateMode\" (CanApplyChangesInternal): {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        return false;
                    }
                }
                else
                {
                    Logger.Error("Error config is null (CanApplyChangesInternal)");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether Proxy Settings has been changed
        /// </summary>
        /// <returns>
        /// Returns true if the proxy setting are chnaged or false
        /// </returns>
        private bool ProxySettingsChanged()
        {
            try
            {
                try
                {
                    if (config.ProxyMode != ProxyMode) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"ProxyMode\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }
                try
                {
                    if (config.ProxyHost != Proxy) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"Proxy\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }
                try
                {
                    if (config.ProxyPort != ProxyPort) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"ProxyPort\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }
                try
                {
                    if (config.ProxyAuthentication != ProxyAuthentication) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"ProxyAuthentication\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }
                try
                {
                    if (config.ProxyUserName != ProxyUsername) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"ProxyUsername\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }
                try
                {
                    if (config.ProxyPassword != ProxyPassword) return true;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error checking field \"ProxyPassword\" (ProxySettingsChanged): {0}", exc.Message);
                    Logger.Verbose(exc.StackTrace);
                    return false;
                }

                return false;
            }
            catch (Exception exc)
            {
                Logger.Error("Error checking ProxySettingsChanged: {0}", exc.Message);
                Logger.Verbose(exc.StackTrace);
                return false;
            }
        }

        private async void CheckForUpdates()
        {
            try
            {
                // Set to true during the check, which keeps UpdateAvailable false so the update
                // button stays hidden until a result arrives.
                this.IsUpToDate = true;
                this.UpdateStateMessage = (string)this.translationManager.Translate("Preferences_Update_StatusUpdating");
                // Returns the account with a pending update, or null when there is none; the
                // result is kept for StartUpdateCommandInternal and RefreshUpdateMessages.
                this.accountWithUpdate = await UpdateAccess.IsUpdatesAvailable();

                if (this.accountWithUpdate == null)
                {
                    this.UpdateStateMessage = (string)this.translationManager.Translate("Preferences_Update_StatusUpToDate", new object[] { this.ClientProductName });
                    this.IsUpToDate = true;
                }
                else
                {
                    this.IsUpToDate = false;
                }

                this.OnPropertyChanged("UpdateAvailable");
                this.OnPropertyChanged("IsUptoDate");
            }
            catch (Exception exc)
            {
                // On failure the message is a fixed English text rather than a translation, and
                // IsUpToDate stays true from the start of the check.
                this.UpdateStateMessage = "CyleVel is not able to get update information";
                Logger.Error("Error checking for updates: {0}", exc.Message);
                Logger.Verbose(exc.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Updates the checked internal.
        /// </summary>
        private void UpdateCheckedInternal()
        {
        }

        /// <summary>
        /// Recomputes the update message and IsUpToDate from the last check's result without
        /// contacting the update service.
        /// </summary>
        private void RefreshUpdateMessages()
        {
            if (this.accountWithUpdate == null)
            {
                // No updates are available
                this.UpdateStateMessage = (string)this.translationManager.Translate("Preferences_Update_StatusUpToDate", new object[] { this.ClientProductName });
                this.IsUpToDate = true;
            }
            else
            {
                this.IsUpToDate = false;
            }

            this.OnPropertyChanged("UpdateAvailable");
            this.OnPropertyChanged("IsUptoDate");
        }

        private void UpdateAccessUpdateProgressChanged(UpdateAccessEventArgs e)
        {
            // For example, progress 42 sets the percentage to 42 and marks the download as
            // running, while 100 marks it as finished.
            this.DownloadUpdatePercentage = e.UpdateProgressPercentage;
            this.IsDownloadingUpdate = e.UpdateProgressPercentage < 100;
        }

        /// <summary>
        /// Apply changes method
        /// </summary>
        private void ApplyChangesInternal()
        {
            try
            {
                // Apply general properties
                config.SimultaneousDownloads = SimultaneousDownloads;
                config.SimultaneousUploads = SimultaneousUploads;
                config.AutoStart = AutoStart;
                config.ServerDiagnostic = ServerDiagnostic;
                IocContainer.Get<ITranslationManager>().CurrentLanguage = this.CurrentLanguageInfo.Info;
                this.config.Language = this.CurrentLanguageInfo.Info.Name;
                config.WarnIfShellExtensionIsNotInstalled = WarnIfShellExtensionIsNotInstalled;

                // Apper proxy settings
                if ((this.ProxyMode != ProxyMode.Application) || (this.ProxyMode == ProxyMode.Application && !string.IsNullOrEmpty(this.Proxy)))
                {
                    try
                    {
                        // Evaluated before the writes, because once the values are saved the
                        // configuration and the working copies are equal and the comparison would
                        // always be false.
                        bool proxyRestart = this.ProxySettingsChanged();
                        config.ProxyMode = ProxyMode;
                        config.ProxyHost = Proxy;
                        config.ProxyPort = ProxyPort;
                        config.ProxyAuthentication = ProxyAuthentication;
                        config.ProxyUserName = ProxyUsername;
                        config.ProxyPassword = ProxyPassword;

                        // A new proxy is taken from the factory after the writes and assigned both
                        // to the shared Ajax settings and to every executor of the connection
                        // manager.
                        IWebProxy proxy = WebProxyFactory.GetProxy();
                        Public.Ajax.Settings.Proxy = proxy;
                        foreach (var executor in IocContainer.Get<IConnectionManager>().GetAllExecutors())
                        {
                            executor.Settings.Proxy = proxy;
                        }

                        // Synchronization is retried only when a proxy value really changed and
                        // the basics are configured, so saving unchanged proxy settings does not
                        // trigger a retry.
                        if (proxyRestart && ConfigurationCheck.BasicsConfigured())
                        {
                            this.RetrySynchronisationInternal();
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Error saving proxy settings: {0}", exc.Message);
                        Logger.Verbose(exc.StackTrace);
                        this.doNotClose = true;
                    }
                }
                else
                {
                    MessageBox.Show(
                        string.Format(
                            "{0}",
                            this.translationManager.Translate("Preferences_Proxy_Address_Missing")),
                        this.config.ApplicationName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    this.doNotClose = true;
                }

                this.config.UpdateMode = this.updateMode;

            }
            catch (Exception exc)
            {
                Logger.Error("Error setting preferences: " + exc.Message);
                Logger.Error(exc.StackTrace);
                MessageBox.Show("Error setting preferences: " + exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Toggles the account's pause flag, saves it and mirrors it onto the mapping shown in the
        /// row. Then it stops the synchronization manager's work, blocks until it has stopped,
        /// consolidates the folders and restarts the work, so the change is never applied during a
        /// running pass.
        /// </summary>
        private void PauseResumeSyncInternal(object commandParamerter)
        {
            var profileItem = commandParamerter as ProfileItem;

            if (profileItem == null)
            {
                throw new ArgumentException("commandParamerter is not an instance of FolderMapping", "commandParamerter");
            }

            var account = IocContainer.Get<IConfiguration>().GetAccount(profileItem.FolderMapping.LinkID);
            account.IsPaused = !account.IsPaused;
            IocContainer.Get<IConfiguration>().UpdateAccounts(account);

            profileItem.FolderMapping.IsPaused = account.IsPaused;

            // Pausing or resuming the root folder require some extra precautions to sync.
            var synchManager = IocContainer.Get<ISynchronizationManager>();
            synchManager.StopWork();

            // Wait for the synchmanager to stop if it happens to be running
            synchManager.WaitForStop();
            DirectoryManager.Instance.ConsolidateFolders();
            synchManager.StartWork();
        }

        /// <summary>
        /// Lets the user pick a new parent folder and moves the whole account there. Sync is
        /// stopped and all mappings are unlocked first, then the files are moved and each mapping
        /// of the account gets new paths, updated database entries and a new navigation pane entry
        /// or Explorer favorite. Each mapping is saved to the configuration, and sync resumes only
        /// if it was running before. Any exception is shown in a message box and logged.
        /// </summary>
        private void ChangeLocalFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("Trying to change local folder...");
                var config = IocContainer.Get<IConfiguration>();
                var profileItem = obj as ProfileItem;

                if (profileItem == null)
                {
                    throw new ArgumentException("commandParamerter is not an instance of FolderMapping", "commandParamerter");
                }

                Logger.Verbose("Foldermapping is: {0}", profileItem.FolderMapping.ShortDescription);

                string oldLocalFolder = profileItem.FolderMapping.MainFolderPath;
                string newLocalFolder = null;
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.SelectedPath = oldLocalFolder;
                var dialogResult = folderBrowserDialog.ShowDialog();

                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // A trailing backslash is added to match the stored MainFolderPath format;
                    // picking D:\Sync yields D:\Sync\.
                    newLocalFolder = string.Format("{0}\\", folderBrowserDialog.SelectedPath);

                    Logger.Verbose("New local folder should be: {0}", newLocalFolder);

                    if (newLocalFolder != oldLocalFolder)
                    {
                        var folderMappings = config.GetFolderMappings(false);
                        // Refused when the new path equals or starts with any mapping's main
                        // folder path. For example, with a mapping at D:\Sync\, both D:\Sync\ and
                        // D:\Sync\Sub\ are refused, while E:\Data\ is accepted.
                        if (folderMappings.All(x => x.MainFolderPath != newLocalFolder && !newLocalFolder.StartsWith(x.MainFolderPath)))
                        {
                            // local folder should still be for different folder mappings, otherwise do not allow

                            // stop syncing
                            bool isRunning = IocContainer.Get<ISynchronizationManager>().IsRunning;
                            Logger.Verbose(isRunning ? "Sync was running..." : "Sync was not running");
                            Logger.Verbose("Stopping sync...");
                            // Stopping and unlocking before the move keeps the synchronization
                            // from touching files while they are being moved.
                            StartStopFacade.Stop();

                            // unlock all mappings
                            Logger.Verbose("Unlocking all mappings...");
                            DirectoryManager.Instance.UnlockAll();

                            // Get the mappings
                            config = IocContainer.Get<IConfiguration>();
                            var folderMappingsToChange = config.GetAllFolderMappingsWithID(profileItem.FolderMapping.LinkID, false);

                            // move the folders
                            Logger.Verbose("Moving directory...");
                            bool done = this.MoveDirectory(oldLocalFolder, newLocalFolder);
                            if (done)
                            {
                                foreach (FolderMapping folderMapping in folderMappingsToChange)
                                {
                                    // Replaces the old root inside each local path. With old
                                    // D:\Old\ and new E:\New\, the path D:\Old\Docs\ becomes
                                    // E:\New\Docs\.
                                    folderMapping.LocalFolderPath = folderMapping.LocalFolderPath.Replace(oldLocalFolder, newLocalFolder);
                                    profileItem.FolderMapping.MainFolderPath = newLocalFolder;
                                    folderMapping.MainFolderPath = newLocalFolder;

                                    // also update directories in the database
                                     Logger.Verbose("Trying to delete database entries...");

                                    // update folders in database
                                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                                    {
                                        // Renames directory rows and directory metadata rows found
                                        // under the old root, then saves both in one unit of work.
                                        var foundFolderEntries = unitOfWork.CyleVelDirectoryRepository.FindForDirectory(oldLocalFolder);

                                        foreach (var foundFolderEntry in foundFolderEntries)
                                        {
                                            foundFolderEntry.DirectoryName = foundFolderEntry.DirectoryName.Replace(oldLocalFolder, newLocalFolder);

                                            unitOfWork.CyleVelDirectoryRepository.Update(foundFolderEntry);
                                        }

                                        // update directory metadata in database
                                        var foundDirMetadataEntries = unitOfWork.CyleVelDirectoryMetadataRepository.FindForDirectory(oldLocalFolder);

                                        foreach (var foundDirMetadataEntry in foundDirMetadataEntries)
                                        {
                                            foundDirMetadataEntry.DirectoryName = foundDirMetadataEntry.DirectoryName.Replace(oldLocalFolder, newLocalFolder);

                                            unitOfWork.CyleVelDirectoryMetadataRepository.Update(foundDirMetadataEntry);
                                        }

                                        unitOfWork.SaveChanges();
                                    }

                                    // Change navigation pane enty per foldermapping
                                    if (Globals.NavigationPaneEntryPossible)
                                    {
                                        // The entry points at the root when ShortcutToRoot is set,
                                        // otherwise at the MyFiles subfolder. The old entry is
                                        // deleted and the new GUID is stored on the mapping before
                                        // UpdateFolderMappings saves it.
                                        var directoryInfo = config.ShortcutToRoot
                                            ? new DirectoryInfo(folderMapping.MainFolderPath)
                                            : new DirectoryInfo(Path.Combine(folderMapping.MainFolderPath, Globals.MyFilesString));

                                        Logger.Verbose("Trying to delete navigation pane entry for GUID: {0}", folderMapping.NavPaneGUID);
                                        NavigationPaneEntry.DeleteNavigationPaneEntry(folderMapping.NavPaneGUID);

                                        Logger.Verbose("trying to generate navigation pane entry ({0}) ({1}) {2}", directoryInfo.Name, directoryInfo.FullName, (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapImage).UriSource.LocalPath);
                                        folderMapping.NavPaneGUID = NavigationPaneEntry.GenerateNavigationPaneEntry(
                                            config.ApplicationName,
                                            directoryInfo.FullName,
                                            (IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapImage).UriSource.LocalPath);
                                    }
                                    else
                                    {
                                        // Without navigation pane support, the Explorer favorite
                                        // is replaced instead: the one named after the folder is
                                        // removed and a new one for the new path is added.
                                        DirectoryInfo directoryInfo = config.ShortcutToRoot ? new DirectoryInfo(folderMapping.MainFolderPath)
                                            : new DirectoryInfo(Path.Combine(folderMapping.MainFolderPath, Globals.MyFilesString));
                                        IocContainer.Get<IFavorites>().RemoveFromWindowsExplorerFavorites(directoryInfo.Name);
                                        IocContainer.Get<IFavorites>().AddToWindowsExplorerFavorites(
                                            config.ApplicationName,
                                            directoryInfo.FullName,
                                            null);
                                    }

                                    // saving changes to configuration...
                                    Logger.Verbose("Changing local folder for mapping {0} to {1}", folderMapping.ShortDescription, folderMapping.LocalFolderPath);
                                    config.UpdateFolderMappings(folderMapping);
                                }

                                // resume syncing
                                if (isRunning)
                                {
                                    bool restartResult = StartStopFacade.Continue();

                                    if (!restartResult)
                                    {
                                        Logger.Verbose("Start sync...");
                                        StartStopFacade.Start();
                                    }
                                }
                                else
                                {
                                    Logger.Verbose("Sync was not running before, no need to restart sync.");
                                }
                            }
                            else
                            {
                                Logger.Verbose("User canceled choosing folder...");
                            }
                        }
                        else
                        {
                            MessageBox.Show(string.Format(this.translationManager.Translate("Preferences_Folder_Used").ToString(), Environment.NewLine), config.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error("Error changing local folder: {0}", exc.Message);
                Logger.Verbose(exc.StackTrace);
            }
        }

        /// <summary>
        /// Moves in three passes: it recreates every subdirectory under the target, then moves
        /// files directory by directory, and finally deletes the emptied source subdirectories. An
        /// existing target file is deleted first so File.Move does not fail on it. The source root
        /// is not deleted. It returns false at the first failure in the first two passes, with
        /// earlier moves already done; delete failures are only logged.
        /// </summary>
        public bool MoveDirectory(string source, string target)
        {
            try
            {
                Logger.Verbose("Moving directory...");
                var toDelete = new List<string>();

                // Trailing backslashes and spaces are trimmed so the prefix replace maps paths
                // exactly: source D:\Old\ and target E:\New\ turn D:\Old\a\b.txt into
                // E:\New\a\b.txt.
                var sourcePath = source.TrimEnd('\\', ' ');
                var targetPath = target.TrimEnd('\\', ' ');

                var folders = Directory.EnumerateDirectories(sourcePath, "*", SearchOption.AllDirectories);

                foreach (string folder in folders)
                {
                    var targetFolder = folder.Replace(sourcePath, targetPath);
                    Directory.CreateDirectory(targetFolder);
                    Logger.Verbose("Creating directory \"{0}\"", targetFolder);
                    // Compares normalized forms so the source root can never be put on the delete
                    // list, whatever its case or trailing separator.
                    if (NormalizePath(folder) != NormalizePath(source))
                    {
                        Logger.Verbose("Adding \"{0}\" to delete after moving...", folder);
                        toDelete.Add(folder);
                    }
                }

                // Grouping by directory name lets each target folder be created once before all of
                // its files are moved.
                var dirFiles = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                       .GroupBy(Path.GetDirectoryName);

                foreach (var directoryFiles in dirFiles)
                {
                    var targetFolder = directoryFiles.Key.Replace(sourcePath, targetPath);
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }

                    foreach (string fileLocation in directoryFiles)
                    {
                        string file = Path.Combine(targetFolder, Path.GetFileName(fileLocation));
                        if (System.IO.File.Exists(file))
                        {
                            System.IO.File.Delete(file);
                        }

                        Logger.Verbose("Moving \"{0}\" to \"{1}\"", fileLocation, file);
                        System.IO.File.Move(fileLocation, file);
                    }
                }

                if (toDelete.Count > 0)
                {
                    foreach (string s in toDelete)
                    {
                        if (Directory.Exists(s))
                        {
                            try
                            {
                                Logger.Verbose("Deleting directory \"{0}\"", s);
                                DeleteDirectory(s);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error deleting directory: {0}", ex.Message);
                                Logger.Verbose(ex.StackTrace);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error moving directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Deletes depth-first: files are set to Normal attributes (clearing read-only and similar
        /// flags) and deleted, subfolders recurse, and the directory itself is removed last without
        /// the recursive flag. Every level catches and logs its own error, so a failing child also
        /// makes its parent's delete fail and be logged.
        /// </summary>
        private void DeleteDirectory(string target_dir)
        {
            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, false);
            }
            catch (Exception e)
            {
                Logger.Error("Error deleting directory \"{0}\": {1}", target_dir, e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Turns a path into one comparable form: full path, no trailing separator, upper case. For
        /// example, d:\old\a\ becomes D:\OLD\A.
        /// </summary>
        private string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath)
                          .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                          .ToUpperInvariant();
        }

        /// <summary>
        /// Shows the folder selection for the profile's account. Only a dialog result of true with
        /// a non-null selection saves anything: the mappings are consolidated into the
        /// configuration, synchronization is continued or started, and a full synchronization
        /// begins. Cancelling leaves everything unchanged.
        /// </summary>
        private void selectSyncFolderCommandInternal(object obj)
        {
            try
            {
                Logger.Verbose("About to show select sync folder dialog (Preferences)...");
                ProfileItem profileItem = obj as ProfileItem;
                FolderMapping mapping = profileItem.FolderMapping;
                if (mapping != null)
                {
                    Logger.Verbose("Current profile is {0}", mapping.ShortDescription);
                    var folderWindow = new SelectFolderToSynchronizeWindow(mapping.Account);
                    var result = folderWindow.ShowDialog();
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        try
                        {
                            var newMappings = folderWindow.FolderMappings;

                            Logger.Verbose("About to save new chosen foldermappings...");
                            if (newMappings != null)
                            {
                                IocContainer.Get<IConfiguration>().ConsolidateFolderMappingsAfterNewSelection(mapping.LinkID, newMappings);

                                bool restartResult = StartStopFacade.Continue();

                                if (!restartResult)
                                {
                                    StartStopFacade.Start();
                                }

                                ISynchronizationManager synchMan = IocContainer.Get<ISynchronizationManager>();
                                synchMan.SynchronizeAllAsync();
                            }
                            else
                            {
                                Logger.Verbose("New foldermappings are null...");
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
            catch (Exception exc)
            {
                Logger.Error("Error select sync folder command internal: {0}", exc.Message);
                Logger.Verbose(exc.StackTrace);
            }
        }

        /// <summary>
        /// Opens the same password dialog as EditCommandInternal for the profile's account but does
        /// not reload the profile list afterwards.
        /// </summary>
        private void EditProfileInternal(object commandParamerter)
        {
            var profileItem = commandParamerter as ProfileItem;

            if (profileItem == null)
            {
                throw new ArgumentException("commandParamerter is not an instance of FolderMapping", "commandParamerter");
            }

            CreateViewService.ShowDialog<UpdatePasswordDialogViewModel>(false, w =>
            {
                ((UpdatePasswordDialogViewModel)w.DataContext).Account = profileItem.FolderMapping.Account;
            });
        }

        /// <summary>
        /// Oks the internal.
        /// </summary>
        private void OkInternal()
        {
            // Applies only when something differs, so pressing OK without changes closes the
            // window without writing the configuration.
            if (CanApplyChangesInternal())
            {
                ApplyChangesInternal();
            }

            // A failed proxy save sets doNotClose; it is reset here so the next OK can close the
            // window again.
            if (doNotClose)
            {
                doNotClose = false;
                return;
            }

            this.OnRequestClosing(null);
        }

        /// <summary>
        /// Edits the command internal.
        /// </summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <exception cref="System.ArgumentException">commandParamerter is not an instance of FolderMapping;commandParamerter</exception>
        private void EditCommandInternal(object commandParameter)
        {
            var profileItem = commandParameter as ProfileItem;

            if (profileItem == null)
            {
                throw new ArgumentException("commandParamerter is not an instance of FolderMapping", "commandParamerter");
            }

            CreateViewService.ShowDialog<UpdatePasswordDialogViewModel>(false, w =>
            {
                ((UpdatePasswordDialogViewModel)w.DataContext).Account = profileItem.FolderMapping.Account;
            });

            this.ReloadProfiles();
        }

        #endregion Helper methods
    }
}
