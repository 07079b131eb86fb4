/*
 * Runs a multi-factor sign-in dialog. On construction it loads the account's authentication
 * devices through an executor obtained for that account, keeps only the TOTP devices, preselects
 * the first one and waits for a security code. The OK command sends the selected device and the
 * code to finish authentication. After the account-only constructor, success closes the dialog at
 * once; after the four-argument constructor, a credential login test runs and its callback copies
 * the user's profile onto the account before closing. Device-loading failures go to
 * ErrorDialogMessage, which RetryCommand clears before reloading, while code failures go to
 * ErrorMessage.
 */
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Login;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Common;
using ZenneNor.Public.Ajax.MultiFactor;
using ZenneNor.PublicUI.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class MultiFactorViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        #region Fields

        private static string ApplicationName => IocContainer.Get<IConfiguration>().ApplicationNameInApp;
        /// <summary>
        /// Set to true only by the account-only constructor. When true, a successful code check
        /// closes the dialog without a login test, and the server, user name and password fields
        /// stay null.
        /// </summary>
        private readonly Boolean _ignoreAccountSetting;
        /// <summary>
        /// BeginTestAfterMfa and EndTestAfterMfa are called on this same instance, so the start and
        /// the end of one test pair up here.
        /// </summary>
        private readonly CredentialLoginTester _credentialLoginTester = new CredentialLoginTester();
        private ICommand _okCommand;
        private ICommand _cancelCommand;
        private ICommand _retryCommand;
        private ICommand _abortCommand;
        private ICommand _showHelpCommand;
        /// <summary>
        /// Created only after the code check succeeds on the four-argument path, and kept so that
        /// LoginTestDone can attach it to the account.
        /// </summary>
        private CredentialAuthenticationHandler _credentialAuthenticationHandler;

        private readonly ITranslationManager _translationManager = IocContainer.Get<ITranslationManager>();

        private List<MultiFactorDevice> _multiFactorDevices;
        /// <summary>
        /// The same executor instance serves the device request, the finish request and the login
        /// test.
        /// </summary>
        private readonly Executor _executor;
        private string _errorMessage;
        private string _errorDialogMessage;
        private bool _focusTextfield;
        private readonly string _password;
        private bool _loadingSpinnerIsVisible;
        private string _securityCode;
        private readonly string _server;
        private readonly string _userName;
        public readonly ZenneNor.CyleVel.Core.FileSystem.Account Account;
        private MultiFactorDevice _selectedDevice;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The device list stays null until loading finishes. While it is null, IsTextFieldEnabled
        /// and ShowComboBox both compare null against a number and yield false.
        /// </summary>
        public MultiFactorViewModel(Account account)
        {
            _ignoreAccountSetting = true;
            Account = account;
            _executor = IocContainer.Get<IConnectionManager>().GetExecutor(account, true);
            GetAuthenticationDevices();
        }

        /// <summary>
        /// The device list starts empty rather than null. The password is written onto the
        /// executor's settings when it differs, so the executor carries the password passed in here
        /// before any request is made.
        /// </summary>
        public MultiFactorViewModel(string username, string password, string serverUrl, Account account)
        {
            _multiFactorDevices = new List<MultiFactorDevice>();
            _server = serverUrl;
            _userName = username;
            _password = password;
            Account = account;
            _executor = IocContainer.Get<IConnectionManager>().GetExecutor(account, true);
            if (_executor.Settings.Password != _password)
            {
                _executor.Settings.Password = _password;
            }
            GetAuthenticationDevices();
        }

        #endregion Constructor

        #region Property

        public Visibility ErrorMessageVisibility
        {
            get
            {
                if (!String.IsNullOrEmpty(ErrorMessage))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public bool ErrorDialogVisibility => String.IsNullOrEmpty(ErrorDialogMessage);

        /// <summary>
        /// The translated title takes the account's user name as its argument.
        /// </summary>
        public string UserDescription => _translationManager.Translate("MFA_User_Title", Account.UserName).ToString();

        /// <summary>
        /// Stays false until at least one TOTP device has been loaded; a null list also yields
        /// false through the null-conditional comparison.
        /// </summary>
        public Boolean IsTextFieldEnabled => MultiFactorDeviceList?.Count > 0;

        public String ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("ErrorMessageVisibility");
            }
        }

        public String ErrorDialogMessage
        {
            get => _errorDialogMessage;
            private set
            {
                _errorDialogMessage = value;
                OnPropertyChanged("ErrorDialogMessage");
                OnPropertyChanged("ErrorDialogVisibility");
            }
        }

        public bool FocusTextfield
        {
            get => _focusTextfield;
            private set
            {
                _focusTextfield = value;
                OnPropertyChanged("FocusTextfield");
            }
        }

        public String SecurityCode
        {
            get => _securityCode;
            set
            {
                _securityCode = value;
                OnPropertyChanged("SecurityCode");
            }
        }

        public MultiFactorDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }
        /// <summary>
        /// The setter also raises ShowComboBox and IsTextFieldEnabled, because both are computed
        /// from this list's count.
        /// </summary>
        public List<MultiFactorDevice> MultiFactorDeviceList
        {
            get => _multiFactorDevices;
            private set
            {
                _multiFactorDevices = value;
                OnPropertyChanged("MultiFactorDeviceList");
                OnPropertyChanged("ShowComboBox");
                OnPropertyChanged("IsTextFieldEnabled");
            }
        }

        public bool LoadingSpinnerIsVisible
        {
            get => _loadingSpinnerIsVisible;
            private set
            {
                _loadingSpinnerIsVisible = value;
                OnPropertyChanged("LoadingSpinnerIsVisible");
            }
        }

        /// <summary>
        /// The command is created on first access and cached. It can execute only while
        /// CanOkInternal sees a non-empty security code.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(x => OkCommandInternal(), x => CanOkInternal()));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(x => CancelCommandInternal()));

        public ICommand RetryCommand => _retryCommand ?? (_retryCommand = new RelayCommand(x => RetryCommandInternal()));

        public ICommand AbortCommand => _abortCommand ?? (_abortCommand = new RelayCommand(x => AbortCommandInternal()));

        public ICommand ShowHelpCommand => _showHelpCommand ?? (_showHelpCommand = new RelayCommand(x => ShowHelpCommandInternal()));

        /// <summary>
        /// A device picker is needed only when more than one TOTP device remains. With a single
        /// device it is already preselected, so this yields false.
        /// </summary>
        public Boolean ShowComboBox => MultiFactorDeviceList?.Count > 1;

        #endregion Property

        #region Event

        #endregion Event

        #region Evaluation

        private bool CanOkInternal()
        {
            return !String.IsNullOrEmpty(SecurityCode);
        }

        #endregion Evaluation

        #region Methode

        private void RetryCommandInternal()
        {
            ErrorDialogMessage = string.Empty;
            GetAuthenticationDevices();
        }

        private void AbortCommandInternal()
        {
            OnRequestClosing(new DialogResultEventArgs
            {
                DialogResult = false
            });
        }

        /// <summary>
        /// Waits for the finish response and then takes one of three paths: close the dialog, start
        /// the login test, or show the error. The spinner stays on while the login test runs, and
        /// LoginTestDone hides it.
        /// </summary>
        private void OkCommandInternal()
        {
            ErrorMessage = string.Empty;
            LoadingSpinnerIsVisible = true;
            try
            {
                var request = new MultiFactorFinishAuthenticationRequest(SelectedDevice.Id, SelectedDevice.ProviderName, SecurityCode);
                MultiFactorFinishAuthenticationResponse response = request.GetResponse(_executor);
                // Both conditions must hold: the response carries no errors and its HTTP status is
                // 200.
                if (!response.HasErrors && (response.Status == HttpStatusCode.OK))
                {
                    // Falls diese Methode vom Account-Manager aufgerufen wurde, muss ein Accout-Login nicht mehr geprüft werden.
                    if (_ignoreAccountSetting)
                    {
                        LoadingSpinnerIsVisible = false;
                        OnRequestClosing(new DialogResultEventArgs
                        {
                            DialogResult = true
                        });
                        return;
                    }

                    // Built from the credentials given to the four-argument constructor.
                    _credentialAuthenticationHandler = new CredentialAuthenticationHandler(_server, _userName, _password);
                    TestLoginInternal(LoginTestDone);
                    // Returns with the spinner still showing; the test callback ends the wait.
                    return;
                }

                LoadingSpinnerIsVisible = false;
                ErrorMessage = response.GetErrorMessage();
            }
            catch (OXException e)
            {
                // Only OXException is caught here. Its message appears next to the text field, and
                // focus returns to the field so the code can be typed again.
                LoadingSpinnerIsVisible = false;
                FocusTextfield = true;
                ErrorMessage = e.Message;
            }
        }

        /// <summary>
        /// Called from both constructors and from Retry. Because the method is async void, the
        /// caller continues at the first await, and failures are reported only through
        /// ErrorDialogMessage.
        /// </summary>
        private async void GetAuthenticationDevices()
        {
            ErrorDialogMessage = string.Empty;
            LoadingSpinnerIsVisible = true;

            // Awaiting the delay hands control back before the request, so a constructor returns
            // while the spinner is already set to visible.
            await Task.Delay(TimeSpan.FromSeconds(1));

            var request = new MultiFactorDevicesRequest();
            MultiFactorDevicesResponse response;
            try
            {
                // Any exception raised by the device request is shown in the error dialog message,
                // and the method stops there.
                response = request.GetResponse(_executor);
            }
            catch (Exception e)
            {
                LoadingSpinnerIsVisible = false;
                ErrorDialogMessage = e.Message;
                return;
            }
            LoadingSpinnerIsVisible = false;
            if (!response.HasErrors)
            {
                // Only devices whose ProviderName equals "TOTP" are kept. For example, one TOTP
                // device plus one of another provider leaves a list of one, which is then
                // preselected without a picker.
                MultiFactorDeviceList = response.Data.FindAll(x => x.ProviderName == "TOTP");
                // The unfiltered count separates "no devices at all" from "devices exist but none
                // are supported".
                if (response.Data.Count == 0)
                {
                    ErrorDialogMessage = _translationManager.Translate("MFA_Empty_AuthList_Error").ToString();
                }
                else if (MultiFactorDeviceList.Count == 0)
                {
                    ErrorDialogMessage = _translationManager.Translate("MFA_Unsupported_Auth_Error").ToString();
                }
                else
                {
                    LoadingSpinnerIsVisible = false;
                    SelectedDevice = MultiFactorDeviceList[0];
                    FocusTextfield = true;
                }
                return;
            }

            ErrorDialogMessage = response.GetErrorMessage();
        }

        /// <summary>
        /// The logging-on text fills the ErrorMessage slot while the test runs. The test goes
        /// through the same executor used for the MFA requests, and the callback may arrive on
        /// another thread.
        /// </summary>
        private void TestLoginInternal(AsyncCallback callback)
        {
            ErrorMessage = _translationManager.Translate("Wizard_LoginPage_LoggingOn").ToString();
            _credentialLoginTester.BeginTestAfterMfa(_credentialAuthenticationHandler.AuthenticationServiceUrl, _credentialAuthenticationHandler.Username, _credentialAuthenticationHandler.Password, _executor, callback);
        }

        #endregion Methode

        #region InteractionerAction

        private void ShowHelpCommandInternal()
        {
            // The translated help text receives the application name, and then string.Format is
            // applied with Environment.NewLine as its only argument.
            MessageBox.Show(string.Format(_translationManager.Translate("MFA_Help_Description", ApplicationName).ToString(), Environment.NewLine), _translationManager.Translate("MFA_Help_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion InteractionerAction

        #region Callback

        /// <summary>
        /// If this is not running on the dispatcher thread, it re-invokes itself there
        /// synchronously, so the body below always runs on the dispatcher thread.
        /// </summary>
        private void LoginTestDone(IAsyncResult result)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<IAsyncResult>(LoginTestDone), result);
                return;
            }
            LoginTestResult loginResult = _credentialLoginTester.EndTestAfterMfa(result);
            LoadingSpinnerIsVisible = false;
            if (loginResult.Success)
            {
                Logger.Verbose("MultiFactor login test was successful.");

                // The profile fields and the handler are set before closing, so the caller
                // receives a filled account on a true result.
                Account.UserId = loginResult.UserId;
                Account.DisplayName = loginResult.DisplayName;
                Account.FirstName = loginResult.FirstName;
                Account.LastName = loginResult.LastName;
                Account.Email = loginResult.Email;
                Account.AuthenticationHandler = _credentialAuthenticationHandler;

                OnRequestClosing(new DialogResultEventArgs { DialogResult = true });
            }
            else
            {
                // A failure leaves the dialog open and replaces the logging-on text with the
                // test's error.
                ErrorMessage = loginResult.ErrorMessage;
            }
        }



        #endregion Callback

        /// <summary>
        /// Closes with a false result, the same as the abort command.
        /// </summary>
        private void CancelCommandInternal()
        {
            OnRequestClosing(new DialogResultEventArgs
            {
                DialogResult = false
            });
        }
    }
}
