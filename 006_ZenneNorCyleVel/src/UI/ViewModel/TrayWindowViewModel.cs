/*
 * Backs the tray icon and its context menu, turning events from the synchronization manager, error
 * manager, state monitor, unlinker, quota checker and shutdown signal into bindable properties,
 * balloons and dialogs. In runtime mode only, the constructor takes the services from the IoC
 * container, subscribes the handlers and builds the first tooltip, recent-files menu and
 * root-folder menu. Dispose removes those subscriptions, and the finalizer removes the weak
 * language listener. Several handlers check Dispatcher access and re-post themselves to the UI
 * thread before changing bound state. The menu commands are created lazily and cached, and they
 * open windows, toggle synchronization or raise the request to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util;
using ZenneNor.CyleVel.Core.Util.Icons;
using ZenneNor.CyleVel.Core.Util.String;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification;
using ZenneNor.CyleVel.UI.View.Wizard;
using Button = System.Windows.Controls.Button;

namespace ZenneNor.CyleVel.UI.ViewModel
{
  /// <summary>
  /// Also listens for LanguageChangedEventManager through IWeakEventListener, so the translation
  /// manager does not keep a strong reference to this view model.
  /// </summary>
  internal class TrayWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel, IWeakEventListener
  {
    #region Private Fields

    private readonly IConfiguration configuration;
    private readonly IIconTheme iconTheme;
    private readonly ISynchronizationManager synchronizationManager;
    private readonly ITranslationManager translationManager;
    /// <summary>
    /// Starts empty so that bindings and RecentlyChangedFilesExist, which reads Count, still work
    /// when the constructor skips runtime setup.
    /// </summary>
    private ObservableCollection<MenuItem> recentlyChangedFilesItems = new ObservableCollection<MenuItem>();
    /// <summary>
    /// UpdateRootFolderItems sets this to null when there are fewer than two root folders, so any
    /// reader must allow for null.
    /// </summary>
    private ObservableCollection<MenuItem> rootFoldersItems = new ObservableCollection<MenuItem>();
    private ICommand openCyleVelFolderCommand;
    private ICommand openPreferencesCommand;
    private ICommand quitCyleVelCommand;
    private ICommand showQuarantineWindowCommand;
    private ICommand showRequestHistoryCommand;
    private ICommand showTrayIconOverviewCommand;
    private string toggleStartStopCommandCaption;
    private ICommand toggleStartStopSyncCommand;
    private string toolTipText;
    private ImageSource trayIcon;
    private ICommand updateRecentlyChangedFilesCommand;
    /// <summary>
    /// PauseResumeEnabled, HelpEnabled, HelpVisibility and PreferencesEnabled are recomputed by
    /// ContextMenuOpenedInternal each time the menu opens.
    /// </summary>
    private bool pauseResumeEnabled;
    private ICommand contextMenuOpened;
    private bool helpEnabled;
    private ICommand helpCommand;
    private bool preferencesEnabled;
    private Visibility helpVisibility;

    #endregion

    /// <summary>
    /// Returning true tells the weak event manager the event was handled. On a language change,
    /// only the pause/resume caption is re-translated from the current running state.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof(LanguageChangedEventManager))
      {
        UpdateToogleStartStopCommandCaption(synchronizationManager.IsRunning);
        return true;
      }

      return false;
    }

    /// <summary>
    ///   Initializes a new instance of the TrayWindowViewModel class.
    /// </summary>
    public TrayWindowViewModel()
    {
      try
      {
        // At design time nothing is resolved or subscribed, so the service fields stay null and
        // the collections keep their empty initial values.
        if (IsRuntimeMode())
        {
          configuration = IocContainer.Get<IConfiguration>();
          translationManager = IocContainer.Get<ITranslationManager>();
          iconTheme = IocContainer.Get<IIconTheme>();

          // register event manager
          LanguageChangedEventManager.AddListener(translationManager, this);

          synchronizationManager = IocContainer.Get<ISynchronizationManager>();
          // The caption is set from the current state at once, because Started or Stopped may
          // already have been raised before this subscription.
          UpdateToogleStartStopCommandCaption(synchronizationManager.IsRunning);

          synchronizationManager.Started += requestQueue_Started;
          synchronizationManager.Stopped += requestQueue_Stopped;
          synchronizationManager.FinishedCycle += FinishedCycle;
          synchronizationManager.SessionExpired += SessionExpired;
          synchronizationManager.WrongCredentials += WrongCredentials;

          var errMgr = IocContainer.Get<IErrorManager>();
          errMgr.NewError += ErrorManagerNewError;

          var stateMonitor = IocContainer.Get<IStateMonitor>();
          // Seeds the tooltip now, and StateChanged keeps it current afterwards.
          ToolTipText = stateMonitor.TextForState;
          stateMonitor.StateChanged += StateChanged;

          IocContainer.Get<IUnlinker>().MappingUnlinked += MappingUnlinked;

          recentlyChangedFilesItems = GetRecentlyChangedFileItems();
          rootFoldersItems = new ObservableCollection<MenuItem>();

          UpdateRootFolderItems();

          QuotaAccess.QuotaWarning += QuotaWarning;

          //Wait for shutdown
          Shutdown.ShutdownRequested += HandleShutdownRequest;
          // Begins with the pause icon until the first StateChanged picks an icon that matches the
          // state.
          TrayIcon = iconTheme.TrayIconPause;
        }
      }
      catch (Exception e)
      {
        // Construction failures are logged and then rethrown, so the caller still sees the
        // exception.
        Logger.Error(e.Message);
        Logger.Verbose(e.StackTrace);
        throw;
      }
    }

    /// <summary>
    /// Unlike the other marshalled handlers, this one uses the blocking Dispatcher.Invoke, so the
    /// thread that signals shutdown waits until the close request has been raised on the UI thread.
    /// </summary>
    private void HandleShutdownRequest(object sender, EventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action<object, EventArgs>(HandleShutdownRequest), sender, e);
        return;
      }
      else
        QuitCyleVelCommandInternal();
    }

    public ImageSource TrayIcon
    {
      get
      {
        return trayIcon;
      }
      set
      {
        // Raises PropertyChanged on every set, even when the same image is assigned again.
        trayIcon = value;
        OnPropertyChanged("TrayIcon");
      }
    }

    private void ErrorManagerNewError(object sender, SyncErrorEventArgs e)
    {
      // Only errors that have a rule and are flagged to warn the user produce a balloon. If the
      // rule has no custom message, the translated default text is shown.
      if (e.ErrorRule != null && e.WarnUser)
      {
        string balloonText = string.IsNullOrEmpty(e.ErrorRule.CustomErrorMessage)
                               ? IocContainer.Get<ITranslationManager>().Translate("TrayIcon_Balloon_DefaultError").ToString()
                               : e.ErrorRule.CustomErrorMessage;

        // Clicking the balloon opens the preferences dialog and switches it to the messages tab.
        TrayIconService.ShowSystemBalloon(CyleVelName, balloonText, BalloonIcon.None, () =>
                                                                                               {
                                                                                                 var openPref = CreateViewService.ShowDialog<PreferencesWindowViewModel>(true);
                                                                                                 ((PreferencesWindow) openPref).FocusMessageTabByName("TabItemMessages");
                                                                                               });
      }
    }

    ~TrayWindowViewModel()
    {
      // The weak listener is removed here rather than in Dispose.
      LanguageChangedEventManager.RemoveListener(translationManager, this);
    }

    private void QuotaWarning(object sender, QuotaAccessEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action<object, QuotaAccessEventArgs>(QuotaWarning), sender, e);
        return;
      }

      // The balloon text has the form "server: translated warning", and the warning is filled with
      // the application name and the used percentage.
      string text = e.FolderMapping.RemoteServer + ": " + (string)translationManager.Translate("Quota_Warning_Text", configuration.ApplicationName, e.UsedInPercent);
      string title = (string)translationManager.Translate("Quota_Warning_Title");

      TrayIconService.ShowSystemBalloon(title, text, BalloonIcon.Warning, () =>
                                                                          {
                                                                            try
                                                                            {
                                                                              if (!String.IsNullOrEmpty(e.QuotaUrl))
                                                                              {
                                                                                // Only absolute http or https addresses are passed
                                                                                // to Process.Start. Empty or other URLs are only
                                                                                // logged, and a failing start is shown in a message
                                                                                // box.
                                                                                if (IsWebUrl(e.QuotaUrl))
                                                                                {
                                                                                  Process.Start(e.QuotaUrl);
                                                                                }
                                                                                else
                                                                                {
                                                                                  Logger.Warning("Ignoring quota URL that is not an http or https address on click event handler");
                                                                                }
                                                                              }
                                                                              else
                                                                              {
                                                                                Logger.Info("Ignoring empty quota URL on click event handler");
                                                                              }
                                                                            }
                                                                            catch(Exception ex)
                                                                            {
                                                                              MessageBox.Show(ex.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                                                                              Logger.Error(ex.Message);
                                                                              Logger.Verbose(ex.StackTrace);
                                                                            }
                                                                          });
    }

    private void FinishedCycle(object sender, FinishedCycleEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action<object, FinishedCycleEventArgs>(FinishedCycle), sender, e);
        return;
      }

      // Rebuilds the recent-files menu after each finished cycle, on the UI thread.
      UpdateRecentlyChangedFilesInternal();
    }

    private void SyncErrorReaction()
    {
      // Shows the error window as a dialog and gives it focus.
      Window win = CreateViewService.ShowDialog<ErrorViewModel>(true);

      win.Focus();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // These detach exactly the handlers that the constructor attached, so that the services no
        // longer hold this instance.
        synchronizationManager.Started -= requestQueue_Started;
        synchronizationManager.Stopped -= requestQueue_Stopped;
        synchronizationManager.FinishedCycle -= FinishedCycle;
        synchronizationManager.SessionExpired -= SessionExpired;
        synchronizationManager.WrongCredentials -= WrongCredentials;

        IocContainer.Get<IErrorManager>().NewError -= ErrorManagerNewError;

        var stateMonitor = IocContainer.Get<IStateMonitor>();
        stateMonitor.StateChanged -= StateChanged;

        IocContainer.Get<IUnlinker>().MappingUnlinked -= MappingUnlinked;
        QuotaAccess.QuotaWarning -= QuotaWarning;
        Shutdown.ShutdownRequested -= HandleShutdownRequest;
      }
    }

    #region Public Properties

    public string ToolTipText
    {
      get
      {
        return toolTipText;
      }
      set
      {
        // Raises PropertyChanged only when the text really changes, which keeps repeated state
        // events with the same text from refreshing the binding.
        if (toolTipText != value)
        {
          toolTipText = value;
          OnPropertyChanged("ToolTipText");
        }
      }
    }

    public string ToggleStartStopCommandCaption
    {
      get
      {
        return toggleStartStopCommandCaption;
      }
      set
      {
        toggleStartStopCommandCaption = value;
        OnPropertyChanged("ToggleStartStopCommandCaption");
      }
    }

    public string CyleVelName
    {
      get
      {
        // Read from the configuration on every access, so it needs the runtime configuration to be
        // present.
        return configuration.ApplicationName;
      }
    }

    public ICommand OpenCyleVelFolderCommand
    {
      get
      {
        // The command is created on first access and cached. It can execute only while
        // DirectoryManager reports at least one folder.
        return openCyleVelFolderCommand ??
               (openCyleVelFolderCommand = new RelayCommand(OpenCyleVelFolderInternal, x => DirectoryManager.Instance.Folders.Count > 0));
      }
    }

    public ICommand OpenPreferencesCommand
    {
      get
      {
        return openPreferencesCommand ??
               (openPreferencesCommand = new RelayCommand(x => OpenPreferencesInternal()));
      }
    }

    public ICommand ShowTrayIconOverviewCommand
    {
      get
      {
        return showTrayIconOverviewCommand ??
               (showTrayIconOverviewCommand = new RelayCommand(ShowTrayIconOverviewInternal));
      }
    }

    public ICommand ShowRequestHistoryCommand
    {
      get
      {
        return showRequestHistoryCommand ??
               (showRequestHistoryCommand = new RelayCommand(x => ShowRequestHistoryCommandInternal()));
      }
    }

    public ICommand ToggleStartStopSyncCommand
    {
      get
      {
        return toggleStartStopSyncCommand ??
               (toggleStartStopSyncCommand = new RelayCommand(x => ToggleStartStopSyncCommandInternal()));
      }
    }

    public ICommand UpdateRecentlyChangedFilesCommand
    {
      get
      {
        return updateRecentlyChangedFilesCommand ??
               (updateRecentlyChangedFilesCommand = new RelayCommand(x => UpdateRecentlyChangedFilesInternal()));
      }
    }

    public ICommand ShowQuarantineWindowCommand
    {
      get
      {
        return showQuarantineWindowCommand ??
               (showQuarantineWindowCommand = new RelayCommand(x => ShowQuarantineWindowCommandInternal(), x => CanShowQuarantineWindowCommandInternal()));
      }
    }

    public ICommand QuitCyleVelCommand
    {
      get
      {
        return quitCyleVelCommand ??
               (quitCyleVelCommand = new RelayCommand(x => QuitCyleVelCommandInternal()));
      }
    }

    public ICommand HelpCommand
    {
      get
      {
        return helpCommand ??
               (helpCommand = new RelayCommand(x => HelpCommandInternal()));
      }
    }

    public ObservableCollection<MenuItem> RecentlyChangedFilesItems
    {
      get
      {
        return recentlyChangedFilesItems;
      }
      set
      {
        // Also raises RecentlyChangedFilesExist, because that value is derived from the new
        // collection's Count.
        recentlyChangedFilesItems = value;
        OnPropertyChanged("RecentlyChangedFilesItems");
        OnPropertyChanged("RecentlyChangedFilesExist");
      }
    }

    public bool RecentlyChangedFilesExist
    {
      get
      {
        // For example, a collection of 10 items gives true and an empty one gives false.
        return recentlyChangedFilesItems.Count > 0;
      }
    }

    public ObservableCollection<MenuItem> RootFolderItems
    {
      get
      {
        return rootFoldersItems;
      }
      set
      {
        // May be set to null, and UpdateRootFolderItems also assigns the field directly.
        rootFoldersItems = value;
        OnPropertyChanged("RootFolderItems");
      }
    }

    public bool PauseResumeEnabled 
    { 
      get 
      { 
        return pauseResumeEnabled; 
      } 
      set 
      { 
        pauseResumeEnabled = value; 
        OnPropertyChanged("PauseResumeEnabled"); 
      } 
    }

    public bool HelpEnabled 
    { 
      get
      { 
        return helpEnabled;
      } 

      set 
      { 
        helpEnabled = value;
        OnPropertyChanged("HelpEnabled"); 
      } 
    }

    public Visibility HelpVisibility 
    { 
      get
      { 
        return helpVisibility;
      } 

      set 
      { 
        helpVisibility = value;
        OnPropertyChanged("HelpVisibility"); 
      } 
    }

    public bool PreferencesEnabled 
    { 
      get 
      { 
        return preferencesEnabled; 
      } 
      set 
      { 
        preferencesEnabled = value; 
        OnPropertyChanged("PreferencesEnabled"); 
      } 
    }

    /// <summary>
    /// Bound to the menu's opened event, so the enabled and visible flags are recomputed from live
    /// state just before the menu is shown.
    /// </summary>
    public ICommand ContextMenuOpened { get { return contextMenuOpened ?? (contextMenuOpened = new RelayCommand(x => ContextMenuOpenedInternal())); } }

    #endregion

    #region Event Handlers
    private void SessionExpired(object sender, SessionExpiredEventArgs e)
    {
      // Runs on the raising thread without Dispatcher marshalling.
      this.HandleSessionExpired(e.RootFolderMapping);      
    }

    /// <summary>
    /// Asks for the password again after the server refused it; once the dialog has saved the new one, the account is resumed
    /// (the dialog saves it paused, and an error rule's retry run before the answer logged in with the old password and scheduled no other).
    /// </summary>
    private void WrongCredentials(object sender, WrongCredentialsEventArgs e)
    {
      // queued, so the error manager that signals it does not wait for the dialog
      Dispatcher.BeginInvoke(new Action(() =>
      {
        // Only one re-enter dialog is shown at a time. A second signal that arrives while one is
        // visible is dropped.
        if (!IsWindowOpen<ReEnterPasswordDialogWindow>())
        {
          var window = new ReEnterPasswordDialogWindow();
          ((ReEnterPasswordDialogViewModel)window.DataContext).Account = e.Account;
          // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
          // leaves the account paused.
          if (window.ShowDialog() == true)
          {
            StartStopFacade.Resume(e.Account);
          }
        }
      }));
    }

    private void HandleSessionExpired(FolderMapping rootFolderMapping)
    {
      // Synchronization is stopped before the user is told, so no more requests go out with the
      // expired session.
      StartStopFacade.Stop();

      string title = (string)translationManager.Translate("TrayIcon_Balloon_AuthenticationError_Title", CyleVelName);
      string text = (string)translationManager.Translate("TrayIcon_Balloon_AuthenticationError_Text", CyleVelName);

      TrayIconService.ShowSystemBalloon(title, text, BalloonIcon.Error, () =>
      {
        // The dialog's initializer callback sets the account on its view model before the dialog
        // is shown, so the password update targets the mapping whose session expired.
        CreateViewService.ShowDialog<UpdatePasswordDialogViewModel>(true, (w) =>
        {
          ((UpdatePasswordDialogViewModel)w.DataContext).Account = rootFolderMapping.Account;
        });
      }
      );
    }


    private void UpdateRecentlyChangedFilesInternal()
    {
      try
      {
        // Assigns through the property so that both RecentlyChangedFilesItems and
        // RecentlyChangedFilesExist raise change notification. A failure is only logged and leaves
        // the old list in place.
        RecentlyChangedFilesItems = GetRecentlyChangedFileItems();
      }
      catch (Exception e)
      {
        Logger.Error(e.Message);
        Logger.Verbose(e.StackTrace);
      }
    }

    private void OpenCyleVelFolderInternal(object param)
    {
      try
      {
        // With several main folders, a popup menu from CreateRootFolderItems is shown at the
        // taskbar icon passed as the command parameter. With exactly one, it opens directly. With
        // none, nothing happens.
        if (DirectoryManager.Instance.MainFolders.Count > 1)
        {
          var tb = (TaskbarIcon)param;
          var contextMenu = new ContextMenu();

          foreach (var item in CreateRootFolderItems())
            contextMenu.Items.Add(item);

          if (contextMenu.Items.Count > 0)
            tb.ShowCustomContextMenu(contextMenu);
        }
        else if (DirectoryManager.Instance.MainFolders.Count == 1)
        {
          OpenRootFolderInExplorer(DirectoryManager.Instance.MainFolders.First());
        }
      }
      catch (Exception e)
      {
        // Errors are shown in a message box and also logged, including errors from building the
        // icons in CreateRootFolderItems.
        MessageBox.Show(e.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
        Logger.Error(e.Message);
        Logger.Verbose(e.StackTrace);
      }
    }

    private void OpenRootFolderInExplorer(Account rootFolder)
    {
      // With ShortcutToRoot set, the main folder itself is opened; otherwise the subfolder named
      // by Globals.MyFilesString inside it is opened.
      var folderPath = configuration.ShortcutToRoot ? rootFolder.MainFolderPath : Path.Combine(rootFolder.MainFolderPath, Globals.MyFilesString);

      if (!string.IsNullOrEmpty(folderPath))
      {
        if (Directory.Exists(folderPath))
        {
          try
          {
            // Process.Start on a directory path opens that folder in the shell.
            Process.Start(folderPath);
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message);
            Logger.Error(ex.Message);
            Logger.Error(ex.StackTrace);
          }
        }
        else
        {
          Logger.Warning(String.Format("Could not open CyleVel directory {0} because it does not exist.", folderPath));
        }
      }
      else
      {
        Logger.Warning("Could not open CyleVel directory because it is not configured yet.");
      }
    }

    private void OpenPreferencesInternal()
    {
      CreateViewService.Show<PreferencesWindowViewModel>(true);
    }

    private void ShowTrayIconOverviewInternal(object param)
    {
      // The overview is shown as a custom balloon at the taskbar icon, with no animation and a
      // 5000 ms timeout.
      var element = CreateViewService.CreateElement<OverviewViewModel>();
      var tb = (TaskbarIcon)param;

      tb.ShowCustomBalloon(element, PopupAnimation.None, 5000);
      var viewModel = (ZenneNor.PublicUI.WPF.MVVM.ViewModel)element.DataContext;

      // When the overview asks to close, the balloon is closed and the local handler removes
      // itself, so repeated overviews do not stack handlers on one view model.
      viewModel.RequestClosing += EventHandler;

      void EventHandler(object sender, EventArgs e)
      {
        tb.CloseBalloon();
        viewModel.RequestClosing -= EventHandler;        
      }
    }

    private void OnBalloonClosing(object sender, RoutedEventArgs e)
    {
      // Set the Handled property to true if the close of the 
      // TaskbarIcon balloon needs to be cancelled.
      e.Handled = true;
    }

    private void ShowRequestHistoryCommandInternal()
    {
      CreateViewService.Show<RequestHistoryViewModel>(true);
    }

    private void UpdateToogleStartStopCommandCaption(bool running)
    {
      if (running)
      {
        // A running sync offers "pause", and a stopped one offers "resume".
        ToggleStartStopCommandCaption = (string)translationManager.Translate("Tray_Icon_Context_PauseSync");
      }
      else
      {
        ToggleStartStopCommandCaption = (string)translationManager.Translate("Tray_Icon_Context_ResumeSync");
      }
    }

    private void ToggleStartStopSyncCommandInternal()
    {
      try
      {
        bool syncRunning = IocContainer.Get<ISynchronizationManager>().IsRunning;

        var config = IocContainer.Get<IConfiguration>();

        var mappings = config.GetFolderMappings(false);

        // Select sets IsPaused on each mapping object in place and returns it, and ToList forces
        // that to run. If sync is running, every mapping becomes paused; if not, every mapping is
        // unpaused.
        mappings = mappings.Select(x =>
                                   {
                                     x.IsPaused = syncRunning;
                                     return x;
                                   }).ToList();
        // The changed pause flags are saved and the folders consolidated before Toggle, so the
        // persisted state already matches the new running state when it flips.
        config.UpdateFolderMappings(mappings.ToArray());

        DirectoryManager.Instance.ConsolidateFolders();

        StartStopFacade.Toggle();
      }
      catch (Exception ex)
      {
        // Failures are only logged, and the toggle is not shown as failed to the user.
        Logger.Error(ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }

    private void ShowQuarantineWindowCommandInternal()
    {
      CreateViewService.Show<ErrorViewModel>(true);
    }

    private bool CanShowQuarantineWindowCommandInternal()
    {
      var errorRepo = IocContainer.Get<ICyleVelSynchronizationErrorRepository>();
      // The quarantine window can be opened only while at least one synchronization error is
      // stored.
      return errorRepo.GetAll().Any();
    }

    private void QuitCyleVelCommandInternal()
    {
      // Raises the base class's closing request with no arguments. Both the quit command and the
      // shutdown signal end here.
      OnRequestClosing(null);
    }

    private void requestQueue_Stopped(object sender, RequestEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        // Re-posted without blocking to the UI thread, because the caption is a bound property.
        Dispatcher.BeginInvoke(new Action<object, RequestEventArgs>(requestQueue_Stopped), sender, e);
        return;
      }
      else
        UpdateToogleStartStopCommandCaption(false);
    }

    private void requestQueue_Started(object sender, RequestEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action<object, RequestEventArgs>(requestQueue_Started), sender, e);
        return;
      }
      else
        UpdateToogleStartStopCommandCaption(true);
    }

    private void StateChanged(object stateManager, StateManagerEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new Action<object, StateManagerEventArgs>(StateChanged), stateManager, e);
        return;
      }
      else
      {
        // The sender must be the IStateMonitor, because both the tooltip and the state are read
        // from it.
        ToolTipText = ((IStateMonitor)stateManager).TextForState;

        var theStateManager = (IStateMonitor)stateManager;

        // NotConnected, NotConfigured and Error share the error icon, Synchronizing and
        // UpdatingClient share the synchronizing icon, and any state not listed here keeps the
        // current icon.
        if (theStateManager.State == SyncState.NotConnected || theStateManager.State == SyncState.NotConfigured || theStateManager.State == SyncState.Error)
        {
          TrayIcon = iconTheme.TrayIconError;
        }
        else if (theStateManager.State == SyncState.Synchronized)
        {
          TrayIcon = iconTheme.TrayIconSynchronized;
        }
        else if (theStateManager.State == SyncState.Synchronizing || theStateManager.State == SyncState.UpdatingClient)
        {
          TrayIcon = iconTheme.TrayIconSynchronizing;
        }
        else if (theStateManager.State == SyncState.Stopped)
        {
          TrayIcon = iconTheme.TrayIconPause;
        }
      }
    }

    #endregion

    private ObservableCollection<MenuItem> GetRecentlyChangedFileItems()
    {
      var recentlyChangedFilesItems = new ObservableCollection<MenuItem>();
      // Asks the file repository for the 10 most recent entries, and each one becomes a menu item.
      var recentlyChangedFiles = IocContainer.Get<ICyleVelFileRepository>().FindRecent(10);

      foreach (var changedFile in recentlyChangedFiles)
      {
        Image image = null;

        try
        {
          // A 16-pixel shell icon is looked up by file name. If that fails, the error is logged
          // and the item is shown without an icon.
          var icon = SystemIconReader.GetFilesystemItemIcon(changedFile.FileName, SystemIconReader.ItemType.File, SystemIconReader.IconSize.IconSize16, SystemIconReader.IconStyle.StylePlain);
          image =
            new Image
            {
              Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromEmptyOptions())
            };
        }
        catch (Exception e)
        {
          Logger.Error(e.Message);
          Logger.Error(e.StackTrace);
        }

        // The header is shortened by StringShortener with the arguments 30 and 3. The item is
        // enabled only if the file exists at the moment the menu is built.
        MenuItem newMenuItem = new MenuItem
        {
          Header = StringShortener.Shorten(changedFile.FileName, 30, 3),
          Icon = image,
          IsEnabled = File.Exists(changedFile.FullName)
        };

        newMenuItem.Click += (sender, args) =>
        {
          try
          {
            // The shell opens the file with its associated program, and failures are shown and
            // logged.
            Process.Start(changedFile.FullName);
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message);
            Logger.Error(ex.Message);
            Logger.Error(ex.StackTrace);
          }
        };

        recentlyChangedFilesItems.Add(newMenuItem);
      }

      return recentlyChangedFilesItems;
    }

    public void UpdateRootFolderItems()
    {
      // The existing collection is cleared in place, so views bound to that same instance see the
      // items removed.
      if (rootFoldersItems != null)
      {
        rootFoldersItems.Clear();
      }

      List<MenuItem> tmpFolderItems = CreateRootFolderItems();

      // Show root folders submenu only if there is more than one root folder
      if (tmpFolderItems.Count > 1)
      {
        // A new collection is created, and change raised, only when the previous pass had set the
        // field to null.
        if (rootFoldersItems == null)
        {
          rootFoldersItems = new ObservableCollection<MenuItem>();
          OnPropertyChanged("RootFolderItems");
        }

        foreach (var item in tmpFolderItems)
        {
          rootFoldersItems.Add(item);
        }
      }
      else
      {
        // For example, one root folder gives one item, so the field becomes null and bindings are
        // told the submenu has gone.
        rootFoldersItems = null;
        OnPropertyChanged("RootFolderItems");
      }
    }

    private void MappingUnlinked(IUnlinker sender, UnlinkerEventArgs args)
    {
      // Rebuilds the root-folder menu after a mapping is unlinked. It runs on the raising thread.
      UpdateRootFolderItems();
    }

    private List<MenuItem> CreateRootFolderItems()
    {
      List<MenuItem> list = new List<MenuItem>();
      foreach (var rootFolder in DirectoryManager.Instance.MainFolders)
      {
        // No try/catch here, so a failure to load an icon goes to the caller and stops the whole
        // list from being built.
        var icon = SystemIconReader.GetFilesystemItemIcon(rootFolder.MainFolderPath, SystemIconReader.ItemType.Directory,
          SystemIconReader.IconSize.IconSize16, SystemIconReader.IconStyle.StylePlain);
        var image = new Image() { Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromEmptyOptions()) };
        // The header is the full main-folder path, and a click opens it through
        // OpenRootFolderInExplorer with the same ShortcutToRoot rule.
        MenuItem newMenuItem = new MenuItem
        {
          Header = rootFolder.MainFolderPath,
          Icon = image
        };
        newMenuItem.Click += (sender, args) =>
        {
          OpenRootFolderInExplorer(rootFolder);
        };

        list.Add(newMenuItem);
      }
      return list;
    }

    private void ContextMenuOpenedInternal()
    {
      // Pause/Resume
      var mappings = configuration.GetFolderMappings(false);
      // Pause/resume is offered only when at least one folder mapping is configured.
      PauseResumeEnabled = mappings.Count > 0;

      // Help

      HelpEnabled = Globals.RemoteCapabilities.Count > 0 && !string.IsNullOrEmpty(Globals.RemoteCapabilities.First().Value.HelpLink);

      HelpVisibility = configuration.HelpLinkAvailable ? Visibility.Visible : Visibility.Collapsed;

      // Preferences menu item is disabled if wizard window is open
      PreferencesEnabled = !IsWizardOpen();
    }

    private void HelpCommandInternal()
    {
      Logger.Verbose("Opening help...");

      // Only the first remote capabilities entry is consulted, and every failure case is logged
      // without telling the user.
      if (Globals.RemoteCapabilities.Count > 0)
      {
        Logger.Verbose("Found remote settings...");

        var helpUrl = Globals.RemoteCapabilities.First().Value.HelpLink;

        if (!string.IsNullOrEmpty(helpUrl))
        {
          Logger.Verbose("Help URL is: {0}", helpUrl);
          if (IsWebUrl(helpUrl))
            Process.Start(helpUrl);
          else
            Logger.Error("Can't show help because help URL is not an http or https address");
        }
        else
          Logger.Error("Can't show help because help URL is empty");
      }
      else
        Logger.Error("Can't show help because no remote settings are found");
    }

    private static bool IsWebUrl(string url)
    {
      Uri uri;
      return Uri.TryCreate(url, UriKind.Absolute, out uri)
             && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private bool IsWizardOpen()
    {
      // The wizard is matched by both its type and its translated title, so a dialog of the same
      // type with a different title does not count.
      return IsWindowOpen<View.Wizard.Wizard>(IocContainer.Get<ITranslationManager>().Translate("Wizard_Title").ToString());
    }

    /// <summary>
    ///  Check if window T is open (e.g.: IsWindowOpen(Wizard)). The optional argument title is to handle dialog windows that have the same type as their parent window.
    /// </summary>
    public bool IsWindowOpen<T>(string title = "") where T : Window
    {
      // Only visible windows count. Titles are compared with string.Equals, so the match is exact
      // and case-sensitive.
      return string.IsNullOrEmpty(title)
         ? Application.Current.Windows.OfType<T>().Any(w => w.Visibility == Visibility.Visible)
         : Application.Current.Windows.OfType<T>().Any(w => w.Visibility == Visibility.Visible && w.Title.Equals(title));
    }
  }
}
