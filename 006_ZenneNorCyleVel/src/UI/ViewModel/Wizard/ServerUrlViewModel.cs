/*
 * Runs the wizard page where the user enters a server address, after the welcome page has supplied
 * a username or email, a password and an email flag. ActivateInternal stores those values and
 * resets the banner, spinner and Next button. Next then runs its checks off the UI thread.
 * Depending on the result, it goes to the finished, error or login-data page, opens a multifactor
 * dialog, goes back to the welcome page, or shows an inline error banner. Previous hands the
 * stored credentials back to the welcome page, and an aggregator message can switch the URL scheme
 * to https. ActivateInternal must run before Next, because the credentials and email flag are read
 * only from its navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View.Wizard;
using ZenneNor.CyleVel.i18n;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// Exposes page state as properties that raise change notifications for binding. The base class
    /// supplies OnPropertyChanged, OnGotoPage and the activate and deactivate hooks overridden at
    /// the end of the class.
    /// </summary>
    public class ServerUrlViewModel : CyleVelPageViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and used for every user-facing string: the Next
        /// caption, the help text and the error messages.
        /// </summary>
        private readonly ITranslationManager _translationManager;
        private Account _account;
        private Visibility _errorBannerVisibility;
        private string _errorText;
        /// <summary>
        /// Chooses which of the two check paths NextCommandInternal takes; it is set only from the
        /// "IsEmail" navigation parameter in ActivateInternal.
        /// </summary>
        private bool _isEmail;
        private bool _isEnabled;
        private bool _isUrlFieldFocused;
        private string _loginMessage;
        private Brush _loginMessageColor;
        private Dictionary<string, NavigationParameter> _navigationParameter;
        private ICommand _nextCommand;
        /// <summary>
        /// Set in ActivateInternal and only passed on: to the checker, the multifactor dialog and
        /// every page navigated to.
        /// </summary>
        private string _password;
        private ICommand _previousCommand;
        private bool _serverEditable;
        private string _serverUrl;
        private ICommand _showAdvancedCommand;
        private ICommand _showHelpCommand;
        /// <summary>
        /// Set from the "UsernameOrEmail" parameter in ActivateInternal; it is forwarded under that
        /// key, except to the login-data page, where it goes under "Email".
        /// </summary>
        private string _usernameOrEmail;
        /// <summary>
        /// Doubles as the busy flag. CanNextInternal returns false while this is false, so Next
        /// cannot start again while a check is being awaited.
        /// </summary>
        private bool _nextEnabled;
        private Visibility _loadingSpinnerVisibility;
        private string _buttonNextContent;

        public ServerUrlViewModel()
        {
            // Hidden rather than Collapsed, so the banner keeps its layout space and the page does
            // not shift when an error appears.
            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = string.Empty;

            _translationManager = IocContainer.Get<ITranslationManager>();
            // Preset to the scheme alone so the user only types the host; CanNextInternal refuses
            // this bare value.
            ServerUrl = "https://";

            // Configuration decides whether the address may be changed, and this value is exposed
            // for the view to bind to.
            ServerEditable = IocContainer.Get<IConfiguration>().ServerAddressChangeable;

            IIconTheme iIconTheme = IocContainer.Get<IIconTheme>();
            ProxyLogo = iIconTheme.PreferencesSyncTabAdvanced;

            // Subscribes to program-wide messages so another part of the program can ask this page
            // to switch its URL to https.
            CommunicationAggregator.OnMessageTransmitted += OnMessageTransmitted;
        }

        private void OnMessageTransmitted(string obj)
        {
            if (obj == "changeHttp")
            {
                ServerUrl = ServerUrl.Replace("http://", "https://");
            }
        }

        private ImageSource proxyLogo;
        /// <summary>
        /// Taken from the icon theme once in the constructor; the setter still notifies, so a later
        /// assignment updates the view.
        /// </summary>
        public ImageSource ProxyLogo
        {
            get { return proxyLogo; }
            set
            {
                proxyLogo = value;
                OnPropertyChanged(nameof(ProxyLogo));
            }
        }

        public Visibility ErrorBannerVisibility
        {
            get { return _errorBannerVisibility; }
            set
            {
                _errorBannerVisibility = value;
                OnPropertyChanged(nameof(ErrorBannerVisibility));
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Read from the icon theme on every get rather than cached, and it raises no change
        /// notification of its own.
        /// </summary>
        public ImageSource AccountSetupImage
        {
            get
            {
                return IocContainer.Get<IIconTheme>().WizardAccountSetup;
            }
        }

        public bool ServerEditable
        {
            get { return _serverEditable; }
            set
            {
                _serverEditable = value;
                OnPropertyChanged(nameof(ServerEditable));
            }
        }

        public string ServerUrl
        {
            get
            {
                return _serverUrl;
            }
            set
            {
                _serverUrl = value;
                OnPropertyChanged(nameof(ServerUrl));
            }
        }

        public bool NextEnabled
        {
            get { return _nextEnabled; }
            set
            {
                _nextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
            }
        }

        public Visibility LoadingSpinnerVisibility
        {
            get { return _loadingSpinnerVisibility; }
            set
            {
                _loadingSpinnerVisibility = value;
                OnPropertyChanged(nameof(LoadingSpinnerVisibility));
            }
        }

        public string ButtonNextContent
        {
            get { return _buttonNextContent; }
            set
            {
                _buttonNextContent = value;
                OnPropertyChanged(nameof(ButtonNextContent));
            }
        }

        /// <summary>
        /// Created once on first read and then reused. Its can-execute predicate is
        /// CanNextInternal, so both the URL rules and the busy flag gate execution.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(x => { NextCommandInternal(); }, x => CanNextInternal());
                }

                return _nextCommand;
            }
        }

        /// <summary>
        /// Created once on first read; CanPreviousInternal always allows going back, even while a
        /// check is running.
        /// </summary>
        public ICommand PreviousCommand
        {
            get
            {
                if (_previousCommand == null)
                {
                    _previousCommand = new RelayCommand(x => { PreviousCommandInternal(); },
                    x => CanPreviousInternal());
                }

                return _previousCommand;
            }
        }

        /// <summary>
        /// Created on first read through the null-coalescing assignment and reused afterwards; it
        /// is given no can-execute predicate.
        /// </summary>
        public ICommand ShowAdvancedCommand
        {
            get
            {
                return _showAdvancedCommand ??
                       (_showAdvancedCommand = new RelayCommand(x => { ShowAdvancedCommandInternal(); }));
            }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                return _showHelpCommand ??
                       (_showHelpCommand = new RelayCommand(x => { ShowHelpCommandInternal(); }));
            }
        }

        /// <summary>
        /// Toggled around the proxy dialog in ShowAdvancedCommandInternal so the view can move
        /// focus away from the URL field and back again.
        /// </summary>
        public bool IsUrlFieldFocused
        {
            get { return _isUrlFieldFocused; }
            set
            {
                _isUrlFieldFocused = value;
                OnPropertyChanged(nameof(IsUrlFieldFocused));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Read from configuration on each access and used as the title of the help message box.
        /// </summary>
        private static string ApplicationName
        {
            get { return IocContainer.Get<IConfiguration>().ApplicationNameInApp; }
        }

        public Brush LoginMessageColor
        {
            get { return _loginMessageColor; }
            set
            {
                _loginMessageColor = value;
                OnPropertyChanged(nameof(LoginMessageColor));
            }
        }

        public string LoginMessage
        {
            get { return _loginMessage; }
            set
            {
                _loginMessage = value;
                OnPropertyChanged(nameof(LoginMessage));
            }
        }

        private bool CanPreviousInternal()
        {
            return true;
        }

        /// <summary>
        /// Passes the stored username or email and the password back, so the welcome page can
        /// refill its fields. The navigation is marked Backward.
        /// </summary>
        private void PreviousCommandInternal()
        {
            OnGotoPage<WelcomeViewModel>(new PageViewModelEventArgs
            {
                NavigationParameter =
                    new Dictionary<string, NavigationParameter>
                    {
                        {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                        {"Password", new NavigationParameter {Value = _password}}
                    }
            }, NavigationDirection.Backward);
        }

        /// <summary>
        /// Clears focus before opening the modal proxy dialog and sets it again once ShowDialog
        /// returns. Because the value goes from false back to true, a notification is raised that
        /// lets the view return focus to the URL field. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void ShowAdvancedCommandInternal()
        {
            IsUrlFieldFocused = false;
            var win = new ProxyWindow();
            win.ShowDialog();
            IsUrlFieldFocused = true;
        }

        /// <summary>
        /// The translated help template receives Environment.NewLine as its first format argument,
        /// so the text can place line breaks through a placeholder.
        /// </summary>
        private void ShowHelpCommandInternal()
        {
            MessageBox.Show(string.Format(_translationManager.Translate("Wizard_Server_Url_Help").ToString(), Environment.NewLine), ApplicationName,
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private bool CanNextInternal()
        {
            if (string.IsNullOrEmpty(ServerUrl) || ServerUrl.ToLower() == "http://" || ServerUrl.ToLower() == "https://" || ServerUrl.Length < 9 || !NextEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Performs the whole Next step. The email path asks the manifest check first; the other
        /// path runs auto-discovery. Both then run the credential checker and route on its result.
        /// The closing lines restore the button after every branch.
        /// </summary>
        private async void NextCommandInternal()
        {
            // Puts the page into its busy state before any await: Next is disabled, the caption
            // gives way to the spinner, and any earlier error is cleared.
            NextEnabled = false;
            ButtonNextContent = string.Empty;
            LoadingSpinnerVisibility = Visibility.Visible;
            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = string.Empty;

            if (_isEmail)
            {
                if (ManifestCheck.IsEmailSufficient(ServerUrl.EndsWith("//") ? ServerUrl.Remove(ServerUrl.Length - 1) : ServerUrl))
                {
                    // If the URL is not a well-formed absolute URI, this branch neither navigates
                    // nor sets an error text. Control falls through to the closing lines, which
                    // re-enable Next.
                    if (Uri.IsWellFormedUriString(ServerUrl, UriKind.Absolute))
                    {
                        // On this path the checker is given the welcome page as its flow position,
                        // whereas the non-email path gives it the server URL page.
                        var checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);
                        // Task.Run moves the check off the UI thread. The await resumes on the
                        // calling context, so the property setters and dialogs below run where the
                        // command was invoked.
                        var result = await Task.Run(() => checker.StartCheck(ServerUrl, _usernameOrEmail, _password));

                        // On success, the account from the result and every input go to the
                        // finished page, with this page recorded as FromPage.
                        if (result.NoError)
                        {
                            OnGotoPage<FinishedViewModel>(new PageViewModelEventArgs
                            {
                                NavigationParameter = new Dictionary<string, NavigationParameter>
                                {
                                    {"Account", new NavigationParameter {Value = result.Account}},
                                    {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                    {"Password", new NavigationParameter {Value = _password}},
                                    {"IsEmail", new NavigationParameter {Value = _isEmail}},
                                    {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                                    {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}}
                                }
                            });
                        }
                        else
                        {
                            switch (result.Error)
                            {
                                // DriveMissing and AppsuiteMissing both go to the error page with
                                // their own error type and all inputs, so that page can send the
                                // user back with the data intact.
                                case WizardCredentialCheckerErrors.DriveMissing:
                                    OnGotoPage<ErrorViewModel>(new PageViewModelEventArgs
                                    {
                                        NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            {"ErrorType", new NavigationParameter {Value = ErrorType.NoDrive}},
                                            {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}},
                                            {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                            {"Password", new NavigationParameter {Value = _password}},
                                            {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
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
                                            {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}},
                                            {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                            {"Password", new NavigationParameter {Value = _password}},
                                            {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                            {"IsEmail", new NavigationParameter {Value = _isEmail}}
                                        }
                                    });
                                    break;
                                // Opens a modal multifactor dialog with the credentials and the
                                // account from the check. Only a true dialog result moves on, and
                                // it uses the account held by the dialog's view model; cancelling
                                // or closing leaves the user on this page.
                                case WizardCredentialCheckerErrors.NeedsMultifactor:
                                    var multiFactorWindow = new MultiFactorWindow(_usernameOrEmail, _password, _serverUrl, result.Account);
                                    var dialogResult = multiFactorWindow.ShowDialog();
                                    if (dialogResult == true)
                                    {
                                        OnGotoPage<FinishedViewModel>(new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                            {
                                                {"Account", new NavigationParameter {Value = ((MultiFactorViewModel)multiFactorWindow.DataContext).Account}},
                                                {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                                {"Password", new NavigationParameter {Value = _password}},
                                                {"IsEmail", new NavigationParameter {Value = _isEmail}},
                                                {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}}
                                            }
                                        });
                                    }
                                    break;
                                case WizardCredentialCheckerErrors.SameAccount:
                                case WizardCredentialCheckerErrors.Other:

                                    // SameAccount, or an Other error whose text contains
                                    // "LGI-0006", goes back to the welcome page, which then shows
                                    // the banner with the checker's text. Any other Other error
                                    // stays on this page.
                                    if ((result.Error == WizardCredentialCheckerErrors.Other && result.ErrorText.Contains("LGI-0006"))
                                        || result.Error== WizardCredentialCheckerErrors.SameAccount)
                                    {
                                        OnGotoPage<WelcomeViewModel>(new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                            {
                                                {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                                {"Password", new NavigationParameter {Value = _password}},
                                                {"ErrorBannerVisibility", new NavigationParameter {Value = Visibility.Visible}},
                                                {"ErrorText", new NavigationParameter {Value = result.ErrorText}}

                                            }
                                        }, NavigationDirection.Backward);
                                    }
                                    else
                                    {
                                        // Error text containing "408" or "timeout" is replaced by
                                        // a translated timeout message, chosen by whether the
                                        // configured proxy mode is Application. Any other text is
                                        // shown exactly as the checker returned it.
                                        if (result.ErrorText.Contains("408")|| result.ErrorText.Contains("timeout"))
                                        {
                                            ErrorText = (IocContainer.Get<IConfiguration>().ProxyMode == ProxyMode.Application) ? _translationManager.Translate("Wizard_TimeoutError_ProxyActive").ToString() : _translationManager.Translate("Wizard_TimeoutError_ProxyNotActive").ToString();
                                        }
                                        else
                                        {
                                            ErrorText = result.ErrorText;
                                        }
                                        // Shows the banner last, after ErrorText is set, so the
                                        // banner never appears with an empty text.
                                        ErrorBannerVisibility = Visibility.Visible;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // Reached when the manifest check says the email alone is not enough. The
                    // credentials and URL go to the login-data page, with the user name under the
                    // key "Email".
                    OnGotoPage<CompleteLoginDataViewModel>(new PageViewModelEventArgs
                    {
                        NavigationParameter = new Dictionary<string, NavigationParameter>
                        {
                            {"Email", new NavigationParameter {Value = _usernameOrEmail}},
                            {"Password", new NavigationParameter {Value = _password}},
                            {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                            {"IsEmail", new NavigationParameter {Value = _isEmail}},
                            {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}}
                        }
                    });
                }
            }
            else
            {
                // The non-email path requires a well-formed absolute URI. Otherwise the inline URL
                // error at the bottom is shown, and nothing is sent to the server.
                if (Uri.IsWellFormedUriString(ServerUrl, UriKind.Absolute))
                {
                    // Auto-discovery also runs on a worker thread. Only the exact result
                    // "BLACKLISTED" stops the flow and leads to the deny-listed error page; any
                    // other result goes on to the credential check.
                    if(await Task.Run(() => AutoDiscovery.AutoDiscoveryCheck(ServerUrl)) != "BLACKLISTED")
                    { 

                        // From here the result handling matches the email path case for case,
                        // except that the checker is told it was started from the server URL page.
                        var checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdServerUrlPage);
                        var result = await Task.Run(() => checker.StartCheck(ServerUrl, _usernameOrEmail, _password));

                        if (result.NoError)
                        {
                            OnGotoPage<FinishedViewModel>(new PageViewModelEventArgs
                            {
                                NavigationParameter = new Dictionary<string, NavigationParameter>
                                {
                                    {"Account", new NavigationParameter {Value = result.Account}},
                                    {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                    {"Password", new NavigationParameter {Value = _password}},
                                    {"IsEmail", new NavigationParameter {Value = _isEmail}},
                                    {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                                    {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}}
                                }
                            });
                        }
                        else
                        {
                            switch (result.Error)
                            {
                                case WizardCredentialCheckerErrors.DriveMissing:
                                    OnGotoPage<ErrorViewModel>(new PageViewModelEventArgs
                                    {
                                        NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            {"ErrorType", new NavigationParameter {Value = ErrorType.NoDrive}},
                                            {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}},
                                            {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                            {"Password", new NavigationParameter {Value = _password}},
                                            {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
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
                                            {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}},
                                            {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                            {"Password", new NavigationParameter {Value = _password}},
                                            {"ServerUrl", new NavigationParameter {Value = _serverUrl}},
                                            {"IsEmail", new NavigationParameter {Value = _isEmail}}
                                        }
                                    });
                                    break;
                                case WizardCredentialCheckerErrors.NeedsMultifactor:
                                    var multiFactorWindow = new MultiFactorWindow(_usernameOrEmail, _password, _serverUrl, result.Account);
                                    // Only an explicit true from ShowDialog counts; false or null
                                    // leaves the user on this page with the button restored below.
                                    if (multiFactorWindow.ShowDialog() == true)
                                    {
                                        OnGotoPage<FinishedViewModel>(new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                            {
                                                {"Account", new NavigationParameter {Value = ((MultiFactorViewModel)multiFactorWindow.DataContext).Account}},
                                                {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                                {"Password", new NavigationParameter {Value = _password}},
                                                {"IsEmail", new NavigationParameter {Value = _isEmail}},
                                                {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}}
                                            }
                                        });
                                    }
                                    break;
                                case WizardCredentialCheckerErrors.SameAccount:
                                case WizardCredentialCheckerErrors.Other:
                                    // Same grouping as on the email path: SameAccount, or Other
                                    // with "LGI-0006" in its text, returns to the welcome page,
                                    // and any other error is shown here.
                                    if ((result.Error == WizardCredentialCheckerErrors.Other && result.ErrorText.Contains("LGI-0006"))
                                        || result.Error == WizardCredentialCheckerErrors.SameAccount)
                                    {
                                        OnGotoPage<WelcomeViewModel>(new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                            {
                                                {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                                {"Password", new NavigationParameter {Value = _password}},
                                                {"ErrorBannerVisibility", new NavigationParameter {Value = Visibility.Visible}},
                                                {"ErrorText", new NavigationParameter {Value = result.ErrorText}}

                                            }
                                        }, NavigationDirection.Backward);
                                    }
                                    else
                                    {
                                        if (result.ErrorText.Contains("408") || result.ErrorText.Contains("timeout"))
                                        {
                                            ErrorText = (IocContainer.Get<IConfiguration>().ProxyMode == ProxyMode.Application) ? _translationManager.Translate("Wizard_TimeoutError_ProxyActive").ToString() : _translationManager.Translate("Wizard_TimeoutError_ProxyNotActive").ToString();
                                        }
                                        else
                                        {
                                            ErrorText = result.ErrorText;
                                        }
                                        ErrorBannerVisibility = Visibility.Visible;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A deny-listed server goes straight to the error page with all inputs,
                        // without running any credential check.
                        OnGotoPage<ErrorViewModel>(new PageViewModelEventArgs
                        {
                            NavigationParameter = new Dictionary<string, NavigationParameter>
                            {
                                {"ErrorType", new NavigationParameter {Value = ErrorType.DenyListed}},
                                {"FromPage", new NavigationParameter {Value = FlowDirection.WizardWindow.fdServerUrlPage}},
                                {"UsernameOrEmail", new NavigationParameter {Value = _usernameOrEmail}},
                                {"Password", new NavigationParameter {Value = _password}},
                                {"ServerUrl", new NavigationParameter {Value = ServerUrl}},
                                {"IsEmail", new NavigationParameter {Value = _isEmail}}
                            }
                        });
                    }
                }
                else
                {
                    // The URL failed the well-formed check. The translated message gets
                    // Environment.NewLine as its format argument for its line break.
                    ErrorBannerVisibility = Visibility.Visible;
                    ErrorText = string.Format(_translationManager.Translate("Error_AutoDiscovery_Url").ToString(), Environment.NewLine);
                }
            }

            // Runs after every branch, including those that navigated away. It hides the spinner,
            // restores the translated caption and re-enables Next, so the page is usable whether
            // the user stays here or returns later.
            LoadingSpinnerVisibility = Visibility.Hidden;
            ButtonNextContent = _translationManager.Translate("Wizard_Btn_Next").ToString();
            NextEnabled = true;
        }

        /// <summary>
        /// Runs on every activation and resets the banner, spinner and Next button. It reads three
        /// keys that must be present: a missing key throws KeyNotFoundException from the dictionary
        /// indexer, and "IsEmail" must hold a bool. ServerUrl is not reset, so a previously typed
        /// address is still there when the user comes back.
        /// </summary>
        protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter,
            NavigationDirection direction)
        {
            ErrorBannerVisibility = Visibility.Hidden;
            ErrorText = string.Empty;
            LoadingSpinnerVisibility = Visibility.Hidden;
            ButtonNextContent = _translationManager.Translate("Wizard_Btn_Next").ToString();
            NextEnabled = true;
            _usernameOrEmail = (string)navigationParameter["UsernameOrEmail"].Value;
            _password = (string)navigationParameter["Password"].Value;
            _isEmail = (bool)navigationParameter["IsEmail"].Value;
        }

        /// <summary>
        /// Nothing is released or passed on when this page is left.
        /// </summary>
        protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
        {
        }
    }
}
