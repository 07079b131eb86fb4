/*
 * Backs a control that links a local folder to a remote folder for one folder mapping, filling in
 * defaults and validating the result. LoadDefaultFoldersAsync starts a background thread that
 * works under a lock. It fills any empty local path, remote folder id or remote folder name with
 * defaults, shows a loading animation around that work, then validates the mapping and publishes
 * the message. The optional callback runs afterward, or after an error has been shown. The local
 * folder command shows a folder browser, warns before accepting a drive root and revalidates. The
 * remote folder command replaces AdditionalFolderMappings with the folders chosen in a selection
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.CyleVel.UI.ViewModel.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class LinkFoldersControlViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Serializes LoadDefaultFolders runs so two threads never fill defaults on the same
        /// mapping at the same time.
        /// </summary>
        private readonly object remoteFolderLoadingLock = new object();

        public LinkFoldersControlViewModel()
        {
            this.LoadingFoldersInProgress = false;
            this.IsFolderMappingIsValid = false;
        }

        public FolderMapping FolderMapping { get; set; }
        public List<FolderMapping> AdditionalFolderMappings { get; set; }

        /// <summary>
        /// A plain auto-property with no change notification; callers read it after loading or
        /// after a local folder pick.
        /// </summary>
        public bool IsFolderMappingIsValid { get; set; }

        private Visibility loadingAnimationVisibility;
        public Visibility LoadingAnimationVisibility
        {
            get { return this.loadingAnimationVisibility; }
            set
            {
                this.loadingAnimationVisibility = value;
                this.OnPropertyChanged("LoadingAnimationVisibility");
            }
        }

        private string selectLocalFolderMessage = string.Empty;
        public string SelectLocalFolderMessage
        {
            get { return this.selectLocalFolderMessage; }
            set
            {
                this.selectLocalFolderMessage = value;
                this.OnPropertyChanged("SelectLocalFolderMessage");
            }
        }

        private ICommand openRemoteFolderDialogCommand;
        public ICommand OpenRemoteFolderDialog
        {
            get
            {
                if (openRemoteFolderDialogCommand == null)
                {
                    openRemoteFolderDialogCommand = new RelayCommand(x => this.OpenRemoteFolderDialogInternal());
                }

                return openRemoteFolderDialogCommand;
            }
        }

        private ICommand openLocalFolderDialogCommand;
        public ICommand OpenLocalFolderDialog
        {
            get
            {
                if (openLocalFolderDialogCommand == null)
                {
                    openLocalFolderDialogCommand = new RelayCommand(x => this.OpenLocalFolderDialogInternal());
                }

                return openLocalFolderDialogCommand;
            }
        }
		
        /// <summary>
        /// Also without notification; true only while defaults are being filled inside the lock.
        /// </summary>
        public bool LoadingFoldersInProgress { get; set; }

        /// <summary>
        /// The callback is passed as the thread start argument, typed as object, and runs on the
        /// worker thread rather than the UI thread.
        /// </summary>
        public void LoadDefaultFoldersAsync(Action callback)
        {
            var loadingThread = new Thread(LoadDefaultFolders) {IsBackground = true};
            loadingThread.Start(callback);
        }

        private void LoadDefaultFolders(object callBack)
        {
            Action callbackaction = null;
            try
            {
                lock (this.remoteFolderLoadingLock)
                {
                    if (callBack != null)
                    {
                        // A non-null argument must be an Action; any other type throws here, and
                        // the catch block then runs with no callback.
                        callbackaction = (Action) callBack;
                    }

                    this.LoadingFoldersInProgress = true;
                    this.LoadingAnimationVisibility = Visibility.Visible;
                    // Each default is applied only when the value is null or empty, so values
                    // already set are kept.
                    if (string.IsNullOrEmpty(this.FolderMapping.LocalFolderPath))
                    {
                        var localdefaultDir = IocContainer.Get<ILocalDefaultDirectory>();
                        this.FolderMapping.LocalFolderPath = localdefaultDir.GetLocalDefaultDirectory();
                    }

                    if (string.IsNullOrEmpty(this.FolderMapping.RemoteFolderId))
                    {
                        this.FolderMapping.RemoteFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(this.FolderMapping);
                    }

                    if (string.IsNullOrEmpty(this.FolderMapping.RemoteFolderName))
                    {
                        this.FolderMapping.RemoteFolderName = InfostoreDefaultFolder.GetDefaultRootFolderTitle(this.FolderMapping);
                    }

                    this.LoadingAnimationVisibility = Visibility.Hidden;
                    this.LoadingFoldersInProgress = false;
                    string localValidationMessage;
                    // The validator returns the validity and fills the message through the out
                    // parameter; the message is published whether the mapping is valid or not.
                    this.IsFolderMappingIsValid = IocContainer.Get<IFolderMappingValidationSet>()
                                                              .ValidateFolderMappings(this.FolderMapping, out localValidationMessage);
                    this.SelectLocalFolderMessage = localValidationMessage;
                }

                // Raised once, outside the lock, after any of the three fields may have changed.
                this.OnPropertyChanged("FolderMapping");
                
                if (callbackaction != null)
                {
                    // The callback is copied and the variable cleared before the call, so if the
                    // callback throws, the catch block does not run it a second time.
                    var action = callbackaction;
                    callbackaction = null;
                    action();
                }
            }
            catch (Exception e)
            {
                // On failure the loading state is reset as on success, the error is shown, and the
                // callback still runs.
                this.LoadingAnimationVisibility = Visibility.Hidden;
                this.LoadingFoldersInProgress = false;
                this.ShowErrorMessageDispatched(e);
                if (callbackaction != null)
                {
                    callbackaction();
                }
            }
        }

        private void ShowErrorMessageDispatched(Exception e)
        {
            // Invoke is synchronous, so the worker thread waits until the message box is dismissed
            // before the callback in the catch block runs.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<Exception>(this.ShowErrorMessageDispatched), new object[] { e });
                return;
            }

            Logger.Error(e.Message);
            Logger.Verbose(e.StackTrace);
            // The error box is owned by the window found for WizardViewModel.
            MessageBox.Show(CreateViewService.FindWindow<WizardViewModel>(), e.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OpenLocalFolderDialogInternal()
        {
            var selected = false;
            // The browser reopens only when the user declines a root folder; any other outcome,
            // including cancel, ends the loop.
            while (!selected)
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowDialog();
                selected = true;            
                // Each pass uses a new dialog, so cancelling leaves SelectedPath empty and nothing
                // changes.
                if (!string.IsNullOrEmpty(dlg.SelectedPath))
                {
                    // DirectoryInfo.Parent is null only for a root such as C:\, which triggers the
                    // confirmation.
                    if (new System.IO.DirectoryInfo(dlg.SelectedPath).Parent == null)
                    {
                        var result = MessageBox.Show("The selected folder is a root folder, probably containing a large number of files. Do you really want to select this folder for synchronization?", IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result != MessageBoxResult.Yes) 
                        {
                             selected = false;
                        }
                    }
                    if(selected)
                    {
                        // Set the path, notify, then validate, as at the end of
                        // LoadDefaultFolders.
                        this.FolderMapping.LocalFolderPath = dlg.SelectedPath;
                        this.OnPropertyChanged("FolderMapping");
                        string localValidationMessage;
                        this.IsFolderMappingIsValid = IocContainer.Get<IFolderMappingValidationSet>()
                                                             .ValidateFolderMappings(this.FolderMapping, out localValidationMessage);
                        this.SelectLocalFolderMessage = localValidationMessage;
                  }
                }
            }
        }

        private void OpenRemoteFolderDialogInternal()
        {
            try
            {
                Logger.Verbose("About to show select sync folder dialog (Wizard)...");
                Logger.Verbose("Current profile is {0}", this.FolderMapping.ShortDescription);
                var selectFolder = new SelectFolderToSynchronizeWindow(this.FolderMapping.Account);
                var result = selectFolder.ShowDialog();
                // ShowDialog returns a nullable bool; only true applies the selection, so
                // cancelling keeps the existing list.
                if (result != null && (bool)result)
                {
                    // The previous additional mappings are replaced, not merged, so the list must
                    // already exist.
                    this.AdditionalFolderMappings.Clear();
                    Logger.Verbose("Following foldermappings are chosen: {0}", string.Join(", ", selectFolder.FolderMappings.Select(x=>x.ShortDescription)));
                    this.AdditionalFolderMappings.AddRange(selectFolder.FolderMappings);
                }
            }
            catch (Exception e)
            {
                // Errors from opening or using the selection window are shown in a bare message
                // box and are not logged.
                MessageBox.Show(e.Message);
            }
        }
    }
}
