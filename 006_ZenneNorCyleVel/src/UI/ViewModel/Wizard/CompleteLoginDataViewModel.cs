/*
 * Backs a wizard page that asks for username and password, while the email, password, server URL
 * and origin page arrive from the previous page. ActivateInternal must run before the commands,
 * because it fills the fields that both navigation paths and the credential check read.
 * LoginCommand disables itself, shows a spinner and checks the credentials on a background task.
 * Depending on the result it moves to the finished page or an error page, or it shows an inline
 * error. PreviousCommand returns to whichever page opened this one and hands back the values it
 * received.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class CompleteLoginDataViewModel : CyleVelPageViewModel
    {
        #region "parameters"

        /// <summary>
        /// Shows or hides the inline error banner; it is hidden on construction, on activation and
        /// at the start of each login attempt.
        /// </summary>
        private Visibility _errorBannerVisibility;
        private string _errorText;
        /// <summary>
        /// Read from "FromPage" on activation; it picks the target page of PreviousCommand.
        /// </summary>
        private FlowDirection.WizardWindow _fromPage;
        /// <summary>
        /// Copy of _fromPage that is forwarded to the finished page as "FromPageBefore".
        /// </summary>
        private FlowDirection.WizardWindow _fromPageBefore;
        /// <summary>
        /// Not used here except to pass it unchanged to the next or previous page.
        /// </summary>
        private bool _isEmail;

        private ICommand _loginCommand;
        private ICommand _previousCommand;
        /// <summary>
        /// The server the credentials are checked against; it is also forwarded to every target
        /// page.
        /// </summary>
        private string _serverUrl;
        private string _username;
        /// <summary>
        /// Gates LoginCommand; it is false while a credential check is running, so the command
        /// cannot start a second check.
        /// </summary>
        private bool _nextEnabled;

        #endregion

        #region "Constructor"

        /// <summary>
        /// The spinner, button text and NextEnabled keep their defaults until ActivateInternal sets
        /// them; a default Visibility is Visible.
        /// </summary>
        public CompleteLoginDataViewModel()
        {
            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = String.Empty;
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Typed by the user and never set on activation. The login check and the forward
        /// navigation use this value, while going back uses Email.
        /// </summary>
        public String Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Backed by _password, which ActivateInternal also writes directly; only this setter
        /// raises the change notification.
        /// </summary>
        public String Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Resolved from the current icon theme on every read.
        /// </summary>
        public System.Windows.Media.ImageSource AccountSetupImage
        {
            get
            {
                return IocContainer.Get<IIconTheme>().WizardAccountSetup;
            }
        }

        public Visibility ErrorBannerVisibility
        {
            get
            {
                return _errorBannerVisibility;
            }
            set
            {
                _errorBannerVisibility = value;
                OnPropertyChanged("ErrorBannerVisibility");
            }
        }

        public String ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        public bool NextEnabled
        {
            get
            {
                return _nextEnabled;
            }
            set
            {
                _nextEnabled = value;
                OnPropertyChanged("NextEnabled");
            }
        }

        private Visibility _loadingSpinnerVisibility;
       
        /// <summary>
        /// Visible only while a credential check is running.
        /// </summary>
        public Visibility LoadingSpinnerVisibility
        {
            get
            {
                return _loadingSpinnerVisibility;
            }
            set
            {
                _loadingSpinnerVisibility = value;
                OnPropertyChanged("LoadingSpinnerVisibility");
            }
        }

        private string _buttonLoginContent;

        /// <summary>
        /// Emptied while the spinner shows, then set back to the translated
        /// "Wizard_LoginPage_Login" text.
        /// </summary>
        public string ButtonLoginContent
        {
            get
            {
                return _buttonLoginContent;
            }
            set
            {
                _buttonLoginContent = value;
                OnPropertyChanged("ButtonLoginContent");
            }
        }

        /// <summary>
        /// Set only in ActivateInternal, whose private assignment raises no notification, so the
        /// change is announced there by hand.
        /// </summary>
        public String Email
        {
            get; // we need this for the SignIn Procedure in case the previous credentials are wrong
            private set;
        }

        private string _password;

        #endregion

        #region "Commands"
        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    _loginCommand = new RelayCommand(x => LoginCommandInternal(), x => CanLoginCommandInternal());
                }
                return _loginCommand;
            }
        }

        public ICommand PreviousCommand
        {
            get
            {
                if (_previousCommand == null)
                {
                    _previousCommand = new RelayCommand(x => PreviousCommandInternal(), x => CanPreviousInternal());
                }
                return _previousCommand;
            }
        }
        #endregion

        #region "Private Methods"

        private void PreviousCommandInternal()
        {
            // Only the welcome page and the server URL page as origins lead somewhere; any other
            // origin leaves the user on this page.
            switch (_fromPage)
            {
                default:
                    break;
                case FlowDirection.WizardWindow.fdWelcomePage:
                    // The welcome page gets Email rather than the typed Username, along with the
                    // stored password.
                    OnGotoPage<WelcomeViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter =
                            new Dictionary<string, NavigationParameter>
                            {
                                {"UsernameOrEmail", new NavigationParameter {Value = Email}},
                                {"Password", new NavigationParameter {Value = _password}}
                            },
                    }, NavigationDirection.Backward);

                    break;
                // The server URL page also gets the server URL and IsEmail back so it can refill
                // its fields.
                case FlowDirection.WizardWindow.fdServerUrlPage:
                    OnGotoPage<ServerUrlViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter =
                            new Dictionary<string, NavigationParameter>
                            {
                                {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                {"UsernameOrEmail", new NavigationParameter {Value = Email}},
                                {"Password", new NavigationParameter {Value = _password}},
                                {"IsEmail", new NavigationParameter {Value = _isEmail}}
                            },
                    }, NavigationDirection.Backward);
                    break;
            }
        }

        private bool CanPreviousInternal()
        {
            return true;
        }

        /// <summary>
        /// Needs a non-empty username and password and no check in progress.
        /// </summary>
        private bool CanLoginCommandInternal()
        {
            if (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password) || !NextEnabled)
                return false;

            return true;
        }

        /// <summary>
        /// Runs on the UI thread until the await; only the check itself moves to the thread pool,
        /// and the property updates after the await resume on the UI context.
        /// </summary>
        private async void LoginCommandInternal()
        {

            // Lock the button and show the spinner before the check, and clear any error left from
            // the last attempt.
            NextEnabled = false;
            ButtonLoginContent = string.Empty;
            LoadingSpinnerVisibility = Visibility.Visible;

            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = String.Empty;

            // The checker is always built with the welcome page value, whatever _fromPage holds.
            var checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);

            // Checks the typed username, not Email, against the server URL from activation.
            var checkerResult = await Task.Run(() => checker.StartCheck(_serverUrl, _username, _password));

            if (checkerResult.NoError)
            {
                // On success this page is passed on as "FromPage", and the page that opened it as
                // "FromPageBefore".
                OnGotoPage<FinishedViewModel>(new PageViewModelEventArgs
                {
                    NavigationParameter = new Dictionary<string, NavigationParameter>
                            {
                                {"Account", new NavigationParameter {Value = checkerResult.Account}},
                                {"UsernameOrEmail", new NavigationParameter {Value = _username}},
                                {"Password", new NavigationParameter {Value = _password}},
                                {"IsEmail", new NavigationParameter {Value = _isEmail}},
                                {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdCompleteDataPage}},
                                {"FromPageBefore", new NavigationParameter {Value = _fromPageBefore}},
                            }
                });
            }
            else
            {
                // DriveMissing and AppsuiteMissing lead to the error page with the matching
                // ErrorType. MFA0001 adds a modal message to the banner, while SameAccount and
                // Other show only the banner. Any other value changes nothing but the reset below.
                switch (checkerResult.Error)
                {
                    case WizardCredentialCheckerErrors.DriveMissing:
                        OnGotoPage<ErrorViewModel>(new PageViewModelEventArgs
                        {
                            NavigationParameter = new Dictionary<string, NavigationParameter>
                            {
                                {"ErrorType", new NavigationParameter {Value = ErrorType.NoDrive}},
                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdCompleteDataPage}},
                                {"UsernameOrEmail", new NavigationParameter {Value = _username}},
                                {"Password", new NavigationParameter {Value = _password}},
                                {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                {"IsEmail", new NavigationParameter {Value = _isEmail}}
                            }
                        });
                        break;
                    case WizardCredentialCheckerErrors.AppsuiteMissing:
                        OnGotoPage<ErrorViewModel>(new PageViewModelEventArgs
                        {
                            NavigationParameter = new Dictionary<string, NavigationParameter>
                            {
                                {"ErrorType", new NavigationParameter {Value = ErrorType.NoAppsuite}},
                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdCompleteDataPage}},
                                {"UsernameOrEmail", new NavigationParameter {Value = _username}},
                                {"Password", new NavigationParameter {Value = _password}},
                                {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                {"IsEmail", new NavigationParameter {Value = _isEmail}}
                            }
                        });
                        break;
                    case WizardCredentialCheckerErrors.MFA0001:
                        ErrorBannerVisibility = Visibility.Visible;
                        ErrorText = checkerResult.ErrorText;
                        // MessageBox.Show blocks until it is closed, so the reset below waits for
                        // the user.
                        System.Windows.MessageBox.Show(IocContainer.Get<i18n.ITranslationManager>().Translate("Wizard_Error_MFA0001").ToString(),
                            IocContainer.Get<i18n.ITranslationManager>().Translate("MFA_Title").ToString(),
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Exclamation);

                        break;
                    case WizardCredentialCheckerErrors.SameAccount:
                    case WizardCredentialCheckerErrors.Other:
                        {
                            ErrorBannerVisibility = Visibility.Visible;
                            ErrorText = checkerResult.ErrorText;
                            break;
                        }
                }
            }

            // The reset runs after every outcome, including after navigating away, so the page is
            // usable again if the user returns.
            LoadingSpinnerVisibility = Visibility.Hidden;
            ButtonLoginContent = IocContainer.Get<i18n.ITranslationManager>().Translate("Wizard_LoginPage_Login").ToString();
            NextEnabled = true;
        }

        #endregion

        #region PageViewModel<CompleteLoginDataViewModel> Members

        /// <summary>
        /// Each of "Email", "Password", "ServerUrl", "IsEmail" and "FromPage" must be present,
        /// since a missing key makes the Dictionary indexer throw. Each value must also cast to the
        /// type used here.
        /// </summary>
        protected override void ActivateInternal(Dictionary<String, NavigationParameter> navigationParameter,
            NavigationDirection direction)
        {
            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = String.Empty;

            LoadingSpinnerVisibility = Visibility.Hidden;
            ButtonLoginContent = IocContainer.Get<i18n.ITranslationManager>().Translate("Wizard_LoginPage_Login").ToString();
            NextEnabled = true;

            Email = (String) navigationParameter["Email"].Value;
            OnPropertyChanged("Email");
            _password = (String) navigationParameter["Password"].Value;
            _serverUrl = (String) navigationParameter["ServerUrl"].Value;
            _isEmail = (Boolean) navigationParameter["IsEmail"].Value;
            _fromPage = (FlowDirection.WizardWindow) navigationParameter["FromPage"].Value;
            _fromPageBefore = _fromPage; // remember for going back purpose

            // Assigning through the property raises the notification, so a bound password field
            // shows the value passed in.
            Password = _password;
        }

        /// <summary>
        /// Nothing is saved or cleared on leaving, so the fields keep their values until the next
        /// activation overwrites them.
        /// </summary>
        protected override void DeActivateInternal(Dictionary<String, NavigationParameter> navigationParameter)
        {

        }

        #endregion
    }
}
