namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using ZenneNor.CyleVel.Configuration;
	using ZenneNor.CyleVel.Configuration.Remote;
	using ZenneNor.CyleVel.Core.Authentication;
	using ZenneNor.CyleVel.Core.FileSystem;
	using ZenneNor.CyleVel.Core.Util.Login;
	using ZenneNor.CyleVel.i18n;
	using ZenneNor.CyleVel.IoC;
	using ZenneNor.CyleVel.UI.Theming;
	using ZenneNor.Public.Ajax;
	using ZenneNor.PublicUI.WPF.MVVM;
	using ZenneNor.PublicUI.WPF.MVVM.Wizard;

	/// <summary>
	/// The model of a wizard page to enter account details
	/// </summary>
	public class SetCredentialsPageViewModel : PageViewModel
	{
		/// <summary>
		/// The configuration
		/// </summary>
		private readonly IConfiguration config;

		/// <summary>
		/// The credential login tester
		/// </summary>
		private readonly CredentialLoginTester credentialLoginTester;
		private readonly ITranslationManager translationManager;

		/// <summary>
		/// The password.
		/// </summary>
		private string _password;

		private bool isEnabled = false;

		private bool isShowAdvancedOptionsEnabled;

		private string loginMessage;

		private Brush loginMessageColor;

		private Dictionary<string, NavigationParameter> navigationParameter;

		private ICommand nextCommand;

		private string password;

		private string server;

		private string username;

		private Visibility serverVisibility;

		public string ToString
		{
			get
			{
				return this.translationManager.Translate("Wizard_LoginPage_HeadlineNew2").ToString();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this page is enabled or not.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}

			set
			{
				this.isEnabled = value;
				this.OnPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the option can be shown or not.
		/// </summary>
		public bool IsShowAdvancedOptionsEnabled
		{
			get
			{
				return this.isShowAdvancedOptionsEnabled;
			}

			set
			{
				this.isShowAdvancedOptionsEnabled = value;
				this.OnPropertyChanged("IsShowAdvancedOptionsEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the login message.
		/// </summary>
		public string LoginMessage
		{
			get
			{
				return this.loginMessage;
			}

			set
			{
				this.loginMessage = value;
				this.OnPropertyChanged("LoginMessage");
			}
		}

		/// <summary>
		/// Gets or sets the color of the login message. (e. g. Error Color)
		/// </summary>
		public Brush LoginMessageColor
		{
			get
			{
				return this.loginMessageColor;
			}

			set
			{
				this.loginMessageColor = value;
				this.OnPropertyChanged("LoginMessageColor");
			}
		}

		/// <summary>
		/// Gets or sets the server.
		/// </summary>
		public string Server
		{
			get
			{
				return this.server;
			}

			set
			{
				this.server = value;
				this.OnPropertyChanged("Server");
			}
		}

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		public string Username
		{
			get
			{
				return this.username;
			}

			set
			{
				this.username = value;
				this.OnPropertyChanged("Username");
			}
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		public string Password
		{
			get
			{
				return this.password;
			}

			set
			{
				this.password = value;
				this.OnPropertyChanged("Password");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [server visibility].
		/// </summary>
		public Visibility ServerVisibility
		{
			get
			{
				return this.serverVisibility;
			}

			set
			{
				this.serverVisibility = value;
				this.OnPropertyChanged("ServerVisibility");
			}
		}

		/// <summary>
		/// A command which can be executed without any parameter
		/// </summary>
		public ICommand NextCommand
		{
			get
			{
				if (this.nextCommand == null)
				{
					this.nextCommand = new RelayCommand(
						x => this.NextInternal(),
						x => this.CanNextInternal());
				}

				return this.nextCommand;
			}
		}

		public string UsernameLabel
		{
			get
			{
				if (!this.config.RSWording)
				{
					return this.translationManager.Translate("Wizard_LoginPage_User").ToString();
				}

				return this.translationManager.Translate("Wizard_LoginPage_User_RS").ToString();
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetCredentialsPageViewModel"/> class.
		/// </summary>
		public SetCredentialsPageViewModel()
		{
			try
			{
				// only init if it isn't executed from an designer tool like blend or visual studio designer!
				if (this.IsRuntimeMode())
				{
					this.config = IocContainer.Get<IConfiguration>();
					this.translationManager = IocContainer.Get<TranslationManager>();
					this.credentialLoginTester = new CredentialLoginTester();
					this.IsEnabled = true;

					CyleVelConnectionSettings connectionSettings = this.config.DefaultConnectionSettings;

					// data binding for the server textbox
					this.Server = connectionSettings.ServerUrl;

					if (connectionSettings.ServerUrl != "https://")
					{
						this.Server = connectionSettings.ServerUrl;
					}

					var authenticationHandler = connectionSettings.AuthenticationHandler as CredentialAuthenticationHandler;

					if (authenticationHandler != null)
					{
						this.Username = authenticationHandler.Username;
					}
					else
					{
						throw new InvalidCastException(
							"The SetCredentialsPage needs to operator with a CredentialAuthenticationHandler, but it seems that the authentication handler is from a different type.");
					}

					if (this.config.ServerAddressChangeable)
					{
						this.ServerVisibility = Visibility.Visible;
					}
					else
					{
						this.ServerVisibility = Visibility.Collapsed;
						this.Server = this.config.HardcodedServerUrl;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				Logger.Verbose(e.StackTrace);
				throw;
			}
		}

		/// <summary>
		/// Gets the application name
		/// </summary>
		public string ApplicationName
		{
			get
			{
				return IocContainer.Get<IConfiguration>().ApplicationName;
			}
		}

		/// <summary>
		/// Gets the logo image source.
		/// </summary>
		public ImageSource LogoImageSource
		{
			get
			{
				return IocContainer.Get<IIconTheme>().WizardLogo;
			}
		}

		/// <summary>
		/// Gets or sets the default folder mapping.
		/// </summary>
		public FolderMapping FolderMapping { get; set; }

		/// <summary>
		/// Gets or sets the default folder mapping.
		/// </summary>
		public List<FolderMapping> AdditionalFolderMappings { get; set; }

		/// <summary>
		/// Called when the page is triggered
		/// </summary>
		/// <param name="navigationParameter">
		/// The navigation parameter.
		/// </param>
		/// <param name="direction">
		/// gets the navigation direction
		/// </param>
		protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
		{
			if (direction != NavigationDirection.Backward)
			{
				return;
			}

			this.navigationParameter = navigationParameter;

			ILoginManager loginManager = IocContainer.Get<ILoginManager>();
			IConnectionManager connectionManager = IocContainer.Get<IConnectionManager>();
			loginManager.Logout(connectionManager.GetExecutor(this.FolderMapping, true));
		}

		/// <summary>
		/// Called when the page is disabled
		/// </summary>
		/// <param name="navigationParameter">
		/// The navigation parameter.
		/// </param>
		protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
		{
		}

		#region Server/User/PW textboxes evaluation

		/// <summary>
		/// Determines if this page can navigate to the next page, so the NextCommand can be executed or not
		/// </summary>
		private bool CanNextInternal()
		{
			if (string.IsNullOrEmpty(this.server))
			{
				return false;
			}

			if (string.IsNullOrEmpty(this.username))
			{
				return false;
			}

			if (string.IsNullOrEmpty(this.password))
			{
				return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Navigates to the next page.
		/// </summary>
		private void NextInternal()
		{
			if (!this.Server.Contains("https://"))
			{
				if (MessageBox.Show(
					string.Format((string)this.translationManager.Translate("Wizard_Secure_Check"), Environment.NewLine),
					this.ApplicationName,
					MessageBoxButton.YesNo,
					MessageBoxImage.Warning,
					MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					this.Server = this.Server.Replace("http://", "https://");
				}
			}

			var config = IocContainer.Get<IConfiguration>();

			if (config.GetFolderMappings(false).Any(
				x => ((x.RemoteServer == Server) ||
				(x.RemoteServer == (Server.EndsWith("/") ? Server.Remove(Server.Length - 1) : Server + "/"))) &&
									((x.AuthenticationHandler as CredentialAuthenticationHandler).Username == this.Username) &&
									((x.AuthenticationHandler as CredentialAuthenticationHandler).Password == this.Password)))
			{
				MessageBox.Show
					(
						string.Format((string)IocContainer.Get<ITranslationManager>().Translate("Wizard_Same_Account"), Environment.NewLine),
						config.ApplicationName,
						MessageBoxButton.OK,
						MessageBoxImage.Warning
					);

				return;
			}

			// first test the login to the backend server
			this.TestLoginInternal(this.Server, this.Username, this.Password, this.LoginTestDone);
		}

		#region login

		/// <summary>
		/// Tests the login internally.
		/// </summary>
		/// <param name="serverURL">The server URL.</param>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		/// <param name="callback">The callback.</param>
		private void TestLoginInternal(string serverURL, string username, string password, AsyncCallback callback)
		{
			// disable all textboxes
			this.IsEnabled = false;
			this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("AlternateMainColorBrush");
			this.LoginMessage = (string)this.translationManager.Translate("Wizard_LoginPage_LoggingOn");

			Settings.ServerURL = serverURL;

			this.credentialLoginTester.BeginTest(serverURL, username, password, callback);
		}

		/// <summary>
		/// Tests if CyleVel is a available on the backend
		/// </summary>
		/// <param name="callback">The delegate called when the test is finished</param>
		private void TestCyleVelOnBackend(AsyncCallback callback)
		{
			// disable all textboxes
			this.IsEnabled = false;
			this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("AlternateMainColorBrush");
			this.LoginMessage = (string)this.translationManager.Translate("Wizard_LoginPage_CheckCyleVel", this.ApplicationName);

			AsyncronousCyleVelAvailability.BeginIsCyleVelAvailable(IocContainer.Get<ICyleVelAvailability>(), callback, this.FolderMapping);
		}

		/// <summary>
		/// Evaluates the login test.
		/// </summary>
		/// <param name="loginResult">The login result.</param>
		/// <returns>
		/// true or false
		/// </returns>
		private bool EvaluateLoginTest(LoginTestResult loginResult)
		{
			this.IsEnabled = true;

			if (!loginResult.Success)
			{
				this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("ErrorBrush");
				this.LoginMessage = loginResult.ErrorMessage;
				return false;
			}

			// build the model
			try
			{
				this.FolderMapping = new FolderMapping(
					this.Server,
					null, // no remote folder yet
					null, // no local folder yet
					null, // no destination folder yet
					new CredentialAuthenticationHandler(this.Server, this.Username, this.Password),
					false, //// false as default value
					int.MinValue, //// do not synchronize at all
					string.Empty,
					string.Empty);

				this.AdditionalFolderMappings = new List<FolderMapping>();

				IocContainer.Get<LoginManager>().Login(this.FolderMapping, loginResult.SessionId);
			}
			catch (Exception exception)
			{
				this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("ErrorBrush");
				this.LoginMessage = exception.Message;
				return false;
			}

			this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("AlternateMainColorBrush");
			this.LoginMessage = "Login successful";

			// all ok, we are success full logged in
			return true;
		}

		/// <summary>
		/// Called when the "Is CyleVel avaliable on the backend" test is done.
		/// </summary>
		/// <param name="result">The result.</param>
		private void CyleVelAvailabilityCheckDone(IAsyncResult result)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action<IAsyncResult>(this.CyleVelAvailabilityCheckDone), result);
				return;
			}

			bool available = AsyncronousCyleVelAvailability.EndIsCyleVelAvailable(IocContainer.Get<ICyleVelAvailability>(), result);
			this.IsEnabled = true;

			if (!available)
			{
				try
				{
					this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("ErrorBrush");
					this.LoginMessage = (string)this.translationManager.Translate("State_CyleVelNoAvailableOnBackend", this.ApplicationName);
				}
				catch (Exception e)
				{
					this.LoginMessageColor = (SolidColorBrush)Application.Current.FindResource("ErrorBrush");
					this.LoginMessage = e.Message;
				}
			}
			else
			{
				// all ok, we are success full logged in
				this.OnNextPage(new PageViewModelEventArgs
				{

					NavigationParameter = new Dictionary<string, NavigationParameter>
							{
								{
									"DefaultFolderMapping",
									new NavigationParameter()
									{
										Value = this.FolderMapping
									}
								},
								{
									"AdditionalFolderMappings",
									new NavigationParameter()
									{
										Value = this.AdditionalFolderMappings
									}
								}
							}
				});
				this.LoginMessage = string.Empty;
			}
		}

		/// <summary>
		/// Called when the login test is done.
		/// </summary>
		/// <param name="result">The result.</param>
		private void LoginTestDone(IAsyncResult result)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action<IAsyncResult>(this.LoginTestDone), result);
				return;
			}

			if (this.EvaluateLoginTest(this.credentialLoginTester.EndTest(result)))
			{
				this._password = this.Password;

				// store "FolderMapping" and "AdditionalFolderMappings" is done in CyleVelAvailabilityCheckDone
				this.TestCyleVelOnBackend(this.CyleVelAvailabilityCheckDone);
			}
		}

		#endregion
	}
}
