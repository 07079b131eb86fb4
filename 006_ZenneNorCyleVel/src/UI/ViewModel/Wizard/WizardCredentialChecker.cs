/*
 * Checks a server URL and credentials in stages. It may switch an http URL to https after asking
 * the user. It then builds a throwaway Account with one folder mapping, rejects logins that match
 * an existing folder's account, probes the server's ajax version endpoint, runs a login test off
 * the calling thread, copies the user details onto the account, and finally asks whether the
 * backend feature is available. Each stage ends in a WizardCredentialCheckerResult that tells the
 * wizard whether the check succeeded, whether to navigate and to which page, and the error kind
 * and text. StartCheck sets the _account field and LoginTest reads it, so LoginTest only works
 * after StartCheck has created the account.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Login;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class WizardCredentialChecker
    {
        private readonly IConnectionManager _connectionManager;
        private readonly CredentialLoginTester _credentialLoginTester;
        private readonly FlowDirection.WizardWindow _fromPage;
        private readonly ITranslationManager _translationManager;
        private Account _account;
        /// <summary>
        /// Set by LoginTest, either to a newly created executor or to the one already registered
        /// for _account.
        /// </summary>
        private Public.Ajax.Executor _executor;

        public WizardCredentialChecker(FlowDirection.WizardWindow fromPage)
        {
            _fromPage = fromPage;
            _translationManager = IocContainer.Get<ITranslationManager>();
            _credentialLoginTester = new CredentialLoginTester();
            _connectionManager = IocContainer.Get<IConnectionManager>();
        }

        private string ApplicationName => IocContainer.Get<IConfiguration>().ApplicationNameInApp;

        /// <summary>
        /// Starts the various tests.
        /// </summary>
        public async Task<WizardCredentialCheckerResult> StartCheck(string serverUrl, string usernameOrEmail,
            string password)
        {
            try
            {
                if (!serverUrl.Contains("https://"))
                {
                    if (MessageBox.Show(string.Format(_translationManager.Translate("Wizard_Secure_Check").ToString(),
                            Environment.NewLine)
                        , ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) ==
                        MessageBoxResult.Yes)
                    {
                        serverUrl = serverUrl.Replace("http://", "https://");
                        CommunicationAggregator.BroadCast("changeHttp");
                    }
                }

                // Every call builds a fresh account with a new GUID id and a credential handler
                // that holds the entered URL, user and password.
                _account = new Account(Guid.NewGuid().ToString(), null, string.Empty, int.MinValue, false,
                    new CredentialAuthenticationHandler(serverUrl, usernameOrEmail, password), string.Empty, false,
                    serverUrl, string.Empty, false);

                // The mapping is tied to the new account only through _account.Id.
                var mapping = new FolderMapping(Guid.NewGuid().ToString(), null, null, string.Empty, _account.Id);

                _account.AddFolderMappings(mapping);

                if (DirectoryManager.Instance.Folders.Any(x =>
                    {
                        if (x.Account.RemoteServer.TrimEnd('/') == serverUrl.TrimEnd('/'))
                        {
                            if (x.Account.RemoteServer == serverUrl ||
                                x.Account.RemoteServer == (serverUrl.EndsWith("/") ? serverUrl.Remove(serverUrl.Length - 1) : serverUrl + "/"))
                            {
                                if ((x.Account.AuthenticationHandler as CredentialAuthenticationHandler)?.Username == usernameOrEmail)
                                {
                                    return (x.Account.AuthenticationHandler as CredentialAuthenticationHandler)
                                        ?.Password == password;
                                }
                            }
                        }

                        return false;
                    }))
                {
                    return new WizardCredentialCheckerResult(false, true, FlowDirection.WizardWindow.fdWelcomePage,
                        WizardCredentialCheckerErrors.SameAccount,
                        string.Format(IocContainer.Get<ITranslationManager>().Translate("Wizard_Same_Account").ToString(), Environment.NewLine), _account);
                }

                // The version probe runs before any login attempt. NoError false means the request
                // itself failed. Available false with NoError true means the server answered with
                // an empty body, or building the probe URL threw.
                var appSuiteCheckResult = await CheckAppsuite(_account);

                if (!appSuiteCheckResult.NoError)
                {
                    return new WizardCredentialCheckerResult(false, false, FlowDirection.WizardWindow.fdWelcomePage,
                        WizardCredentialCheckerErrors.Other, appSuiteCheckResult.ErrorMessage, _account);
                }

                if (!appSuiteCheckResult.Available)
                {
                    return new WizardCredentialCheckerResult(false, false, FlowDirection.WizardWindow.fdWelcomePage,
                        WizardCredentialCheckerErrors.AppsuiteMissing, null, _account);
                }

                var loginTestResult = await LoginTest(serverUrl, usernameOrEmail, password);

                // AccountExist is checked before Success, so an existing account is reported as
                // SameAccount even when the login also failed.
                if (loginTestResult.AccountExist)
                {
                    return new WizardCredentialCheckerResult(false, true, FlowDirection.WizardWindow.fdWelcomePage,
                        WizardCredentialCheckerErrors.SameAccount,
                        string.Format(IocContainer.Get<ITranslationManager>().Translate("Wizard_Same_Account").ToString(), Environment.NewLine), _account);
                }
                if (!loginTestResult.Success)
                {
                    // Multifactor and other login failures send the wizard back to the page the
                    // checker was created for, not to the welcome page.
                    if (loginTestResult.NeedsMultifactor)
                    {
                        return new WizardCredentialCheckerResult(false, true, _fromPage,
                            WizardCredentialCheckerErrors.NeedsMultifactor, null, _account);
                    }

                    return new WizardCredentialCheckerResult(false, true, _fromPage, WizardCredentialCheckerErrors.Other,
                        loginTestResult.ErrorMessage, _account);
                }

                // Copying the profile onto _account lets the caller take the user details from the
                // result's Account.
                _account.UserId = loginTestResult.UserId;
                _account.DisplayName = loginTestResult.DisplayName;
                _account.FirstName = loginTestResult.FirstName;
                _account.LastName = loginTestResult.LastName;
                _account.Email = loginTestResult.Email;

                var driveOnBackend = await CheckDriveOnBackend(_account);

                // This is the only path that returns NoError true. MoveToPage is false here.
                if (driveOnBackend)
                {
                    return new WizardCredentialCheckerResult(true, false, FlowDirection.WizardWindow.fdWelcomePage,
                        WizardCredentialCheckerErrors.Ok, null, _account);
                }

                return new WizardCredentialCheckerResult(false, true, _fromPage, WizardCredentialCheckerErrors.DriveMissing,
                    null, _account);
            }
            catch (Exception exception)
            {
                // Any exception becomes an Other result with its message. If the throw happens
                // before _account is assigned, the result carries the previous call's account, or
                // null on a fresh instance.
                Logger.Error("Error wizard credential checker: " + exception.Message);
                Logger.Verbose(exception.StackTrace);
                return new WizardCredentialCheckerResult(false, true, _fromPage, WizardCredentialCheckerErrors.Other,
                    exception.Message, _account);
            }
        }

        private async Task<LoginTestResult> LoginTest(string serverURL, string username, string password)
        {
            // Reuses the connection manager's executor for this account if one exists. Otherwise
            // it creates one and sets both timeouts to 100000 (100 s at the ms unit used elsewhere
            // here).
            if (!_connectionManager.ExecutorExists(_account))
            {
                _executor = _connectionManager.CreateConnectionForAccount(_account);
                _executor.Settings.Timeout = 100000;
                _executor.Settings.ReadWriteTimeout = 100000;
            }
            else
            {
                _executor = _connectionManager.GetExecutor(_account, true);
            }

            // The tester is synchronous, so Task.Run moves it to the thread pool. It gets the URL
            // and credentials directly, not from _account.
            return await Task.Run(() =>
                _credentialLoginTester.Test(serverURL, username, password, _executor));
        }

        private async Task<bool> CheckDriveOnBackend(Account account)
        {
            // Also run on the thread pool because IsCyleVelAvailable returns a plain bool.
            return await Task.Run(() =>
                IocContainer.Get<ICyleVelAvailability>().IsCyleVelAvailable(account));
        }

        private async Task<AppSuiteCheckResult> CheckAppsuite(Account account)
        {
            try
            {
                var serverUrl = account.RemoteServer.EndsWith("/")
                    ? account.RemoteServer + "ajax/version?action=version"
                    : account.RemoteServer + "/ajax/version?action=version";
                return await MakeAsyncRequest(serverUrl, "text/html");
            }
            catch (Exception e)
            {
                Logger.Error("Error checking if appsuite is running: " + e.Message);
                Logger.Verbose(e.StackTrace);
                return new AppSuiteCheckResult {Available = false, NoError = true, ErrorMessage = e.Message};
            }
        }

        /// <summary>
        /// Performs an async network request, using new await/async C# features, and checks
        /// whether the server returned a non-empty response.
        /// </summary>
        /// <param name="url">Request URL</param>
        /// <param name="contentType">Content type of the result, i.e., application/xml or text/html</param>
        /// <returns>Whether the server is available, and the error message if the request failed.</returns>
        public async Task<AppSuiteCheckResult> MakeAsyncRequest(string url, string contentType)
        {
            try
            {
                var request = (HttpWebRequest) WebRequest.Create(url);
                request.ContentType = contentType;
                request.Method = "GET";
                request.Timeout = 20000; // ms
                // A null Proxy bypasses the system proxy settings.
                request.Proxy = null;

                // Wraps the Begin/End pair into a Task so it can be awaited and raced against a
                // delay.
                var responseTask = Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse,
                    asyncResult => request.EndGetResponse(asyncResult), null);
                // HttpWebRequest.Timeout does not apply to BeginGetResponse, so a 20000 ms delay
                // race enforces it. Abort makes the pending response task fault.
                if (await Task.WhenAny(responseTask, Task.Delay(request.Timeout)) != responseTask)
                {
                    request.Abort();
                }

                // On a faulted response, t.Result throws an AggregateException inside the
                // continuation, and awaiting rethrows it. That is why the first catch is for
                // AggregateException and unwraps InnerException. Any non-empty body counts as
                // available.
                if (!String.IsNullOrEmpty(await responseTask.ContinueWith(t => ReadStreamFromResponse(t.Result))))
                {
                    return new AppSuiteCheckResult {Available = true, NoError = true, ErrorMessage = string.Empty};
                }

                return new AppSuiteCheckResult {Available = false, NoError = true, ErrorMessage = string.Empty};
            }
            catch (AggregateException e)
            {
                if (e.InnerException != null)
                {
                    Logger.Error("Error MakeAsyncRequest: " + e.InnerException.Message);
                    Logger.Verbose(e.StackTrace);
                    return new AppSuiteCheckResult
                        {Available = false, NoError = false, ErrorMessage = e.InnerException.Message};
                }
                // An AggregateException with no inner exception falls back to its own message.
                return new AppSuiteCheckResult {Available = false, NoError = false, ErrorMessage = e.Message};
            }
            catch (Exception e)
            {
                // Catches synchronous failures such as an invalid URI passed to WebRequest.Create.
                Logger.Error("Error MakeAsyncRequest: " + e.Message);
                Logger.Verbose(e.StackTrace);
                return new AppSuiteCheckResult {Available = false, NoError = false, ErrorMessage = e.Message};
            }
        }

        /// <summary>
        /// Reads the whole body as text. The using blocks dispose the reader and stream even if
        /// reading throws.
        /// </summary>
        private string ReadStreamFromResponse(WebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            using (var sr = new System.IO.StreamReader(responseStream))
            {
                return sr.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// NoError is true only on full success. MoveToPage tells the wizard whether to navigate to
    /// PageToMove. ErrorText is null for the Ok, AppsuiteMissing, NeedsMultifactor and DriveMissing
    /// results.
    /// </summary>
    public class WizardCredentialCheckerResult
    {
        public WizardCredentialCheckerResult(bool noError, bool moveToPage, FlowDirection.WizardWindow pageToMove,
            WizardCredentialCheckerErrors error, string errorText, Account account)
        {
            NoError = noError;
            MoveToPage = moveToPage;
            PageToMove = pageToMove;
            Error = error;
            ErrorText = errorText;
            Account = account;
        }

        public bool NoError { get; set; }
        public bool MoveToPage { get; set; }
        public FlowDirection.WizardWindow PageToMove { get; set; }
        public WizardCredentialCheckerErrors Error { get; set; }
        public string ErrorText { get; set; }
        public Account Account { get; set; }
    }

    /// <summary>
    /// Available means a non-empty body came back. NoError false means the request failed, with the
    /// exception message in ErrorMessage. On the non-failing paths ErrorMessage is empty, except
    /// when CheckAppsuite itself catches an exception.
    /// </summary>
    public class AppSuiteCheckResult
    {
        public bool Available { get; set; }
        public bool NoError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
