/*
 * Generates a PGP key ring for an account, uploads it to Guard and stores the secret key ring
 * locally, all behind a modal dialog. The constructor starts GetEmail, which fetches the user's
 * e-mail in the background and unlocks the field only if that lookup fails. OkCommandInternal
 * checks connectivity, then on a worker thread builds the key ring from Email and KeyPassword,
 * uploads the armored ring and, once the upload succeeds, saves the secret ring under the account
 * id. Each outcome ends the dialog through OnRequestClosing, with DialogResult true only after a
 * successful upload. ClosingCommand sets a flag that can suppress that successful close.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Guard;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.i18n;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.User;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class CreateKeysViewModel : PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// Native handle of the dialog window, set from outside; OkCommandInternal passes it to
        /// WindowHelper.RemoveXFromWindow when key creation starts.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Runs both the user lookup in GetEmail and the Guard upload request.
        /// </summary>
        readonly Executor _executor;
        /// <summary>
        /// Its UserId is used to look up the e-mail, and its Id is the key under which the secret
        /// key ring is saved.
        /// </summary>
        private readonly Account _account;

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        private string _keyPassword;
        public string KeyPassword
        {
            get { return _keyPassword; }
            set
            {
                _keyPassword = value;
                OnPropertyChanged(nameof(KeyPassword));
                // OkButtonEnabled depends on both password fields, so bindings are told to re-read
                // it on every change.
                OnPropertyChanged(nameof(OkButtonEnabled));
            }
        }

        private string _keyPasswordConfirm;
        public string KeyPasswordConfirm
        {
            get { return _keyPasswordConfirm; }
            set
            {
                _keyPasswordConfirm = value;
                OnPropertyChanged(nameof(KeyPasswordConfirm));
                OnPropertyChanged(nameof(OkButtonEnabled));
            }
        }

        public ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;

        private bool _keyCreationRunning;
        /// <summary>
        /// True only when both passwords match, are non-empty and no creation is running. For
        /// example, "abc" and "abc" enable it, while "abc" and "abd", or two empty fields, do not.
        /// </summary>
        public bool OkButtonEnabled
        {
            get
            {
                return KeyPassword == KeyPasswordConfirm && !string.IsNullOrEmpty(KeyPassword) &&
                       !string.IsNullOrEmpty(KeyPasswordConfirm) && !_keyCreationRunning;
            }
        }

        private ICommand _okCommand;
        /// <summary>
        /// Created on first access; its can-execute check goes through OkCommandInternalEnabled, so
        /// the command follows OkButtonEnabled.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(OkCommandInternal, OkCommandInternalEnabled));

        private bool OkCommandInternalEnabled(object obj)
        {
            return OkButtonEnabled;
        }

        private ICommand _closeCommandSelf;
        public ICommand CloseCommandSelf
            => _closeCommandSelf ?? (_closeCommandSelf = new RelayCommand(CloseCommandSelfInternal));

        private bool _isEmailEnabled;
        public bool IsEmailEnabled
        {
            get { return _isEmailEnabled; }
            set
            {
                _isEmailEnabled = value;
                OnPropertyChanged(nameof(IsEmailEnabled));
            }
        }

        /// <summary>
        /// Shown while a key ring is being generated and uploaded; the constructor starts it
        /// collapsed.
        /// </summary>
        private Visibility _loadingWheelVisibility;
        public Visibility LoadingWheelVisibility
        {
            get { return _loadingWheelVisibility; }
            set
            {
                _loadingWheelVisibility = value;
                OnPropertyChanged(nameof(LoadingWheelVisibility));
            }
        }
        
        private ICommand _closingCommand;

        public ICommand ClosingCommand
        {
            get
            {
                // Created on first access; it can always execute, and executing it only records
                // the cancellation.
                return _closingCommand ?? (_closingCommand = new RelayCommand(x =>
                {
                    ClosingCommandInternal();
                },
                x => CanExecuteClosing()));
            }
        }

        private bool CanExecuteClosing()
        {
            return true;
        }

        /// <summary>
        /// Read in the successful-upload path: when set, the dialog is not asked to close with a
        /// true result.
        /// </summary>
        private bool _keyCreationCancelled;
        private void ClosingCommandInternal()
        {
            _keyCreationCancelled = true;
        }
        
        /// <summary>
        /// Collapses the loading wheel and starts the e-mail lookup without awaiting it, so the
        /// constructor returns before the address arrives.
        /// </summary>
        public  CreateKeysViewModel(Executor executor, Account account)
        {
            _executor = executor;
            _account = account;
            LoadingWheelVisibility = Visibility.Collapsed;
            GetEmail();
        }

        /// <summary>
        /// Closes with DialogResult false and with no password or folder mappings.
        /// </summary>
        private void CloseCommandSelfInternal(object obj) 
            => OnRequestClosing(new DialogResultEventArgs()
            {
                DialogResult = false,
                FolderMappings = null,
                Password = null
            });

        /// <summary>
        /// Async void command handler; every exception is caught inside, because nothing awaits it.
        /// </summary>
        private async void OkCommandInternal(object obj)
        {
            // Captured on the calling thread before Task.Run so the worker can marshal back
            // through it. It falls back to the current thread's dispatcher when no Application
            // exists.
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
      
            try
            {
                
                var connectionCheck = IocContainer.Get<IConnectionCheck>();
                LoadingWheelVisibility = Visibility.Visible;
                // Marks creation as running, which makes OkButtonEnabled false.
                _keyCreationRunning = true;
                WindowHelper.RemoveXFromWindow(WindowHandle);
                Logger.Verbose("Creating new key ring...");
                // Without a connection nothing is generated: the network error is shown and the
                // dialog closes with false.
                if (connectionCheck.IsConnected())
                {
                    // The key ring is built from the e-mail and password as they are at this
                    // moment.
                    var helper = new PgpKeyHelper(Email, KeyPassword);
                    // Generation and upload run on a thread-pool thread, so the UI stays
                    // responsive while the loading wheel is shown.
                    await Task.Run(() =>
                    {
                        helper.GenerateKeyRing();
                        Logger.Verbose($"Trying to upload key ring to Guard...");
                        // Uploads the ASCII-armored key ring, passing KeyPassword for both
                        // password arguments.
                        var req = new GuardUploadRequest(helper.AsciiArmoredKeyRing, KeyPassword, KeyPassword);
                        var sendResponse = req.GetResponse(_executor);
                        // The secret key ring is saved locally only after Guard accepts the
                        // upload, so a failed upload stores nothing.
                        if (!sendResponse.HasErrors)
                        {
                            
                            IocContainer.Get<IConfiguration>().SaveSecretKeyRingOfAccount(helper.PgpSecretKeyRing,
                                _account.Id);
                            LoadingWheelVisibility = Visibility.Collapsed;
                            // On the worker thread CheckAccess is false, so closing is marshalled
                            // to the UI thread; the cancellation flag is checked only in that
                            // branch.
                            if (!dispatcher.CheckAccess())
                                dispatcher.Invoke(() =>
                                {
                                    if (!_keyCreationCancelled)
                                        OnRequestClosing(new DialogResultEventArgs()
                                        {
                                            DialogResult = true,
                                            FolderMappings = null,
                                        });
                                });
                            else
                                OnRequestClosing(new DialogResultEventArgs()
                                {
                                    DialogResult = true,
                                    FolderMappings = null,
                                });
                        }
                        else
                        {
                            Logger.Error("Error uploading key...skipping...");
                            Logger.Verbose(sendResponse.Error);
                            // Upload failed: after logging, the error box and the close with false
                            // run on the UI thread.
                            if (!dispatcher.CheckAccess())
                                dispatcher.Invoke(() =>
                                {
                                    // Fallback message box for uploading error
                                    WindowHelper.ShowErrorMessageBox("Error_Guard_Upload_Error");
                                    OnRequestClosing(new DialogResultEventArgs()
                                    {
                                        DialogResult = false,
                                        FolderMappings = null,
                                    });
                                });
                            else
                            {
                                // Fallback message box for uploading error
                                WindowHelper.ShowErrorMessageBox("Error_Guard_Upload_Error");
                                OnRequestClosing(new DialogResultEventArgs()
                                {
                                    DialogResult = false,
                                    FolderMappings = null
                                });
                            }
                        }
                    });
                }
                else
                {
                    Logger.Error("No connection available...skipping...");
                    if (!dispatcher.CheckAccess())
                        dispatcher.Invoke(() =>
                        {
                            WindowHelper.ShowErrorMessageBox("Error_Guard_Upload_Network");
                            OnRequestClosing(new DialogResultEventArgs()
                            {
                                DialogResult = false,
                                FolderMappings = null,
                            });
                        });
                    else
                    {
                        WindowHelper.ShowErrorMessageBox("Error_Guard_Upload_Network");
                        OnRequestClosing(new DialogResultEventArgs()
                        {
                            DialogResult = false,
                            FolderMappings = null,
                        });

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the check, generation, upload or save ends up here, including
                // one rethrown by the awaited task. The wheel is hidden, the error is shown and
                // the dialog closes with false.
                LoadingWheelVisibility = Visibility.Collapsed;
                Logger.Error("Error creating key ring for Guard: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                
                // Fallback message box for general error
                WindowHelper.ShowErrorMessageBox("Error_Guard_Creating_General");
                OnRequestClosing(new DialogResultEventArgs()
                {
                    DialogResult = false,
                    FolderMappings = null,
                });
            }
        }

        /// <summary>
        /// Runs the user lookup on a worker thread. The e-mail field stays disabled when Email1 is
        /// found, and it is enabled for manual entry when the request reports errors or throws.
        /// </summary>
        private async void GetEmail()
        {
            try
            {
                await Task.Run(() =>
                {
                    // Disabled first, so the field cannot be edited while the lookup runs.
                    IsEmailEnabled = false;
                    var userGetRequest = new UserGETRequest(_account.UserId);
                    var userGetResponse = userGetRequest.GetResponse(_executor);
                    if (!userGetResponse.HasErrors)
                        Email = userGetResponse.Data.Email1;
                    else
                        IsEmailEnabled = true;
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting email address: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                IsEmailEnabled = true;
            }
        }
    }
}
