/*
 * Runs the wizard's credential check for the server URL, user name or email and password handed
 * over by the previous page, then either moves on to the finished page or lets the user go back.
 * Activation reads the navigation parameters and starts StartCheckAsync on a background task. That
 * method offers an https upgrade, builds a fresh Account with a folder mapping, stops on a server
 * and credential pair already known to DirectoryManager, and starts an asynchronous login test.
 * The login callback evaluates the result on the dispatcher thread and, on success, starts an
 * availability check whose callback either navigates to FinishedViewModel with the account or
 * shows a warning, and then sends a logout request over the same executor. _account and _executor
 * are shared across these steps, while LoginMessage, LoginMessageColor and BackButtonVisibility
 * report progress to the bound view.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Login;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using static ZenneNor.CyleVel.UI.ViewModel.Wizard.FlowDirection;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// The page to check the credentials.
    /// </summary>
    public class CredentialCheckViewModel : CyleVelPageViewModel
    {
        #region Fields

        /// <summary>
        /// The credential login tester.
        /// </summary>
        private readonly CredentialLoginTester _credentialLoginTester;

        /// <summary>
        /// The translation manager.
        /// </summary>
        private readonly ITranslationManager _translationManager;

        /// <summary>
        /// The account.
        /// </summary>
        private Account _account;

        /// <summary>
        /// To determine from which page has the user come from.
        /// </summary>
        private WizardWindow _fromPage;

        /// <summary>
        /// Determines whether the credentials are invalid.
        /// </summary>
        private bool _invalidCredentials;

        /// <summary>
        /// The login is an email true/false, do some proper handling
        /// </summary>
        private bool _isEmail;

        /// <summary>
        /// The login message.
        /// </summary>
        private string _loginMessage;

        /// <summary>
        /// The login message color.
        /// </summary>
        private Brush _loginMessageColor;

        /// <summary>
        /// The navigation parameter.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, NavigationParameter> _navigationParameter;

        /// <summary>
        /// The password.
        /// </summary>
        private string _password;

        /// <summary>
        /// The previous command.
        /// </summary>
        private ICommand _previousCommand;

        /// <summary>
        /// The server url.
        /// </summary>
        private string _serverUrl;

        /// <summary>
        /// The username or email.
        /// </summary>
        private string _usernameOrEmail;

        /// <summary>
        /// The executor
        /// </summary>
        private Executor _executor;

        /// <summary>
        /// The connection manager.
        /// </summary>
        private IConnectionManager _connectionManager;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialCheckViewModel"/> class.
        /// </summary>
        public CredentialCheckViewModel()
        {
            // Dependencies come from the IoC container at construction, so ITranslationManager and
            // IConnectionManager must be registered before this page is created; the login tester
            // belongs to this page and is reused for every check.
            this._translationManager = IocContainer.Get<ITranslationManager>();
            this._credentialLoginTester = new CredentialLoginTester();
            this._connectionManager = IocContainer.Get<IConnectionManager>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the application name.
        /// </summary>
        /// <value>
        /// The application name of the application.
        /// </value>
        public string ApplicationName
        {
            // Read from the configuration on every access; it serves as the message box caption
            // and as an argument to several translations.
            get
            {
                return IocContainer.Get<IConfiguration>().ApplicationNameInApp;
            }
        }
        
        /// <summary>
        /// Gets or sets the color of the login message.
        /// </summary>
        /// <value>
        /// The color of the login message.
        /// </value>
        public Brush LoginMessageColor
        {
            get
            {
                return this._loginMessageColor;
            }
            set
            {
                this._loginMessageColor = value;
                // PropertyChanged is raised with the literal property name so the bound view
                // refreshes; renaming the property means changing this string as well, and the
                // same holds for the other setters.
                this.OnPropertyChanged("LoginMessageColor");
            }
        }

        /// <summary>
        /// Gets or sets the login message.
        /// </summary>
        /// <value>
        /// The login message.
        /// </value>
        public string LoginMessage
        {
            get
            {
                return this._loginMessage;
            }
            set
            {
                this._loginMessage = value;
                this.OnPropertyChanged("LoginMessage");
            }
        }

        /// <summary>
        /// Gets or sets the back button visibility.
        /// </summary>
        /// <value>
        /// The back button visibility.
        /// </value>
        private Visibility _backButtonVisibility { get; set; }

        /// <summary>
        /// Gets or sets the back button visibility.
        /// </summary>
        /// <value>
        /// The back button visibility.
        /// </value>
        public Visibility BackButtonVisibility
        {
            get
            {
                return this._backButtonVisibility;
            }
            set
            {
                this._backButtonVisibility = value;
                this.OnPropertyChanged("BackButtonVisibility");
            }
        }

        /// <summary>
        /// Gets the previous command.
        /// </summary>
        /// <value>
        /// The previous command.
        /// </value>
        public ICommand PreviousCommand
        {
            get
            {
                // The command is created on first read and cached, so the view always binds to the
                // same instance.
                if (this._previousCommand == null)
                {
                    this._previousCommand = new RelayCommand(parameter => this.PreviousCommandInternal());
                }

                return this._previousCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the previous command internal.
        /// </summary>
        private void PreviousCommandInternal()
        {
            // An invalid-credentials result, flagged in EvaluateLoginTest, sends the user to the
            // welcome page whichever page started the check. The flag is cleared first, so a later
            // back action follows _fromPage again.
            if (this._invalidCredentials)
            {
                this._invalidCredentials = false;
                this.OnGotoPage<WelcomeViewModel>(
                    new PageViewModelEventArgs
                        {
                            NavigationParameter =
                                new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                    {
                                        {
                                            "UsernameOrEmail", 
                                            new NavigationParameter { Value = this._usernameOrEmail }
                                        }, 
                                        {
                                            "Password", new NavigationParameter { Value = this._password }
                                        }, 
                                        {
                                            "IsEmail", new NavigationParameter { Value = this._isEmail }
                                        }
                                    }
                        });
                return;
            }

            // Otherwise the target is the page recorded in ActivateInternal, and it gets back the
            // values it needs to refill its fields. Any other WizardWindow value leaves the user
            // on this page.
            switch (this._fromPage)
            {
                case WizardWindow.fdWelcomePage:
                    this.OnGotoPage<WelcomeViewModel>(
                        new PageViewModelEventArgs
                        {
                            NavigationParameter =
                                new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                    {
                                        {
                                            "UsernameOrEmail", 
                                            new NavigationParameter { Value = this._usernameOrEmail }
                                        }, 
                                        {
                                            "Password", new NavigationParameter { Value = this._password }
                                        }, 
                                        {
                                            "IsEmail", new NavigationParameter { Value = this._isEmail }
                                        }
                                    }
                        });
                    break;
                // The server URL page also receives ServerUrl, which may already have been
                // rewritten to https by StartCheckAsync.
                case WizardWindow.fdServerUrlPage:
                    this.OnGotoPage<ServerUrlViewModel>(
                        new PageViewModelEventArgs
                            {
                                NavigationParameter =
                                    new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                        {
                                            {
                                                "UsernameOrEmail", 
                                                new NavigationParameter { Value = this._usernameOrEmail }
                                            },
                                            {
                                                "Password", new NavigationParameter { Value = this._password }
                                            },
                                            {
                                                "ServerUrl", new NavigationParameter { Value = this._serverUrl }
                                            },
                                            {
                                                "IsEmail", new NavigationParameter { Value = this._isEmail }
                                            }
                                        }
                            });
                    break;
                case WizardWindow.fdCompleteDataPage:
                    // The complete-data page expects the login under the key Email rather than
                    // UsernameOrEmail.
                    this.OnGotoPage<CompleteLoginDataViewModel>(
                        new PageViewModelEventArgs
                            {
                                NavigationParameter =
                                    new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                        {
                                            {
                                                "Email", new NavigationParameter { Value = this._usernameOrEmail }
                                            }, 
                                            {
                                                "Password", new NavigationParameter { Value = this._password }
                                            },
                                            {
                                                "ServerUrl", new NavigationParameter { Value = this._serverUrl }
                                            },
                                            {
                                                "IsEmail", new NavigationParameter { Value = this._isEmail }
                                            }
                                        }
                            });
                    break;
            }
        }

        /// <summary>
        /// Method to start the check (async)
        /// </summary>
        private async void StartCheckAsync()
        {
            try
            {
                if (!this._serverUrl.Contains("https://"))
                {
                    var secureResult = System.Windows.MessageBox.Show(
                        string.Format(this._translationManager.Translate("Wizard_Secure_Check").ToString(), Environment.NewLine), 
                        this.ApplicationName, 
                        MessageBoxButton.YesNo, 
                        MessageBoxImage.Warning, 
                        MessageBoxResult.Yes);
                    if (secureResult == MessageBoxResult.Yes)
                    {
                        this._serverUrl = this._serverUrl.Replace("http://", "https://");
                    }
                }

                // A new Account with a fresh GUID id is built for every check and carries a
                // CredentialAuthenticationHandler for the current URL and credentials. It stays in
                // _account and is filled with the user details after a successful login.
                this._account = new Account(
                    Guid.NewGuid().ToString(), 
                    null, 
                    string.Empty, 
                    int.MinValue, 
                    false, 
                    new CredentialAuthenticationHandler(this._serverUrl, this._usernameOrEmail, this._password), 
                    string.Empty, 
                    false, 
                    this._serverUrl, 
                    string.Empty, 
                    false);
                // The folder mapping refers to the account through its id and is attached before
                // the account is handed to the connection manager.
                var mapping = new FolderMapping(Guid.NewGuid().ToString(), null, null, string.Empty, this._account.Id);
                this._account.AddFolderMappings(mapping);

                var config = IocContainer.Get<IConfiguration>();
                // Looks for an existing folder whose account points at the same server with the
                // same user name and password. URLs are compared ignoring one trailing slash. For
                // an entered URL without a slash, a stored value equal to it, or equal to it plus
                // "/", matches. For an entered URL ending in "/", the stored value with or without
                // that slash matches.
                var exists =
                    DirectoryManager.Instance.Folders.Any(
                        x =>
                        x.Account.RemoteServer.TrimEnd('/') == this._serverUrl.TrimEnd('/')
                        && (x.Account.RemoteServer == this._serverUrl
                            || x.Account.RemoteServer
                            == (this._serverUrl.EndsWith("/")
                                    ? this._serverUrl.Remove(this._serverUrl.Length - 1)
                                    : string.Format("{0}/", this._serverUrl)))
                        && (x.Account.AuthenticationHandler as CredentialAuthenticationHandler).Username
                            == this._usernameOrEmail
                        && (x.Account.AuthenticationHandler as CredentialAuthenticationHandler).Password
                            == this._password);
                // A duplicate stops the check before any login request is sent; the user is told
                // and sent back to the welcome page with the entered values.
                if (exists)
                {
                    System.Windows.MessageBox.Show(
                        string.Format(
                            IocContainer.Get<ITranslationManager>().Translate("Wizard_Same_Account").ToString(), 
                            Environment.NewLine), 
                        config.ApplicationNameInApp, 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Exclamation);
                    // StartCheckAsync runs on a background task, so navigation is passed to the UI
                    // thread through the application dispatcher.
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        this.OnGotoPage<WelcomeViewModel>(
                            new PageViewModelEventArgs
                                {
                                    NavigationParameter =
                                        new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                            {
                                                {
                                                    "UsernameOrEmail", 
                                                    new NavigationParameter { Value = this._usernameOrEmail }
                                                }, 
                                                {
                                                    "Password", new NavigationParameter { Value = this._password }
                                                }, 
                                                {
                                                    "IsEmail", new NavigationParameter { Value = this._isEmail }
                                                }
                                            }
                                }));
                    return;
                }
                
                // Hands control to the login test. LoginTestDone receives the result, so this
                // method returns without waiting for it.
                this.TestLoginInternal(this._serverUrl, this._usernameOrEmail, this._password, this.LoginTestDone);
            }
            catch (Exception exception)
            {
                // An exception in the preparation steps is logged and shown as a warning with the
                // back button visible, so the user can still leave the page.
                Logger.Error("Error start checking server (autodiscovery):" + exception.Message);
                Logger.Verbose(exception.StackTrace);
                // The UI properties are set through the dispatcher because this code runs on the
                // background task.
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                            {
                                this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("Warning");
                                this.LoginMessage = exception.Message;
                                this.BackButtonVisibility = Visibility.Visible;
                            }));
            }
        }
        
        /// <summary>
        /// The test login internal.
        /// </summary>
        /// <param name="serverURL">
        /// The server URL.
        /// </param>
        /// <param name="username">
        /// The username.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private void TestLoginInternal(string serverURL, string username, string password, AsyncCallback callback)
        {
            // Shows the in-progress message in the neutral colour before the request starts;
            // EvaluateLoginTest replaces it once the result arrives.
            this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("AlternateMainColorBrush");
            this.LoginMessage = this._translationManager.Translate("Wizard_LoginPage_LoggingOn").ToString();

            // The URL is also stored in the static Settings.ServerURL before the executor is
            // obtained.
            Settings.ServerURL = serverURL;

            // An executor already registered for this account is reused. Otherwise a new one is
            // created, and only that new executor gets the timeout values below; a reused one
            // keeps its own settings.
            if (!this._connectionManager.ExecutorExists(this._account))
            {
                this._executor = this._connectionManager.CreateConnectionForAccount(this._account);
                this._executor.Settings.Timeout = 100000;
                this._executor.Settings.ReadWriteTimeout = 100000;
            }
            else
            {
                this._executor = this._connectionManager.GetExecutor(this._account, true);
            }

            // The executor stays in _executor because the logout in CyleVelAvailabilityCheckDone
            // sends its request over the same connection.
            this._credentialLoginTester.BeginTest(serverURL, username, password, this._executor, callback);
        }

        /// <summary>
        /// Oxes the drive availability check done.
        /// </summary>
        /// <param name="result">
        /// The result.
        /// </param>
        private void CyleVelAvailabilityCheckDone(IAsyncResult result)
        {
            // The callback may arrive on another thread. The method then calls itself again
            // through the dispatcher and returns, so the code below runs on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<IAsyncResult>(this.CyleVelAvailabilityCheckDone), result);
                return;
            }
            
            // Ends the asynchronous call started in TestCyleVelOnBackend and yields whether the
            // backend reported availability.
            var cyleVelActive = AsyncronousCyleVelAvailability.EndIsCyleVelAvailable(IocContainer.Get<ICyleVelAvailability>(), result);
            if (!cyleVelActive)
            {
                this.BackButtonVisibility = Visibility.Visible;
                try
                {
                    this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("Warning");
                    // The translated text takes the application name as an argument. If
                    // translation throws, the exception text is shown instead, so the page still
                    // ends with a warning.
                    this.LoginMessage = (string)this._translationManager.Translate("State_CyleVelNoAvailableOnBackend", this.ApplicationName);
                }
                catch (Exception ex)
                {
                    this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("Warning");
                    this.LoginMessage = ex.Message;
                }
            }
            else
            {
                // The populated account is the single parameter FinishedViewModel receives.
                var navigationParameter = new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                              {
                                                  {
                                                      "Account", new NavigationParameter { Value = this._account }
                                                      }
                                              };
                this.OnGotoPage<FinishedViewModel>(
                    new PageViewModelEventArgs { NavigationParameter = navigationParameter });

                this.LoginMessage = string.Empty;
            }

            // This runs after either branch: the test session is logged out over the executor used
            // for the login test, once the result has been shown.
            var logoutRequest = new LogoutRequest();
            var response = logoutRequest.GetResponse(this._executor);
        }

        /// <summary>
        /// Logins the test done.
        /// </summary>
        /// <param name="result">
        /// The result.
        /// </param>
        private void LoginTestDone(IAsyncResult result)
        {
            // Same dispatcher hand-off as in CyleVelAvailabilityCheckDone, so EvaluateLoginTest
            // can set bound properties and open message boxes on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<IAsyncResult>(this.LoginTestDone), result);
                return;
            }

            // EndTestExecutor completes the test started in TestLoginInternal. Only a successful
            // login for an account not already set up goes on to the availability check.
            if (this.EvaluateLoginTest(this._credentialLoginTester.EndTestExecutor(result)))
            {
                this.TestCyleVelOnBackend(this.CyleVelAvailabilityCheckDone);
            }
        }

        /// <summary>
        /// Tests the cylevel on backend.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private void TestCyleVelOnBackend(AsyncCallback callback)
        {
            // Switches the message to the availability check; the result comes back in the
            // callback passed in, CyleVelAvailabilityCheckDone.
            this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("AlternateMainColorBrush");
            this.LoginMessage = this._translationManager.Translate("Wizard_LoginPage_CheckCyleVel", this.ApplicationName).ToString();
            AsyncronousCyleVelAvailability.BeginIsCyleVelAvailable(
                IocContainer.Get<ICyleVelAvailability>(), 
                callback, 
                this._account);
        }

        /// <summary>
        /// Evaluates the login test.
        /// </summary>
        /// <param name="loginResult">
        /// The login result.
        /// </param>
        /// <returns>
        /// True when login succeeded
        /// </returns>
        private bool EvaluateLoginTest(LoginTestResult loginResult)
        {
            // A failed login shows the server's error message as a warning and makes the back
            // button visible, and false stops the flow in LoginTestDone.
            if (!loginResult.Success)
            {
                this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("Warning");
                this.LoginMessage = loginResult.ErrorMessage;
                // A message containing LGI-0006 sets _invalidCredentials, which makes the back
                // command go to the welcome page; other errors leave the flag unchanged.
                if (!string.IsNullOrEmpty(this.LoginMessage) && this.LoginMessage.Contains("LGI-0006"))
                {
                    this._invalidCredentials = true;
                }

                this.BackButtonVisibility = Visibility.Visible;
                return false;
            }

            // An account the server reports as already existing is handled like the local
            // duplicate check in StartCheckAsync: a message box, then back to the welcome page
            // with the entered values, and false so no availability check follows.
            if (loginResult.AccountExist)
            {
                System.Windows.MessageBox.Show(
                    string.Format(
                        IocContainer.Get<ITranslationManager>().Translate("Wizard_Same_Account").ToString(), 
                        Environment.NewLine), 
                    IocContainer.Get<IConfiguration>().ApplicationNameInApp, 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation);
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () =>
                    this.OnGotoPage<WelcomeViewModel>(
                        new PageViewModelEventArgs
                            {
                                NavigationParameter =
                                    new System.Collections.Generic.Dictionary<string, NavigationParameter>
                                        {
                                            {
                                                "UsernameOrEmail", 
                                                new NavigationParameter { Value = this._usernameOrEmail }
                                            }, {
                                                "Password", new NavigationParameter { Value = this._password } 
                                            }, {
                                            "IsEmail", new NavigationParameter { Value = this._isEmail }
                                            }
                                        }
                            }));
                return false;
            }

            // The user details from the login result are copied into _account, which is later
            // handed to FinishedViewModel.
            this._account.UserId = loginResult.UserId;
            this._account.DisplayName = loginResult.DisplayName;
            this._account.FirstName = loginResult.FirstName;
            this._account.LastName = loginResult.LastName;
            this._account.Email = loginResult.Email;
           
            this.LoginMessageColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("AlternateMainColorBrush");
            // This success text is a fixed literal, not a translation key.
            this.LoginMessage = "Login successful";
            return true;
        }

        /// <summary>
        /// The activate internal.
        /// </summary>
        /// <param name="navigationParameter">
        /// The navigation parameter.
        /// </param>
        /// <param name="direction">
        /// The direction.
        /// </param>
        protected override void ActivateInternal(
            System.Collections.Generic.Dictionary<string, NavigationParameter> navigationParameter, 
            NavigationDirection direction)
        {
            // All five keys must be present, because the Dictionary indexer throws
            // KeyNotFoundException for a missing one. Each Value must also cast to the type given
            // here.
            this._usernameOrEmail = (string)navigationParameter["UsernameOrEmail"].Value;
            this._password = (string)navigationParameter["Password"].Value;
            this._serverUrl = (string)navigationParameter["ServerUrl"].Value;
            this._isEmail = (bool)navigationParameter["IsEmail"].Value;
            this._fromPage = (WizardWindow)navigationParameter["FromPage"].Value;
                
            // The back button stays hidden while the check runs; it is set to Visible only by the
            // failure paths.
            this.BackButtonVisibility = Visibility.Collapsed;

            // StartCheckAsync runs on a new task, so activation returns without waiting for the
            // message boxes or the login request.
            new Task(this.StartCheckAsync).Start();
        }

        /// <summary>
        /// The de activate internal.
        /// </summary>
        /// <param name="navigationParameter">
        /// The navigation parameter.
        /// </param>
        protected override void DeActivateInternal(System.Collections.Generic.Dictionary<string, NavigationParameter> navigationParameter)
        {
        }
        #endregion
    }
}
