/*
 * Edits the proxy settings. It loads the host, port, authentication flag, user name and password
 * from the shared configuration into bindable properties. On OK it writes the edited values
 * straight into that configuration, checks that the host parses as an IP address or a URL, and
 * then probes the standard account's remote server through the proxy. If the host check or the
 * probe fails, the previous values are written back and the dialog stays open; only a passing
 * probe closes it with a true result. An overlay stays visible while the probe runs.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Threading.Tasks;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class ProxySettingsViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        #region Fields

        /// <summary>
        /// OK writes into this instance, and the restore step writes the saved values back into it.
        /// </summary>
        private readonly IConfiguration _config;
        private ICommand _cancelButtonCommand;
        private ICommand _okButtonCommand;
        private Visibility _overlayVisibility;
        private string _proxy;
        private bool _proxyAuthentication;
        private string _proxyPassword;
        private string _proxyPort;
        private string _proxyUsername;
        private readonly ITranslationManager _translationManager;

        #endregion Fields

        #region Constructor

        public ProxySettingsViewModel()
        {
            _config = IocContainer.Get<IConfiguration>();

            Proxy = _config.ProxyHost;
            // The port is held as text so that any user input can be bound; IsProxyPortValid
            // decides whether OK is allowed.
            ProxyPort = Convert.ToString(_config.ProxyPort);
            ProxyAuthentication = _config.ProxyAuthentication;
            ProxyUsername = _config.ProxyUserName;
            ProxyPassword = _config.ProxyPassword;

            _translationManager = IocContainer.Get<ITranslationManager>();
            OverlayVisibility = Visibility.Collapsed;
        }

        #endregion Constructor

        #region Property

        public string ProxyUsername
        {
            get => _proxyUsername;
            set
            {
                _proxyUsername = value;
                OnPropertyChanged("ProxyUsername");
            }
        }

        public string ProxyPassword
        {
            get => _proxyPassword;
            set
            {
                _proxyPassword = value;
                OnPropertyChanged("ProxyPassword");
            }
        }

        public System.Windows.Media.ImageSource IconLogo => IocContainer.Get<IIconTheme>().CyleVelLogo;
        public string ClientProductName => _config.ApplicationNameInApp;

        public ICommand OkButtonCommand
        {
            get
            {
                if (_okButtonCommand == null)
                {
                    _okButtonCommand = new RelayCommand(x => OkButtonCommandInternal(), x => CanOkButtonCommand());
                }
                return _okButtonCommand;
            }
        }

        public ICommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new RelayCommand(x => CancelButtonCommandInternal());
                }
                return _cancelButtonCommand;
            }
        }

        public string Proxy
        {
            get => _proxy;
            set
            {
                _proxy = value;
                OnPropertyChanged("Proxy");
            }
        }

        public string ProxyPort
        {
            get => _proxyPort;

            set
            {
                _proxyPort = value;
                OnPropertyChanged("ProxyPort");
            }
        }

        public bool ProxyAuthentication
        {
            get => _proxyAuthentication;
            set
            {
                _proxyAuthentication = value;
                OnPropertyChanged("ProxyAuthentication");
            }
        }

        public Visibility OverlayVisibility
        {
            get => _overlayVisibility;
            set
            {
                _overlayVisibility = value;
                OnPropertyChanged("OverlayVisibility");
            }
        }

        #endregion Property

        #region Event

        #endregion Event

        #region Evaluation

        /// <summary>
        /// OK is enabled only with a non-empty host and a port that parses to an integer in the
        /// range 0 to 65535. For example, "8080" passes, while "70000" and "abc" fail. The user
        /// name and password are not checked.
        /// </summary>
        private bool CanOkButtonCommand()
        {
            return !string.IsNullOrEmpty(Proxy) && !string.IsNullOrEmpty(ProxyPort) &&
                    IsProxyPortValid(ProxyPort);
        }

        /// <summary>
        /// int.TryParse rejects non-numeric text and values outside the int range. The bounds check
        /// that follows is inclusive at both ends.
        /// </summary>
        private bool IsProxyPortValid(string port)
        {
            if (!int.TryParse(port, out var portNumber))
            {
                return false;
            }
            if (portNumber >= 0 && portNumber <= 65535)
            {
                return true;
            }
            return false;
        }

        #endregion Evaluation

        #region Methode

        private void CancelButtonCommandInternal()
        {
            // This dialog supplies no folder mappings, so that field is null.
            OnRequestClosing(new DialogResultEventArgs
            {
                DialogResult = false,
                FolderMappings = null
            });
        }

        #endregion Methode

        #region InteractionerAction

        /// <summary>
        /// The previous values are captured in locals that the local function reads, so each
        /// failure path writes back exactly what was configured before this call.
        /// </summary>
        private async void OkButtonCommandInternal()
        {
            var previousHost = _config.ProxyHost;
            var previousPort = _config.ProxyPort;
            var previousAuthentication = _config.ProxyAuthentication;
            var previousUserName = _config.ProxyUserName;
            var previousPassword = _config.ProxyPassword;
            void RestoreConfig()
            {
                _config.ProxyHost = previousHost;
                _config.ProxyPort = previousPort;
                _config.ProxyAuthentication = previousAuthentication;
                _config.ProxyUserName = previousUserName;
                _config.ProxyPassword = previousPassword;
            }

            _config.ProxyHost = Proxy;
            // The command's CanExecute has already required a port that parses, so this conversion
            // succeeds when the method is reached through the command.
            _config.ProxyPort = Convert.ToInt32(ProxyPort);
            _config.ProxyAuthentication = ProxyAuthentication;
            _config.ProxyUserName = ProxyUsername;
            _config.ProxyPassword = ProxyPassword;

            // The host is accepted if it parses as an IP address or if Validator.UrlIsValid
            // accepts it. Otherwise a message is shown and the old values are restored without any
            // network call.
            var isValidIpAddress = IPAddress.TryParse(Proxy, out var ip);
            var isValidUrl = Validator.UrlIsValid(Proxy);

            if (!isValidIpAddress && !isValidUrl)
            {
                MessageBox.Show(_translationManager.Translate("Error_Proxy_InvalidUrl").ToString(),
                    IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                RestoreConfig();
                return;
            }
            
            // On success the overlay stays visible while the dialog closes. Each failure path
            // inside CheckProxyConnection collapses it, and it is collapsed again below.
            OverlayVisibility = Visibility.Visible;
            bool success = await CheckProxyConnection(_config.GetStandardAccount().RemoteServer);
            
            if (success)
            {
                OnRequestClosing(new DialogResultEventArgs
                {
                    DialogResult = true,
                    FolderMappings = null
                });
            }
            else
            {
                RestoreConfig();
                OverlayVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true for any HTTP response other than 407 and other than status codes of 500 or
        /// above. For example, a 404 returns true, a 407 shows the authentication message, and a
        /// 503 shows a message with the code. Every false path collapses the overlay and shows its
        /// own message.
        /// </summary>
        private async Task<bool> CheckProxyConnection(string server)
        {
            try
            {
                var webRequest = WebRequest.Create(new Uri(server)) as HttpWebRequest;
                webRequest.Method = "GET";
                webRequest.Proxy = WebProxyFactory.GetProxy();
                // Timeout does not apply to an HttpWebRequest started with GetResponseAsync, so
                // the race below enforces the 3000 ms limit.
                webRequest.Timeout = 3000;
                webRequest.ReadWriteTimeout = 3000;

                var responseTask = webRequest.GetResponseAsync();
                // If the delay finishes first, Abort makes the response task fail with a
                // WebException that has no response, and the outer catch handles it.
                if (await Task.WhenAny(responseTask, Task.Delay(webRequest.Timeout)) != responseTask)
                {
                    webRequest.Abort();
                }
                HttpWebResponse response;
                try
                {
                    response = await responseTask as HttpWebResponse;
                }
                catch (WebException wex) when (wex.Response is HttpWebResponse)
                {
                    // Error statuses such as 407 or 5xx arrive as a WebException that carries the
                    // response. This filter unwraps them so the switch can read the status;
                    // WebExceptions without a response fall through to the outer catch.
                    response = (HttpWebResponse)wex.Response;
                }
                using (var webResponse = response)
                {
                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            OverlayVisibility = Visibility.Collapsed;
                            MessageBox.Show(_translationManager.Translate("Error_Proxy_Authentication", Environment.NewLine).ToString(),
                                IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            return false;
                        default:
                            // Any status code of 500 or above counts as a failure.
                            if (Convert.ToInt32(webResponse.StatusCode) >= 500)
                            {
                                OverlayVisibility = Visibility.Collapsed;
                                MessageBox.Show(_translationManager.Translate("Error_Proxy_500", Convert.ToInt32(webResponse.StatusCode)).ToString(),
                                    IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (WebException ex)
            {
                // Reached for WebExceptions without an HTTP response, such as a refused connection
                // or the abort after the timeout. The message is shown and the error is logged.
                OverlayVisibility = Visibility.Collapsed;
                MessageBox.Show(_translationManager.Translate("Error_Proxy_Not_Reachable", ex.Message).ToString(),
                        IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                return false;
            }
            catch (Exception ex)
            {
                // Catches everything else, for example an invalid server string rejected by the
                // Uri constructor.
                OverlayVisibility = Visibility.Collapsed;
                MessageBox.Show(_translationManager.Translate("Error_Proxy_Unexpected", ex.Message).ToString(),
                        IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                return false;
            }
        }

        #endregion InteractionerAction
    }
}
