/*
 * Shows a wizard error page and offers a way back to the page the user came from. The picture,
 * headline and description are chosen from the ErrorType passed in on activation. ActivateInternal
 * copies the origin page and the login data from the navigation parameters into fields, so
 * PreviousCommandInternal can later hand them back to the right page. Texts come from the
 * translation manager and pictures from the icon theme, both taken from the IoC container in the
 * constructor.
 */
using System.Windows.Input;
using System.Windows.Media;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// The Error view model.
    /// </summary>
    public class ErrorViewModel : CyleVelPageViewModel
    {
        #region Fields

        /// <summary>
        /// The error description.
        /// </summary>
        private string _errorDescription;

        /// <summary>
        /// The error headline.
        /// </summary>
        private string _errorHeadline;

        /// <summary>
        /// The error image.
        /// </summary>
        private ImageSource _errorImage;

        /// <summary>
        /// The type of the error.
        /// </summary>
        private ErrorType _errorType;

        /// <summary>
        /// The page the wizard came from.
        /// </summary>
        private FlowDirection.WizardWindow _fromPage;

        /// <summary>
        /// The password from the first page.
        /// </summary>
        private string _password;

        /// <summary>
        /// The url to the server.
        /// </summary>
        private string _serverUrl;

        /// <summary>
        /// The username or email of the user from the first page.
        /// </summary>
        private string _usernameOrEmail;

        /// <summary>
        /// The email?
        /// </summary>
        private bool _isEmail;

        /// <summary>
        /// The _translation manager.
        /// </summary>
        private ITranslationManager _translationManager;

        /// <summary>
        /// The _icon theme.
        /// </summary>
        private IIconTheme _iconTheme;

        /// <summary>
        /// The _previous command.
        /// </summary>
        private RelayCommand _previousCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the account setup image.
        /// </summary>
        /// <value>
        /// The account setup image.
        /// </value>
        public ImageSource AccountSetupImage
        {
            get
            {
                // Taken from the container on every read instead of the cached _iconTheme field;
                // unlike ErrorImage, it does not depend on the error type.
                return IocContainer.Get<IIconTheme>().WizardAccountSetup;
            }
        }

        /// <summary>
        /// Gets or sets the error image.
        /// </summary>
        /// <value>
        /// The error image.
        /// </value>
        public ImageSource ErrorImage
        {
            get
            {
                return this._errorImage;
            }

            set
            {
                this._errorImage = value;
                // The literal names in these setters must match the property names for the bound
                // view to refresh.
                this.OnPropertyChanged("ErrorImage");
            }
        }

        /// <summary>
        /// Gets or sets the error headline.
        /// </summary>
        /// <value>
        /// The error headline.
        /// </value>
        public string ErrorHeadline
        {
            get
            {
                return this._errorHeadline;
            }

            set
            {
                this._errorHeadline = value;
                this.OnPropertyChanged("ErrorHeadline");
            }
        }

        /// <summary>
        /// Gets or sets the error description.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string ErrorDescription
        {
            get
            {
                return this._errorDescription;
            }

            set
            {
                this._errorDescription = value;
                this.OnPropertyChanged("ErrorDescription");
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
                // The command is created on first read and cached, so the view binds to a single
                // instance.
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
        /// The previous command internal.
        /// </summary>
        private void PreviousCommandInternal()
        {
            // The target page is the FromPage recorded in ActivateInternal; a value outside the
            // three cases leaves the user on this page.
            switch (this._fromPage)
            {
                case FlowDirection.WizardWindow.fdWelcomePage:
                    // The welcome page gets back only UsernameOrEmail and Password here, without
                    // IsEmail.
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
                                        }
                            });
                    break;
                case FlowDirection.WizardWindow.fdServerUrlPage:
                    // The server URL page gets all four values so each of its fields can be
                    // refilled.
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
                case FlowDirection.WizardWindow.fdCompleteDataPage:
                    // The complete-data page reads the login under the key Email, not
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
        /// Initializes a new instance of the <see cref="ErrorViewModel"/> class.
        /// </summary>
        public ErrorViewModel()
        {
            // Both services must be registered in the container before this page is created; later
            // reads use these cached instances.
            this._translationManager = IocContainer.Get<ITranslationManager>();
            this._iconTheme = IocContainer.Get<IIconTheme>();
        }

        /// <summary>
        /// Activates the internal.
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
            // Six keys are required: FromPage, ErrorType, UsernameOrEmail, Password, ServerUrl and
            // IsEmail. A missing key throws KeyNotFoundException, and a value of another type
            // fails its cast.
            this._fromPage = (FlowDirection.WizardWindow)navigationParameter["FromPage"].Value;
            this._errorType = (ErrorType)navigationParameter["ErrorType"].Value;
            this._usernameOrEmail = (string)navigationParameter["UsernameOrEmail"].Value;
            this._password = (string)navigationParameter["Password"].Value;
            this._serverUrl = (string)navigationParameter["ServerUrl"].Value;
            this._isEmail = (bool)navigationParameter["IsEmail"].Value;

            // Each known error type sets the image, headline and description together from
            // matching translation keys; any other value keeps whatever these properties held
            // before.
            switch (this._errorType)
            {
                case ErrorType.NoAppsuite:
                    this.ErrorImage = this._iconTheme.WizardNoAppsuite;
                    this.ErrorHeadline =
                        this._translationManager.Translate("Wizard_Error_No_Appsuite_Headline").ToString();
                    this.ErrorDescription =
                        this._translationManager.Translate("Wizard_Error_No_Appsuite_Description").ToString();
                    break;
                case ErrorType.NoDrive:
                    this.ErrorImage = this._iconTheme.WizardNoDrive;
                    this.ErrorHeadline =
                        this._translationManager.Translate("Wizard_Error_No_Drive_Headline").ToString();
                    this.ErrorDescription =
                        this._translationManager.Translate("Wizard_Error_No_Drive_Description").ToString();
                    break;
                // A deny-listed server gets its own image and texts, built the same way as the two
                // cases above.
                case ErrorType.DenyListed:
                    this.ErrorImage = this._iconTheme.WizardServerDenyListed;
                    this.ErrorHeadline =
                        this._translationManager.Translate("Wizard_Error_Deny_Listed_Headline").ToString();
                    this.ErrorDescription =
                        this._translationManager.Translate("Wizard_Error_Deny_Listed_Description").ToString();
                    break;
            }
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
