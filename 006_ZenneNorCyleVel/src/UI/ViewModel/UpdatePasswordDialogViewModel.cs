/*
 * Re-enters login credentials for an existing Account and, on success, reconnects it and restarts
 * syncing. WindowLoaded copies the server and user name from the account's current credential
 * handler. Once all three fields are filled, UpdatePassword builds a new handler and starts an
 * asynchronous login test. Its callback runs on the UI thread, stops syncing, replaces the old
 * session with a login that uses the new handler, and checks the server's user id against the
 * account's. The account is saved, syncing restarted and the dialog closed with a true result
 * unless the ids differ, the me request reports an error, or a required multi-factor prompt is not
 * confirmed.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Login;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.Public;
using ZenneNor.Public.Ajax.Common;
using ZenneNor.Public.Ajax.User;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class UpdatePasswordDialogViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        #region Fields

        private readonly IConfiguration configuration;
        private readonly ITranslationManager translationManager;

        private readonly CredentialLoginTester credentialLoginTester = new CredentialLoginTester();

        private string loginMessage;
        private SolidColorBrush loginMessageColor;
        private Visibility loginMessageVisibility;
        private string password;
        private bool isEnabled = true;
        private ICommand updatePasswordCommand;
        private string server;
        private string userName;
        private ICommand windowLoaded;

        private CredentialAuthenticationHandler credentialAuthenticationHandler;

        #endregion Fields

        #region Constructors

        public UpdatePasswordDialogViewModel()
        {
            // When IsRuntimeMode returns false, configuration and translationManager stay null, so
            // ServerAdressVisibility, UsernameLabel and the login test cannot be used.
            if (IsRuntimeMode())
            {
                translationManager = IocContainer.Get<ITranslationManager>();
                configuration = IocContainer.Get<IConfiguration>();

                // At construction, any open window whose view model is a PreferencesWindowViewModel is
                // closed; the null-conditional covers the case where none is open.
                var preferencesWindow = CreateViewService.FindWindow<PreferencesWindowViewModel>();
                preferencesWindow?.Close();
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// CanExecute delegates to CanUpdatePasswordInternal, so the command reports it cannot run
        /// until server, user name and password are all non-empty.
        /// </summary>
        public ICommand UpdatePassword
        {
            get
            {
                if (updatePasswordCommand == null)
                    updatePasswordCommand = new RelayCommand(
                        x => { UpdatePasswordInternal(); },
                        x => { return CanUpdatePasswordInternal(); });
                return updatePasswordCommand;
            }
        }

        private ICommand _cancelCommand { get; set; }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(x => CancelCommandInternal());
                return _cancelCommand;
            }
        }

        private void CancelCommandInternal()
        {
            OnRequestClosing(null);
        }

        public ICommand WindowLoaded
        {
            get
            {
                if (windowLoaded == null)
                    windowLoaded = new RelayCommand(x => { WindowLoadedInternal(); });
                return windowLoaded;
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public SolidColorBrush LoginMessageColor
        {
            get { return loginMessageColor; }
            set
            {
                loginMessageColor = value;
                OnPropertyChanged("LoginMessageColor");
            }
        }

        public string LoginMessage
        {
            get { return loginMessage; }
            set
            {
                loginMessage = value;
                OnPropertyChanged("LoginMessage");
                // LoginMessageVisibility is derived from LoginMessage, so both notifications are
                // raised here; a null or empty message collapses the text.
                OnPropertyChanged("LoginMessageVisibility");
            }
        }

        public Visibility LoginMessageVisibility => string.IsNullOrEmpty(LoginMessage) ? Visibility.Collapsed : Visibility.Visible;

        public Visibility ServerAdressVisibility => !configuration.ServerAddressVisible ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Must be set by the caller before the window loads. WindowLoadedInternal and
        /// LoginTestDone dereference it, and its AuthenticationHandler must be a
        /// CredentialAuthenticationHandler for the casts in WindowLoadedInternal.
        /// </summary>
        public Account Account { get; set; }

        public string Server
        {
            get { return server; }
            set
            {
                server = value;
                OnPropertyChanged("Server");
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string UsernameLabel => configuration.RSWording ? translationManager.Translate("Wizard_LoginPage_User_RS").ToString() : translationManager.Translate("Preferences_Unlink_Username").ToString();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the backing fields directly; a null or empty value in any of the three disables
        /// the update.
        /// </summary>
        private bool CanUpdatePasswordInternal()
        {
            return !string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
        }

        private void UpdatePasswordInternal()
        {
            // A fresh handler is built on every attempt and kept in the field, because
            // LoginTestDone later assigns this same instance to the account.
            credentialAuthenticationHandler = new CredentialAuthenticationHandler(server, userName, password);
            if (credentialAuthenticationHandler == null) throw new Exception("Password updating requires a credentialAuthenticationHandler to be set");

            // LoginTestDone is the completion callback; it may run on a worker thread, which is
            // why it re-dispatches itself.
            TestLoginInternal(credentialAuthenticationHandler.Username, credentialAuthenticationHandler.Password, LoginTestDone);
        }

        private void TestLoginInternal(string username, string password, AsyncCallback callback)
        {
            // Input stays disabled until LoginTestDone re-enables it. The message uses the Warning
            // brush from application resources, and FindResource throws if that key is absent.
            IsEnabled = false;

            LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("Warning");
            LoginMessage = translationManager.Translate("Wizard_LoginPage_LoggingOn").ToString();

            credentialLoginTester.BeginTest(credentialAuthenticationHandler.AuthenticationServiceUrl, credentialAuthenticationHandler.Username, credentialAuthenticationHandler.Password, callback);
        }

        private void LoginTestDone(IAsyncResult result)
        {
            // When called from another thread, the method is re-run synchronously on the
            // dispatcher thread, because it sets bound properties and opens message boxes and
            // windows; the calling thread then returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<IAsyncResult>(LoginTestDone), result);
                return;
            }

            IsEnabled = true;

            // Set when a multi-factor prompt is not confirmed or the login fails with another
            // OXException; it keeps the save-and-restart block at the end from running.
            bool isErrorOccurred = false;

            // A failed test shows its message and changes nothing; a test stopped by the multi-factor
            // prompt (MFA-0001) goes on to the login below, which opens the multi-factor window.
            var loginResult = credentialLoginTester.EndTest(result);
            if (!loginResult.Success && (loginResult.ErrorMessage == null || !loginResult.ErrorMessage.Contains("MFA-0001")))
            {
                LoginMessageColor = new SolidColorBrush(Colors.Red);
                LoginMessage = loginResult.ErrorMessage;
                return;
            }

            Logger.Verbose("Login test was successful.");
            Logger.Verbose("trying to update username and/or password...");

            // Stop sync
            Logger.Verbose("Stopping sync...");
            // Syncing stays stopped through the logout and re-login. The user-id mismatch path
            // restarts it before returning, while the me-request error path returns with syncing
            // still stopped.
            StartStopFacade.Stop();

            var loginManager = IocContainer.Get<ILoginManager>();
            var connectionManager = IocContainer.Get<IConnectionManager>();

            // Logout existing executor!
            if (connectionManager.ExecutorExists(Account))
            {
                Logger.Verbose("Logout from existing executor: {0}", Account.ShortDescription);
                // Only an executor that already exists for the account is logged out; with no
                // session, this step is skipped.
                loginManager.Logout(connectionManager.GetExecutor(Account, true));
            }

            // Try to login with new credentials...
            var previousAuthenticationHandler = Account.AuthenticationHandler;
            var previousRemoteServer = Account.RemoteServer;
            Account.AuthenticationHandler = credentialAuthenticationHandler;
            Account.RemoteServer = credentialAuthenticationHandler.AuthenticationServiceUrl;
            Logger.Verbose("Login with new credentials...");

            loginManager.Login(Account);

            // Send me request if backup login success
            try
            {
                // The me request goes through the executor created by the login above, and its
                // response carries the session's user_id.
                var executor = connectionManager.GetExecutor(Account, false);
                // Get new user id from valid login session
                var userMeRequest = new UserMeRequest();
                var userMeResponse = userMeRequest.GetResponse(executor);
                if ((userMeResponse != null) && (!userMeResponse.HasErrors))
                {
                    // Store user id into account
                    var currentUserId = (int)(userMeResponse.Data as Dictionary<string, object>)["user_id"];
                    Logger.Verbose("Old user id is: {0}", Account.UserId);
                    Logger.Verbose("New user id is: {0}", currentUserId);
                    // Matching ids, for example old 42 and new 42, continue to the save below. Old
                    // 42 with new 57 instead shows a warning, logs the new session out and
                    // restarts syncing without saving the account.
                    if (currentUserId == Account.UserId)
                    {
                        Logger.Verbose("Setting new user id in foldermapping...");
                        Account.UserId = (int)(userMeResponse.Data as Dictionary<string, object>)["user_id"];
                        Logger.Verbose("User id of profile {0} is: \"{1}\"", Account.Id, Account.UserId);
                    }
                    else
                    {
                        Logger.Verbose("Old and new user id differ...");
                        LoginMessage = string.Empty;
                        // The translation receives Environment.NewLine as its {0}, so the
                        // translated text decides where the line break falls.
                        MessageBox.Show(
                            string.Format(IocContainer.Get<ITranslationManager>().Translate("Error_Update_Credentials_UserId").ToString(), Environment.NewLine),
                            IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        // Logout credentials with different user id
                        loginManager.Logout(connectionManager.GetExecutor(Account, true));
                        Account.AuthenticationHandler = previousAuthenticationHandler;
                        Account.RemoteServer = previousRemoteServer;

                        // Start sync
                        Logger.Verbose("Start syncing...");
                        StartStopFacade.Start();

                        return;
                    }
                }
                else
                {
                    Logger.Error("Error occurs while performing me request: {0}", userMeResponse?.Error);
                    return;
                }
            }
            catch (OXException oxException)
            {
                // Only MFA-0001 opens the multi-factor window. Any other OXException shows its
                // message in red, puts the previous handler and server back and restarts syncing;
                // isErrorOccurred keeps the block below from running.
                if (oxException.Response.Code == "MFA-0001")
                {
                    var mFAWindow = new MultiFactorWindow(credentialAuthenticationHandler.Username, credentialAuthenticationHandler.Password, credentialAuthenticationHandler.AuthenticationServiceUrl, Account);
                    // ShowDialog returns a nullable bool; false or null both count as failure and
                    // show the exception's message in red.
                    var result_mfa = mFAWindow.ShowDialog();
                    if (result_mfa != true)
                    {
                        LoginMessageColor = new SolidColorBrush(Colors.Red);
                        LoginMessage = oxException.Message;
                        isErrorOccurred = true;
                    }
                }
                else
                {
                    LoginMessageColor = new SolidColorBrush(Colors.Red);
                    LoginMessage = oxException.Message;
                    isErrorOccurred = true;
                    Account.AuthenticationHandler = previousAuthenticationHandler;
                    Account.RemoteServer = previousRemoteServer;
                    StartStopFacade.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting user id: {0} (update credentials dialog)", ex.Message);
                Logger.Verbose(ex.StackTrace);
                throw;
            }

            // Start sync ONLY when no error occurs!
            if (!isErrorOccurred)
            {
                // Update database
                Logger.Verbose("Updating foldermapping...");
                // The account is unpaused and persisted with its new handler, server and user id
                // before folders are consolidated and the UI is told to refresh with the updateui
                // broadcast.
                Account.IsPaused = false;
                configuration.UpdateAccounts(Account);
                DirectoryManager.Instance.ConsolidateFolders();
                CommunicationAggregator.BroadCast("updateui");

                var syncManager = IocContainer.Get<ISynchronizationManager>();

                // Start sync
                Logger.Verbose("Start syncing...");
                // Syncing restarts before SynchronizeAll requests a pass over every folder; the
                // dialog then closes with DialogResult true so the caller can tell success from
                // cancel.
                StartStopFacade.Start();

                // sync all folders
                syncManager.SynchronizeAll();

                OnRequestClosing(new DialogResultEventArgs { DialogResult = true });
            }
        }

        /// <summary>
        /// Closes all windows, then starts the assembly at Application.ResourceAssembly.Location
        /// with a /restart argument carrying the current process id; this process is not ended
        /// here.
        /// </summary>
        private void RestartCyleVel()
        {
            var id = Process.GetCurrentProcess().Id;

            // Close all windows & tooltips
            CreateViewService.CloseAllWindows();

            Process.Start(Application.ResourceAssembly.Location, $"/restart {id}");
        }

        private void WindowLoadedInternal()
        {
            // Both casts throw unless the account's handler is a CredentialAuthenticationHandler.
            // The password is not copied, so the user must type it.
            Server = ((CredentialAuthenticationHandler)Account.AuthenticationHandler).AuthenticationServiceUrl;
            UserName = ((CredentialAuthenticationHandler)Account.AuthenticationHandler).Username;
        }

        #endregion Methods
    }
}
