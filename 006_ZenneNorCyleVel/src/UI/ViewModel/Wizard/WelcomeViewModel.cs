/*
 * Runs the welcome step of a setup wizard: the user enters a user name or e-mail and a password,
 * and the Next command picks a server and checks the credentials. Input that passes
 * Validator.EmailIsValid is first sent to AutoDiscovery on a worker thread. The result, or a
 * configured fixed server URL, then decides among a credential check, the server URL page, the
 * complete-login-data page and the error page. Every credential check result goes either to the
 * finished page, the error page or an error banner on this page. NextEnabled, the spinner
 * visibility and the button text form one busy state that is set before the work and restored
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Alphaleonis.Win32.Filesystem;

using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.View.Wizard;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

using ErrorMessageBox = System.Windows.MessageBox;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// Der ViewModel für den ersten Schritt des Assistenten
    /// </summary>
    public class WelcomeViewModel : CyleVelPageViewModel
    {
        #region members

        /// <summary>
        /// Wird für die Übersetzung benötigt.
        /// </summary>
        ITranslationManager _translationManager;

        /// <summary>
        /// Die Sichtbarkeit des Errorbanners
        /// </summary>
        private Visibility _errorBannerVisibility;

        /// <summary>
        /// Der Text der im Errorbanner angezeigt werden soll.
        /// </summary>
        private string _errorText;

        /// <summary>
        /// Liegt der Fokus auf dem Usernamen-Feld?
        /// </summary>
        private bool _isUsernameFocused;

        /// <summary>
        /// Der Befehl um zum nächsten Schritt zu gelangen.
        /// </summary>
        private ICommand _nextCommand;

        /// <summary>
        /// Das eingegebene Passwort.
        /// </summary>
        private string _password;

        /// <summary>
        /// Der Befehl um die Privatsphäre-Richtlinie anzuzeigen.
        /// </summary>
        private RelayCommand _privacyPolicyCommand;

        /// <summary>
        /// Der Befehl um die erweiterten Einstellungen anzuzeigen.
        /// </summary>
        private ICommand _showAdvancedCommand;

        /// <summary>
        /// Der Benutzername oder die E-Mail.
        /// </summary>
        private string _userNameOrEmail;

        /// <summary>
        /// Part of the Next gate in CanNextInternal. NextCommandInternal sets it to false for the
        /// whole run and back to true at the end, so a second click during a run is turned away.
        /// </summary>
        private bool _nextEnabled;

        /// <summary>
        /// Shown only while NextCommandInternal is running; ActivateInternal and the end of
        /// NextCommandInternal set it back to Hidden.
        /// </summary>
        private Visibility _loadingSpinnerVisibility;

        /// <summary>
        /// Holds the translated "Wizard_Btn_Next" text, or an empty string while a check runs so
        /// that only the spinner shows.
        /// </summary>
        private string _buttonNextContent;

        #endregion

        #region constructor / destructor

        /// <summary>
        /// Der Standardkonstruktor
        /// </summary>
        public WelcomeViewModel()
        {
            // The setters raise PropertyChanged, so a bound view starts with no visible error
            // banner.
            this.ErrorBannerVisibility = Visibility.Hidden;
            this.ErrorText = string.Empty;
            // Resolved once here and reused by ActivateInternal and NextCommandInternal. The MFA
            // branches resolve the manager again from IocContainer instead of using this field.
            this._translationManager = IocContainer.Get<ITranslationManager>();
        }

        #endregion

        #region methods

        /// <summary>
        /// Hier kann der Schritt aktiviert werden.
        /// </summary>
        /// <param name="navigationParameter">Die Übergabeparameter</param>
        /// <param name="direction">In welche Richtung wird navigiert.</param>
        protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
        {
            // Resets the busy state and the banner on every activation in either direction, so the
            // page never shows a spinner or a disabled button left over from a run that navigated
            // away.
            this.ErrorBannerVisibility = Visibility.Hidden;
            this.ErrorText = string.Empty;
            // Translate returns an object; ToString turns it into the button caption.
            this.ButtonNextContent = this._translationManager.Translate("Wizard_Btn_Next").ToString();
            this.LoadingSpinnerVisibility = Visibility.Hidden;
            this.NextEnabled = true;

            // When the user comes back from a later page, the credentials are restored from the
            // parameters. The Dictionary indexer throws KeyNotFoundException if "UsernameOrEmail"
            // or "Password" is missing, so every page that navigates back here must send both
            // keys.
            if (direction == NavigationDirection.Backward)
            {
                this.UserNameOrEmail = (string)navigationParameter["UsernameOrEmail"].Value;
                this.Password = (string)navigationParameter["Password"].Value;

                // The error keys are optional. Without them the banner stays hidden and the text
                // empty from the reset above; with them a later page can hand an error back for
                // display here.
                if (navigationParameter.ContainsKey("ErrorBannerVisibility"))
                {
                    this.ErrorBannerVisibility = (Visibility)navigationParameter["ErrorBannerVisibility"].Value;
                }

                // The cast requires the value to be a string; a null value is allowed and leaves
                // the banner text empty.
                if (navigationParameter.ContainsKey("ErrorText"))
                {
                    this.ErrorText = (string)navigationParameter["ErrorText"].Value;
                }
            }
        }

        /// <summary>
        /// Hier kann der Schritt deaktiviert werden.
        /// </summary>
        /// <param name="navigationParameter">Die Übergabeparameter</param>
        protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
        {
        }

        /// <summary>
        /// Clears the focus flag before the modal proxy dialog opens and sets it again after the
        /// dialog closes. ShowDialog blocks until the window is closed. The false-then-true switch
        /// gives any binding on IsUsernameFocused a real change to react to, even if the flag was
        /// already true beforehand.
        /// </summary>
        private void ShowAdvancedCommandInternal()
        {
            this.IsUsernameFocused = false;
            ProxyWindow proxy = new ProxyWindow();
            proxy.ShowDialog();
            this.IsUsernameFocused = true;
        }

        /// <summary>
        /// Entscheidung darüber, ob der Datenstand OK ist.
        /// </summary>
        /// <returns>True = OK andernfalls false</returns>
        private bool CanNextInternal()
        {
            if (string.IsNullOrEmpty(this.UserNameOrEmail) || string.IsNullOrEmpty(this.Password) || !this.NextEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wird aufgerufen nachdem der Button für das Weiterschalten zum nächsten Schritt
        /// gedrückt wurde.
        /// </summary>
        private async void NextCommandInternal()
        {
            // The execute path checks again because the command can run without CanExecute being
            // queried first, for example through a second click before NextEnabled reaches the
            // view.
            if (!this.CanNextInternal())
            {
                return;
            }

            // The busy state is set before the first await, so the view shows the spinner and the
            // method rejects reentry at the guard above while the worker thread runs.
            this.NextEnabled = false;
            this.ButtonNextContent = string.Empty;
            this.LoadingSpinnerVisibility = Visibility.Visible;
            this.ErrorBannerVisibility = Visibility.Hidden;
            this.ErrorText = string.Empty;

            IConfiguration config = IocContainer.Get<IConfiguration>();

            // Only input accepted as an e-mail address goes through autodiscovery; any other input
            // goes straight to the fixed URL or to the server URL page in the outer else branch.
            if (Validator.EmailIsValid(this.UserNameOrEmail))
            {
                // Ist es eine E-Mail Adresse, dann checken wie gewohnt auch E-Mail nehmen...
                string userNameOrEmail = this.UserNameOrEmail;
                // Autodiscovery runs on a thread-pool thread and reads the local copy of the
                // input, not the property. The await resumes on the WPF dispatcher context, so the
                // property setters after it run on the UI thread.
                string autodiscoveryResult = await System.Threading.Tasks.Task.Run(() =>
                {
                    return AutoDiscovery.AutoDiscoveryCheck(userNameOrEmail);
                });

                // A null result means discovery found nothing usable. It is handled apart from the
                // "NOTHING_FOUND" marker below, but it leads to the same two outcomes.
                if (autodiscoveryResult == null)
                {
                    // With no fixed URL configured, the user goes to the server URL page with the
                    // credentials and IsEmail true, so they can enter the server by hand.
                    if (config.HardcodedServerUrl == "https://")
                    {
                        // AUTO DISCOVERY CHECK FEHLGESCHLAGEN UND
                        // GIBT ES EINE FESTCODIERTE URL?

                        // NEIN => URLSEITE ANZEIGEN
                        this.OnGotoPage<ServerUrlViewModel>(
                            new PageViewModelEventArgs
                            {
                                NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this.Password } },
                                        { "IsEmail", new NavigationParameter { Value = true } }
                                    }
                            });
                    }
                    else
                    {
                        // JA => CREDENTIALCHECK UND ANZEIGE DER BENUTZERKENNWÖRTER

                        WizardCredentialChecker checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);

                        // The credential check against the fixed URL also runs on a worker thread.
                        // The lambda reads UserNameOrEmail and Password when it runs, which is
                        // after the busy state has been set.
                        WizardCredentialCheckerResult result = await System.Threading.Tasks.Task.Run(() =>
                        {
                            return checker.StartCheck(config.HardcodedServerUrl, this.UserNameOrEmail, this.Password);
                        });

                        // On success the finished page gets the checked account, the credentials,
                        // the server URL and this page as FromPage. IsEmail is passed as false
                        // here, even though the input was an e-mail.
                        if (result.NoError)
                        {
                            this.OnGotoPage<FinishedViewModel>(
                           new PageViewModelEventArgs
                           {
                               NavigationParameter = new Dictionary<string, NavigationParameter>
                                {
                                    { "Account", new NavigationParameter { Value = result.Account } },
                                    { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                    { "Password", new NavigationParameter { Value = this.Password } },
                                    { "IsEmail", new NavigationParameter { Value = false } },
                                    { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } },
                                    { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } }
                                }
                           });
                        }
                        else
                        {
                            // Maps the checker error. DriveMissing and AppsuiteMissing go to the
                            // error page with a matching ErrorType. MFA0001 shows the banner and a
                            // warning box. SameAccount and Other only show the banner. Any other
                            // value changes nothing, and the page stays as it is apart from the
                            // reset at the end. The same mapping appears again in each of the
                            // other three credential check branches.
                            switch (result.Error)
                            {
                                // The error page parameters take the backing fields, which hold
                                // the same values the properties return. They also carry the
                                // server URL, so the error page has everything it needs to send
                                // the user back here.
                                case WizardCredentialCheckerErrors.DriveMissing:
                                    this.OnGotoPage<ErrorViewModel>(
                                    new PageViewModelEventArgs
                                    {
                                        NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "ErrorType", new NavigationParameter { Value = ErrorType.NoDrive } },
                                        { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                        { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this._password } },
                                        { "IsEmail", new NavigationParameter { Value = false } },
                                        { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                                    }
                                    });
                                    break;
                                // Same parameters as the DriveMissing case; only the ErrorType
                                // differs.
                                case WizardCredentialCheckerErrors.AppsuiteMissing:
                                    this.OnGotoPage<ErrorViewModel>(
                                    new PageViewModelEventArgs
                                    {
                                        NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "ErrorType", new NavigationParameter { Value = ErrorType.NoAppsuite } },
                                        { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                        { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this._password } },
                                        { "IsEmail", new NavigationParameter { Value = false } },
                                        { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                                    }
                                    });
                                    break;
                                // The banner text comes from the checker. The message box adds a
                                // translated, modal warning that blocks until the user confirms
                                // it.
                                case WizardCredentialCheckerErrors.MFA0001:
                                    this.ErrorBannerVisibility = Visibility.Visible;
                                    this.ErrorText = result.ErrorText;
                                    // Both texts come from the translation keys
                                    // "Wizard_Error_MFA0001" and "MFA_Title"; the box has only an
                                    // OK button.
                                    ErrorMessageBox.Show(IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_MFA0001").ToString(), IocContainer.Get<ITranslationManager>().Translate("MFA_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    break;
                                // Both errors fall through to the same handling: the user stays on
                                // this page and sees the checker's error text.
                                case WizardCredentialCheckerErrors.SameAccount:
                                case WizardCredentialCheckerErrors.Other:
                                    this.ErrorBannerVisibility = Visibility.Visible;
                                    this.ErrorText = result.ErrorText;
                                    break;
                                // Unlisted error values are ignored on purpose by the switch; no
                                // banner is shown.
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // AUTO DISCOVERY CHECK WAR ERFOLGREICH
                    // Serverurl ist gefunden
                    if (Validator.UrlIsValid(autodiscoveryResult))
                    {
                        // Reached only when the discovery string passes UrlIsValid. The marker
                        // strings below are compared only after that test fails. A string that
                        // matches none of them leaves the page unchanged except for the reset at
                        // the end. When ManifestCheck accepts the discovered URL for e-mail login,
                        // the credentials are checked against it right away; otherwise the user
                        // must add data on the next page.
                        if (ManifestCheck.IsEmailSufficient(autodiscoveryResult))
                        {
                            // Credential check sobald PW vorhanden ist
                            WizardCredentialChecker checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);

                            // Same background credential check as in the fixed-URL branch, but
                            // against the discovered URL.
                            WizardCredentialCheckerResult result = await System.Threading.Tasks.Task.Run(() =>
                            {
                                return checker.StartCheck(autodiscoveryResult, this.UserNameOrEmail, this.Password);
                            });

                            // On success the discovered URL, not the configured one, becomes the
                            // ServerUrl parameter of the finished page.
                            if (result.NoError)
                            {
                                // Parameter set matching the other success branches, with the
                                // discovered URL as ServerUrl.
                                this.OnGotoPage<FinishedViewModel>(
                                new PageViewModelEventArgs
                                {
                                    NavigationParameter = new Dictionary<string, NavigationParameter>
                                            {
                                                        { "Account", new NavigationParameter { Value = result.Account } },
                                                        { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                                        { "Password", new NavigationParameter { Value = this.Password } },
                                                        { "IsEmail", new NavigationParameter { Value = false } },
                                                        { "ServerUrl", new NavigationParameter { Value = autodiscoveryResult } },
                                                        { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } }
                                            }
                                });
                            }
                            else
                            {
                                // Same error mapping as in the first credential check, with the
                                // discovered URL passed on to the error page.
                                switch (result.Error)
                                {
                                    // The error page gets the discovered URL as ServerUrl.
                                    case WizardCredentialCheckerErrors.DriveMissing:
                                        this.OnGotoPage<ErrorViewModel>(
                                        new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoDrive } },
                                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                            { "Password", new NavigationParameter { Value = this._password } },
                                            { "IsEmail", new NavigationParameter { Value = false } },
                                            { "ServerUrl", new NavigationParameter { Value = autodiscoveryResult } }
                                        }
                                        });
                                        break;
                                    // The NoAppsuite error type carries the same parameters as the
                                    // case above.
                                    case WizardCredentialCheckerErrors.AppsuiteMissing:
                                        this.OnGotoPage<ErrorViewModel>(
                                        new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoAppsuite } },
                                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                            { "Password", new NavigationParameter { Value = this._password } },
                                            { "IsEmail", new NavigationParameter { Value = false } },
                                            { "ServerUrl", new NavigationParameter { Value = autodiscoveryResult } }
                                        }
                                        });
                                        break;
                                    // Banner plus modal warning, as in the first switch.
                                    case WizardCredentialCheckerErrors.MFA0001:
                                        this.ErrorBannerVisibility = Visibility.Visible;
                                        this.ErrorText = result.ErrorText;
                                        ErrorMessageBox.Show(IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_MFA0001").ToString(), IocContainer.Get<ITranslationManager>().Translate("MFA_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                        break;
                                    // The user stays here with the checker's text in the banner.
                                    case WizardCredentialCheckerErrors.SameAccount:
                                    case WizardCredentialCheckerErrors.Other:
                                        this.ErrorBannerVisibility = Visibility.Visible;
                                        this.ErrorText = result.ErrorText;
                                        break;
                                    // No action for other values.
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Andernfalls die Seite zum Vervollständigen der Anmeldedaten anzeigen
                            this.OnGotoPage<CompleteLoginDataViewModel>(
                                new PageViewModelEventArgs
                                {
                                    NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            { "Email", new NavigationParameter { Value = this.UserNameOrEmail } },
                                            { "Password", new NavigationParameter { Value = this.Password } },
                                            { "ServerUrl", new NavigationParameter { Value = autodiscoveryResult } },
                                            { "IsEmail", new NavigationParameter { Value = true } },
                                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } }
                                        }
                                });
                        }
                    }
                    else if (autodiscoveryResult == "NOTHING_FOUND")
                    {
                        // Nichts gefunden!

                        if (config.HardcodedServerUrl != "https://")
                        {
                            // CREDENTIALCHECK UND ANZEIGE DER BENUTZERKENNWÖRTER
                            WizardCredentialChecker checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);

                            // The "NOTHING_FOUND" marker with a fixed URL configured falls back to
                            // checking the credentials against that URL, exactly as the null
                            // result does.
                            WizardCredentialCheckerResult result = await System.Threading.Tasks.Task.Run(() =>
                            {
                                return checker.StartCheck(config.HardcodedServerUrl, this.UserNameOrEmail, this.Password);
                            });

                            // On success the configured URL is passed on as ServerUrl.
                            if (result.NoError)
                            {
                                // Same parameter set as the other success branches.
                                this.OnGotoPage<FinishedViewModel>(
                                    new PageViewModelEventArgs
                                    {
                                        NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "Account", new NavigationParameter { Value = result.Account } },
                                        { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this.Password } },
                                        { "IsEmail", new NavigationParameter { Value = false } },
                                        { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } },
                                        { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } }
                                    }
                                    });
                            }
                            else
                            {
                                // Same error mapping again, with the configured URL as ServerUrl.
                                switch (result.Error)
                                {
                                    // The error page gets the configured URL.
                                    case WizardCredentialCheckerErrors.DriveMissing:
                                        this.OnGotoPage<ErrorViewModel>(
                                        new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoDrive } },
                                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                            { "Password", new NavigationParameter { Value = this._password } },
                                            { "IsEmail", new NavigationParameter { Value = false } },
                                            { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                                        }
                                        });
                                        break;
                                    // Same parameters, with the NoAppsuite type.
                                    case WizardCredentialCheckerErrors.AppsuiteMissing:
                                        this.OnGotoPage<ErrorViewModel>(
                                        new PageViewModelEventArgs
                                        {
                                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                        {
                                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoAppsuite } },
                                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                            { "Password", new NavigationParameter { Value = this._password } },
                                            { "IsEmail", new NavigationParameter { Value = false } },
                                            { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                                        }
                                        });
                                        break;
                                    // Banner and modal warning, as above.
                                    case WizardCredentialCheckerErrors.MFA0001:
                                        this.ErrorBannerVisibility = Visibility.Visible;
                                        this.ErrorText = result.ErrorText;
                                        ErrorMessageBox.Show(IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_MFA0001").ToString(), IocContainer.Get<ITranslationManager>().Translate("MFA_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                        break;
                                    // Banner only.
                                    case WizardCredentialCheckerErrors.SameAccount:
                                    case WizardCredentialCheckerErrors.Other:
                                        this.ErrorBannerVisibility = Visibility.Visible;
                                        this.ErrorText = result.ErrorText;
                                        break;
                                    // Nothing for other values.
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // URLSEITE ANZEIGEN
                            this.OnGotoPage<ServerUrlViewModel>(
                            new PageViewModelEventArgs
                            {
                                NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this.Password } },
                                        { "IsEmail", new NavigationParameter { Value = true } }
                                    }
                            });
                        }
                    }
                    else if (autodiscoveryResult == "BLACKLISTED")
                    {
                        // A "BLACKLISTED" result goes straight to the error page. ServerUrl is an
                        // empty string because no usable server is known for this address.
                        this.OnGotoPage<ErrorViewModel>(
                        new PageViewModelEventArgs
                        {
                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                {
                                    { "ErrorType", new NavigationParameter { Value = ErrorType.DenyListed } },
                                    { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                                    { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                                    { "Password", new NavigationParameter { Value = this._password } },
                                    { "ServerUrl", new NavigationParameter { Value = string.Empty } },
                                    { "IsEmail", new NavigationParameter { Value = false } }
                                }
                        });
                    }
                    else if (autodiscoveryResult == "APPSUITE_MAINTENANCE")
                    {
                        // APPSUITE MAINTENANCE

                        this.ErrorBannerVisibility = Visibility.Visible;
                        // The translated text is used as a format string with Environment.NewLine
                        // as argument {0}, so a {0} in the translation becomes a line break. The
                        // user stays on this page.
                        this.ErrorText = string.Format(this._translationManager.Translate("Error_AutoDiscovery_Url").ToString(), Environment.NewLine);
                    }
                }
            }
            else
            {
                // Ist es keine E-Mail-Adresse, dann die festcodierte URL nehmen oder die URL-Seite anzeigen...
                if (config.HardcodedServerUrl != "https://")
                {
                    // CREDENTIALCHECK UND ANZEIGE DER BENUTZERKENNWÖRTER
                    WizardCredentialChecker checker = new WizardCredentialChecker(FlowDirection.WizardWindow.fdWelcomePage);

                    // For non-e-mail input with a fixed URL, there is no discovery step; the check
                    // uses the configured URL directly.
                    WizardCredentialCheckerResult result = await System.Threading.Tasks.Task.Run(() =>
                    {
                        return checker.StartCheck(config.HardcodedServerUrl, this.UserNameOrEmail, this.Password);
                    });

                    // On success the user goes to the finished page with the configured URL.
                    if (result.NoError)
                    {
                        // Same parameter set as in the e-mail branches.
                        this.OnGotoPage<FinishedViewModel>(
                            new PageViewModelEventArgs
                            {
                                NavigationParameter = new Dictionary<string, NavigationParameter>
                        {
                            { "Account", new NavigationParameter { Value = result.Account } },
                            { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                            { "Password", new NavigationParameter { Value = this.Password } },
                            { "IsEmail", new NavigationParameter { Value = false } },
                            { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } },
                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } }
                        }
                            });
                    }
                    else
                    {
                        // Same error mapping as the other three switches.
                        switch (result.Error)
                        {
                            // Error page with the configured URL.
                            case WizardCredentialCheckerErrors.DriveMissing:
                                this.OnGotoPage<ErrorViewModel>(
                                new PageViewModelEventArgs
                                {
                                    NavigationParameter = new Dictionary<string, NavigationParameter>
                        {
                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoDrive } },
                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                            { "Password", new NavigationParameter { Value = this._password } },
                            { "IsEmail", new NavigationParameter { Value = false } },
                            { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                        }
                                });
                                break;
                            // Same parameters, with the NoAppsuite type.
                            case WizardCredentialCheckerErrors.AppsuiteMissing:
                                this.OnGotoPage<ErrorViewModel>(
                                new PageViewModelEventArgs
                                {
                                    NavigationParameter = new Dictionary<string, NavigationParameter>
                        {
                            { "ErrorType", new NavigationParameter { Value = ErrorType.NoAppsuite } },
                            { "FromPage", new NavigationParameter { Value = FlowDirection.WizardWindow.fdWelcomePage } },
                            { "UsernameOrEmail", new NavigationParameter { Value = this._userNameOrEmail } },
                            { "Password", new NavigationParameter { Value = this._password } },
                            { "IsEmail", new NavigationParameter { Value = false } },
                            { "ServerUrl", new NavigationParameter { Value = config.HardcodedServerUrl } }
                        }
                                });
                                break;
                            // Banner plus modal warning.
                            case WizardCredentialCheckerErrors.MFA0001:
                                this.ErrorBannerVisibility = Visibility.Visible;
                                this.ErrorText = result.ErrorText;
                                ErrorMessageBox.Show(IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_MFA0001").ToString(), IocContainer.Get<ITranslationManager>().Translate("MFA_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            // Banner only.
                            case WizardCredentialCheckerErrors.SameAccount:
                            case WizardCredentialCheckerErrors.Other:
                                this.ErrorBannerVisibility = Visibility.Visible;
                                this.ErrorText = result.ErrorText;
                                break;
                            // Other values are ignored.
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // URLSEITE ANZEIGEN
                    this.OnGotoPage<ServerUrlViewModel>(
                        new PageViewModelEventArgs
                        {
                            NavigationParameter = new Dictionary<string, NavigationParameter>
                                    {
                                        { "UsernameOrEmail", new NavigationParameter { Value = this.UserNameOrEmail } },
                                        { "Password", new NavigationParameter { Value = this.Password } },
                                        { "IsEmail", new NavigationParameter { Value = false } }
                                    }
                        });
                }
            }

            // Runs after every path that finishes normally, including those that already called
            // OnGotoPage, so the busy state is cleared even when the page is left.
            // ActivateInternal also clears it when the page is shown again.
            this.LoadingSpinnerVisibility = Visibility.Hidden;
            this.ButtonNextContent = this._translationManager.Translate("Wizard_Btn_Next").ToString();
            this.NextEnabled = true;
        }

        /// <summary>
        /// Die Methode wird aufgerufen nachdem auf den Privacy-Richtlinien-Button gedrückt wurde.
        /// </summary>
        private void PrivacyPolicyCommandInternal()
        {
            // Die Richtlinie online oder als Datei in der passenden Sprache öffnen
            IConfiguration config = IocContainer.Get<IConfiguration>();
            // With the online option set, the configured URL is opened through Process.Start and
            // the local file is never looked up.
            if(config.PPOnline)
            {
                System.Diagnostics.Process.Start(config.PPOnlineUrl);
                return;
            }
            // The culture name, for example "de-DE", picks the file. With InstallDir "C:\App" this
            // gives "C:\App\Policies\PrivacyPolicy.de-DE.txt".
            string language = IocContainer.Get<ITranslationManager>().CurrentLanguage.TextInfo.CultureName; // z.B. de-DE
            string policyDirectory = GetPolicyDirectory();
            // Path and File here come from the AlphaFS namespace imported at the top, not from
            // System.IO.
            var correctLanguageFullName = Path.Combine(policyDirectory, "PrivacyPolicy." + language + ".txt");
            // If no file exists for the current language, the English file name
            // "PrivacyPolicy.en-us.txt" in the same folder is used. That file is not checked for
            // existence before Process.Start opens it.
            if (!File.Exists(correctLanguageFullName))
            {
                correctLanguageFullName = Path.Combine(policyDirectory, "PrivacyPolicy.en-us.txt");
            }
            System.Diagnostics.Process.Start(correctLanguageFullName);
        }

        /// <summary>
        /// Liest die InstallDir aus und gibt den Pfad für die policies als String zurück.
        /// Falls der String nicht mit Separator endet, wird der hier angehängt.
        /// </summary>
        /// <returns>Gesamter Installationsoder bereinigt und um policy ergänzt mit Separator am Ende für Verzeichnis</returns>
        private string GetPolicyDirectory()
        {
            // Appends the "Policies" folder to the install directory.
            var policyDirectory = IocContainer.Get<IConfiguration>().InstallDir;
            policyDirectory = Path.Combine(policyDirectory, "Policies");
            // Adds a trailing separator when it is missing. Example: "C:\App" becomes
            // "C:\App\Policies\". Path.Combine in the caller works with or without it.
            if (!policyDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                policyDirectory = policyDirectory + Path.DirectorySeparatorChar;
            }
            return policyDirectory;
        }

        #endregion

        #region properties

        /// <summary>
        /// Das Bild für den Account-Einrichtung-Schritt.
        /// </summary>
        /// <value>Ein WPF-Image</value>
        public System.Windows.Media.ImageSource AccountSetupImage
        {
            // Read from the icon theme on every get, so the image follows the theme currently
            // registered in the container.
            get { return IocContainer.Get<IIconTheme>().WizardAccountSetup; }
        }

        /// <summary>
        /// Die Sichtbarkeit der Fehlerbanner
        /// </summary>
        /// <value>Eine WPF Sichtbarkeit</value>
        public Visibility ErrorBannerVisibility
        {
            // Plain backing field read; only the setter raises a notification.
            get
            {
                return this._errorBannerVisibility;
            }

            // The notification is raised on every set, even when the value does not change.
            set
            {
                this._errorBannerVisibility = value;
                this.OnPropertyChanged("ErrorBannerVisibility");
            }
        }

        /// <summary>
        /// Der Fehlertext im Fehlerbanner
        /// </summary>
        /// <value>Der Fehlertext</value>
        public string ErrorText
        {
            // Returns whatever was last set, including an empty string after a reset.
            get
            {
                return this._errorText;
            }

            // Set from checker results, from the translated maintenance text, or from the
            // navigation parameters.
            set
            {
                this._errorText = value;
                this.OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Der Befehl für den "Weiter"-Button
        /// </summary>
        /// <value>Ein RelayCommand mit registrierten Delegaten.</value>
        public ICommand NextCommand
        {
            // The command is created on first read and then reused. CanExecute calls
            // CanNextInternal, so it follows the two input fields and NextEnabled.
            get
            {
                if (this._nextCommand == null)
                {
                    // NextCommandInternal is async void, so the execute delegate returns at the
                    // first await while the rest of the check continues on the UI thread later.
                    this._nextCommand = new RelayCommand(
                        x => { this.NextCommandInternal(); },
                        x => this.CanNextInternal());
                }

                return this._nextCommand;
            }
        }

        /// <summary>
        /// Der Befehl für die Anzeige der Privatsphäre-Richtlinien
        /// </summary>
        /// <value>Ein RelayCommand mit registrierten Delegaten.</value>
        public ICommand PrivacyPolicyCommand
        {
            get
            {
                // Created on first read; it has no CanExecute delegate, unlike NextCommand.
                if (this._privacyPolicyCommand == null)
                {
                    // The execute delegate opens the policy, either the online URL or the local
                    // file.
                    this._privacyPolicyCommand = new RelayCommand(
                        x => { this.PrivacyPolicyCommandInternal(); });
                }

                return this._privacyPolicyCommand;
            }
        }

        /// <summary>
        /// Der Name des Programms welcher in der App angezeigt wird
        /// </summary>
        /// <value>Der Name der Anwendung</value>
        public string ApplicationName
        {
            get
            {
                // Read from the configuration on every get; no value is cached here.
                return IocContainer.Get<IConfiguration>().ApplicationNameInApp;
            }
        }

        /// <summary>
        /// Der Benutzername oder die E-Mail-Adresse des Benutzers.
        /// </summary>
        /// <value>Der Eingabetext</value>
        public string UserNameOrEmail
        {
            // Raises a notification on every change, and the value is also copied into the
            // navigation parameters of every page this one goes to.
            set
            {
                this._userNameOrEmail = value;
                this.OnPropertyChanged("UserNameOrEmail");
            }

            get
            {
                return this._userNameOrEmail;
            }
        }

        /// <summary>
        /// Das Passwort des Benutzers.
        /// </summary>
        /// <value>Das Passwort in Klartext.</value>
        public string Password
        {
            // The password is kept and passed on as a plain string to the checker and to the
            // following pages.
            set
            {
                this._password = value;
                this.OnPropertyChanged("Password");
            }

            get
            {
                return this._password;
            }
        }

        /// <summary>
        /// Ist das Single-Fokussiert (Username)
        /// </summary>
        /// <value>True wenn Fokussiert ansonsten False.</value>
        public bool IsUsernameFocused
        {
            // Toggled by ShowAdvancedCommandInternal around the proxy dialog; the view can bind
            // its focus handling to this flag.
            set
            {
                this._isUsernameFocused = value;
                this.OnPropertyChanged("IsUsernameFocused");
            }

            get
            {
                return this._isUsernameFocused;
            }
        }

        /// <summary>
        /// Created on first read with ??=-style lazy creation; the command always runs and opens
        /// the modal proxy dialog.
        /// </summary>
        public ICommand ShowAdvancedCommand
        {
            get
            {
                return this._showAdvancedCommand ??
                    (this._showAdvancedCommand = new RelayCommand(
                        x => { this.ShowAdvancedCommandInternal(); }));
            }
        }

        /// <summary>
        /// Setting this value raises a notification, but the command's CanExecute reads it only
        /// when CanNextInternal is called.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                return this._nextEnabled;
            }

            set
            {
                this._nextEnabled = value;
                this.OnPropertyChanged("NextEnabled");
            }
        }

        /// <summary>
        /// Paired with ButtonNextContent: visible exactly while the button text is empty during a
        /// check.
        /// </summary>
        public Visibility LoadingSpinnerVisibility
        {
            get
            {
                return this._loadingSpinnerVisibility;
            }

            set
            {
                this._loadingSpinnerVisibility = value;
                this.OnPropertyChanged("LoadingSpinnerVisibility");
            }
        }

        /// <summary>
        /// Empty while a check runs; otherwise the translated "Wizard_Btn_Next" text set by
        /// ActivateInternal and at the end of NextCommandInternal.
        /// </summary>
        public string ButtonNextContent
        {
            get
            {
                return this._buttonNextContent;
            }

            set
            {
                this._buttonNextContent = value;
                this.OnPropertyChanged("ButtonNextContent");
            }
        }

        #endregion
    }
}
