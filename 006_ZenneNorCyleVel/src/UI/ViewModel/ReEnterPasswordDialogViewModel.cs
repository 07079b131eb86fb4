/*
 * Lets the user re-enter the password of an account that uses a CredentialAuthenticationHandler.
 * When the window loads, the server URL and user name are read from the account's handler. Update
 * builds a new handler with the typed password and starts a login test with it. On success the
 * callback stores the handler on the account, saves it through configuration.UpdateAccounts and
 * closes the dialog with true. On failure it shows the error in red and re-enables the input.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Login;
using ZenneNor.CyleVel.i18n;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class ReEnterPasswordDialogViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly IConfiguration configuration;
        private readonly CredentialLoginTester credentialLoginTester = new CredentialLoginTester();
        private readonly ITranslationManager translationManager;
        private CredentialAuthenticationHandler credentialAuthenticationHandler;
        /// <summary>
        /// Starts true. It is cleared while a test runs and set again when the callback runs,
        /// whatever the result.
        /// </summary>
        private bool isEnabled = true;
        private string loginMessage;
        private SolidColorBrush loginMessageColor;
        private Visibility loginMessageVisibility;
        private string password;
        private string server;
        private ICommand updatePasswordCommand;
        private string userName;
        private ICommand windowLoaded;

        /// <summary>
        /// The services are fetched only when IsRuntimeMode returns true; otherwise both fields
        /// stay null.
        /// </summary>
        public ReEnterPasswordDialogViewModel()
        {
            if (IsRuntimeMode())
            {
                translationManager = IoC.IocContainer.Get<ITranslationManager>();
                configuration = IoC.IocContainer.Get<IConfiguration>();
            }
        }

        public ICommand UpdatePassword
        {
            get
            {
                if (updatePasswordCommand == null)
                {
                    // The command can execute only when the server, user name and password fields
                    // are all non-empty.
                    updatePasswordCommand = new RelayCommand(x => UpdatePasswordInternal(), x => CanUpdatePasswordInternal());
                }
                return updatePasswordCommand;
            }
        }

        /// <summary>
        /// A private auto-property used as the lazy cache behind CancelCommand.
        /// </summary>
        private ICommand _cancelCommand { get; set; }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(x => CancelCommandInternal());
                }
                return _cancelCommand;
            }

        }

        /// <summary>
        /// WindowLoadedInternal fills Server and UserName from the account. Until they are set,
        /// Update stays disabled.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                if (windowLoaded == null)
                {
                    windowLoaded = new RelayCommand(x => WindowLoadedInternal());
                }

                return windowLoaded;
            }
        }

        public string Password
        {
            get => password;

            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public SolidColorBrush LoginMessageColor
        {
            get => loginMessageColor;
            set
            {
                loginMessageColor = value;
                OnPropertyChanged("LoginMessageColor");
            }
        }

        public string LoginMessage
        {
            get => loginMessage;

            set
            {
                loginMessage = value;
                OnPropertyChanged("LoginMessage");
                OnPropertyChanged("LoginMessageVisibility");
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;

            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// The LoginMessage setter raises this property as well, so visibility follows the message
        /// text.
        /// </summary>
        public Visibility LoginMessageVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(LoginMessage))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }
        public string Explanation => (string)translationManager.Translate("ReEnterPasswordDialog_Explanation", configuration.ApplicationNameInApp);

        public Visibility ServerAdressVisibility
        {
            get
            {
                if (configuration.ServerAddressVisible == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Must be set before WindowLoaded runs. Its AuthenticationHandler must be a
        /// CredentialAuthenticationHandler, or the casts below throw InvalidCastException.
        /// </summary>
        public Account Account { get; set; }
        public string Server
        {
            get => server;

            set
            {
                server = value;
                OnPropertyChanged("Server");
            }
        }
        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// The RSWording flag chooses between two translation keys for the label.
        /// </summary>
        public string UsernameLabel
        {
            get
            {
                if (!configuration.RSWording)
                {
                    return translationManager.Translate("Preferences_Unlink_Username").ToString();
                }
                else
                {
                    return translationManager.Translate("Wizard_LoginPage_User_RS").ToString();
                }
            }
        }

        private void CancelCommandInternal()
        {
            OnRequestClosing(new DialogResultEventArgs
            {
                DialogResult = false
            });
        }

        /// <summary>
        /// Each call reads both values from the account's current handler.
        /// </summary>
        private void WindowLoadedInternal()
        {
            Server = ((CredentialAuthenticationHandler)Account.AuthenticationHandler).AuthenticationServiceUrl;
            UserName = ((CredentialAuthenticationHandler)Account.AuthenticationHandler).Username;
        }

        private bool CanUpdatePasswordInternal()
        {
            return (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password));
        }

        /// <summary>
        /// A new handler is built from the typed values. The account keeps its old handler until
        /// the login test succeeds.
        /// </summary>
        private void UpdatePasswordInternal()
        {
            credentialAuthenticationHandler = new CredentialAuthenticationHandler(server, userName, password);

            if (credentialAuthenticationHandler == null)
            {
                throw new Exception("Password updating requires a credentialAuthenticationHandler to be set");
            }
            TestLoginInternal(credentialAuthenticationHandler.Username, credentialAuthenticationHandler.Password, LoginTestDone);
        }

        /// <summary>
        /// Input is disabled and a black logging-on message is shown. The test then starts with the
        /// URL, user name and password of the new handler, and the callback runs when it finishes.
        /// </summary>
        private void TestLoginInternal(string username, string password, AsyncCallback callback)
        {
            IsEnabled = false;
            LoginMessageColor = new SolidColorBrush(System.Windows.Media.Colors.Black);
            LoginMessage = translationManager.Translate("Wizard_LoginPage_LoggingOn").ToString();
            credentialLoginTester.BeginTest( credentialAuthenticationHandler.AuthenticationServiceUrl,  credentialAuthenticationHandler.Username,  credentialAuthenticationHandler.Password, callback);
        }

        /// <summary>
        /// Marshals onto the dispatcher thread when needed, then ends the test on the same tester
        /// instance that started it.
        /// </summary>
        private void LoginTestDone(IAsyncResult result)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<IAsyncResult>(LoginTestDone), result);
                return;
            }
            IsEnabled = true;
            var loginResult = credentialLoginTester.EndTest(result);
            if (loginResult.Success)
            {
                Logger.Verbose("Login test was successful.");
                Logger.Verbose("trying to update password...");

                // The new handler is attached to the account and saved through the configuration
                // before the dialog closes with true.
                Account.AuthenticationHandler = credentialAuthenticationHandler;
                configuration.UpdateAccounts(Account);
                OnRequestClosing(new DialogResultEventArgs
                {
                    DialogResult = true
                });
            }
            else
            {
                // A failure is shown in red and the dialog stays open for another attempt.
                LoginMessageColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                LoginMessage = loginResult.ErrorMessage;
            }
        }
    }
}
