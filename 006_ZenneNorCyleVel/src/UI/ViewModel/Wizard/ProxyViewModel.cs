/*
 * Backs a wizard dialog for choosing the proxy mode and, in Application mode, the proxy host, port
 * and credentials. The constructor copies these values from the container's configuration into
 * bindable properties. Setting ProxyMode writes the mode straight back to the configuration, while
 * host, port and credentials are stored only when OK runs in Application mode. Cancel restores the
 * mode read at construction. Both commands raise the closing request, and OK also broadcasts a
 * message first.
 */
using ZenneNor.CyleVel.Configuration;
using System.Windows.Input;
using ZenneNor.CyleVel.UI.Theming;


namespace ZenneNor.CyleVel.UI.ViewModel.Wizard {
using System;
using System.Windows;
using System.Windows.Interop;

    using ZenneNor.CyleVel.IoC;
    using ZenneNor.PublicUI.WPF.MVVM;

using System.Windows.Media;

    internal class ProxyViewModel : ViewModel {
        public ProxyViewModel() {
            _config = IocContainer.Get<global::ZenneNor.CyleVel.Configuration.IConfiguration>();
            // The starting mode is kept so Cancel can undo the setter's immediate write. The
            // setter runs before Proxy and ProxyPortString are filled, so in Application mode the
            // first ProxyInfo shows "-" for both.
            ProxyMode = _previousProxyMode = _config.ProxyMode;

            Proxy = _config.ProxyHost;
            // An integer port such as 8080 becomes "8080" for the text binding.
            ProxyPortString = Convert.ToString(_config.ProxyPort);

            ProxyAuthentication = _config.ProxyAuthentication;
            ProxyUsername = _config.ProxyUserName;
            ProxyPassword = _config.ProxyPassword;
        }

        public ProxyMode ProxyMode {
            get { return _proxyMode; }
            set {
                _proxyMode = value;
                OnPropertyChanged("ProxyMode");
                OnPropertyChanged("IsCustomProxyConfigEnabled");
                OnPropertyChanged("ProxyVisibility");

                // The configuration changes as soon as the mode changes, not on OK, which is why
                // Cancel must restore _previousProxyMode.
                _config.ProxyMode = _proxyMode;
                if (_proxyMode != ProxyMode.Application)
                    return;

                // Empty fields display as "-". For example, host "proxy" with an empty port gives
                // "Proxy: proxy     Port: -".
                var proxyText = string.IsNullOrEmpty(Proxy) ? "-" : Proxy;
                var proxyPortText = string.IsNullOrEmpty(ProxyPortString) ? "-" : ProxyPortString;

                ProxyInfo = string.Format("Proxy: {0}     Port: {1}", proxyText, proxyPortText);

                // This happens only in Application mode. Clearing the cache makes the next read of
                // OkButtonCommand build a new RelayCommand.
                _okButtonCommand = null;
            }
        }

        public string ProxyInfo
        {
            get { return _proxyInfo; }
            set {
                _proxyInfo = value;
                OnPropertyChanged("ProxyInfo");
            }
        }

        
        public ImageSource IconLogo
        {
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }



        public string ClientProductName { get { return _config.ApplicationNameInApp; } }


        /// <summary>
        /// The proxy fields collapse in every mode except Application. The ProxyMode setter raises
        /// this property's change notification.
        /// </summary>
        public Visibility ProxyVisibility {
            get {
                if (ProxyMode != ProxyMode.Application)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string ProxyUsername {
            get { return _proxyUsername; }
            set {
                _proxyUsername = value;
                OnPropertyChanged("ProxyUsername");
            }
        }

        public string ProxyPassword {
            get { return _proxyPassword; }
            set {
                _proxyPassword = value;
                OnPropertyChanged("ProxyPassword");
            }
        }

        public ICommand OkButtonCommand {
            get {
                // The command is created lazily and cached. Whether it is enabled comes from
                // CanOkButtonCommand.
                return _okButtonCommand ?? (_okButtonCommand = new RelayCommand((x) => OkButtonCommandInternal(), (x) => CanOkButtonCommand()));
            }
        }

        public ICommand CancelButtonCommand {
            get {
                return _cancelButtonCommand ?? (_cancelButtonCommand = new RelayCommand(x => CancelButtonCommandInternal()));
            }
        }

        public string Proxy {
            get { return _proxy; }
            set {
                _proxy = value;
                OnPropertyChanged("Proxy");
            }
        }

        public string ProxyPortString {
            get { return _proxyPortString; }
            set {
                _proxyPortString = value;
                OnPropertyChanged("ProxyPortString");
            }
        }

        public bool ProxyAuthentication {
            get { return _proxyAuthentication; }
            set {
                _proxyAuthentication = value;
                OnPropertyChanged("ProxyAuthentication");
            }
        }

        private bool CanOkButtonCommand()
        {

                // Any non-Application mode enables OK whatever the fields hold. Application mode
                // needs a non-empty host and a port parsing to 0–65535, so "70000" or "abc"
                // disables OK.
                return (!String.IsNullOrEmpty(Proxy) && !String.IsNullOrEmpty(ProxyPortString) && IsProxyPortValid(ProxyPortString)) || ProxyMode != ProxyMode.Application;


        }

        /// <summary>
        /// Accepts integers from 0 to 65535 inclusive. Non-numeric or negative text returns false.
        /// </summary>
        private Boolean IsProxyPortValid(string port) {
            int portNumber;
            if (!int.TryParse(port, out portNumber))
                return false;
            if (portNumber < 0)
                return false;
            return portNumber <= 65535;
        }

        private void CancelButtonCommandInternal() {
            // Only the mode needs reverting, because host, port and credentials are written solely
            // by OK.
            _config.ProxyMode = _previousProxyMode;
            OnRequestClosing(new DialogResultEventArgs());
        }

        private void OkButtonCommandInternal() {
            if (ProxyMode == ProxyMode.Application) {
                _config.ProxyHost = Proxy;
                // The enabled check admits only an integer string from 0 to 65535 here, so the
                // conversion succeeds.
                _config.ProxyPort = Convert.ToInt32(ProxyPortString);

                _config.ProxyAuthentication = ProxyAuthentication;
                _config.ProxyUserName = ProxyUsername;
                _config.ProxyPassword = ProxyPassword;
            }
            // The broadcast is sent in every mode, after any configuration writes and before the
            // dialog closes.
            CommunicationAggregator.BroadCast("updatePreferencesProxyMode");

            OnRequestClosing(new DialogResultEventArgs());
        }

        private readonly IConfiguration _config;
        private ICommand _cancelButtonCommand;
        private ICommand _okButtonCommand;
        private string _proxy;
        private ProxyMode _previousProxyMode;
        private bool _proxyAuthentication;
        private string _proxyPassword;
        private string _proxyPortString;
        private string _proxyUsername;
        private ProxyMode _proxyMode;
        private string _proxyInfo;
    }
}
