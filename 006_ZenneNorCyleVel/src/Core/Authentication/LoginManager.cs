/*
 * Logs accounts in and out of a remote server through per-account executors kept by the connection
 * manager. Login and LoginAsync reuse or create the account's executor, ask the account's
 * authentication handler for a session, store any non-empty result as the executor's session id,
 * and clear earlier login errors. Failures after the argument checks become recorded errors and a
 * false result instead of exceptions. IsLoggedIn reads that stored session id, TokenLogin builds a
 * browser link from a redirect raised by a token request, and Logout drops the executor whether or
 * not the server call succeeds.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;

namespace ZenneNor.CyleVel.Core.Authentication
{
    public class LoginManager : ILoginManager
    {
        private readonly IConfiguration _configuration;
        private readonly IConnectionManager _connectionManager;
        /// <summary>
        /// Resolved from the container when the object is built, not injected; the success path in
        /// Login resolves IErrorManager again rather than using this field.
        /// </summary>
        private readonly IErrorManager _errorManager = IocContainer.Get<IErrorManager>();

        public LoginManager(IConfiguration configuration, IConnectionManager connectionManager)
        {
            _configuration = configuration;
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// True only when an executor exists for the account and its settings hold a non-empty
        /// session id; a missing executor gives false rather than an exception.
        /// </summary>
        public bool IsLoggedIn(Account account)
        {
            Executor executor = _connectionManager.GetExecutor(account, false);
            return executor is not null && !string.IsNullOrEmpty(executor.Settings.SessionId);
        }

        public bool Login(Account account, string session = null)
        {
            // These checks sit outside the try, so their exceptions reach the caller, while every
            // later failure is caught and turned into a false result.
            if (account is null)
            {
                throw new ArgumentNullException("connectionSettings");
            }

            if (account.AuthenticationHandler is null)
            {
                throw new ArgumentNullException("folderMappings.AuthenticationHandler");
            }

            try
            {
                // The assembly is set before AssemblyVersion is read, so the version passed to the
                // handler comes from the executing assembly.
                AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
                var pluginVersion = AssemblyInfo.AssemblyVersion;
                var groupName = IocContainer.Get<IClientGroupName>().GetGroupName();

                // Reusing an existing executor keeps its settings, so the new session id replaces
                // the one that earlier requests used.
                Executor executor = (!_connectionManager.ExecutorExists(account))
                    ? _connectionManager.CreateConnectionForAccount(account)
                    : _connectionManager.GetExecutor(account, true);

                var secretOrSession = account.AuthenticationHandler.Authenticate(account, groupName, pluginVersion);
                // A null or empty result leaves any earlier session id in place, and the login
                // still counts as a success.
                if (!string.IsNullOrEmpty(secretOrSession))
                {
                    executor.Settings.SessionId = secretOrSession;
                }

                // Earlier LoginError entries for this account are cleared only on this success
                // path.
                IocContainer.Get<IErrorManager>().RemoveErrorsOfLoginForAccount(account, typeof(LoginError));
                return true;
            }
            catch (WebException webEx)
            {
                // Web failures may be recorded as an HTTP protocol error instead of a login error.
                CreateWebExceptionError(webEx, account);
                return false;
            }
            catch (Exception ex)
            {
                CreateLoginError(ex, account);
                return false;
            }
        }

        /// <summary>
        /// Mirrors Login step for step and only awaits AuthenticateAsync, so a change to one path
        /// should be made to the other too.
        /// </summary>
        public async Task<bool> LoginAsync(Account account, string session = null)
        {
            if (account is null)
            {
                throw new ArgumentNullException("connectionSettings");
            }

            if (account.AuthenticationHandler is null)
            {
                throw new ArgumentNullException("folderMappings.AuthenticationHandler");
            }

            try
            {
                AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
                var pluginVersion = AssemblyInfo.AssemblyVersion;
                var groupName = IocContainer.Get<IClientGroupName>().GetGroupName();
                Executor executor = !_connectionManager.ExecutorExists(account)
                    ? _connectionManager.CreateConnectionForAccount(account)
                    : _connectionManager.GetExecutor(account, true);

                var secretOrSession = await account.AuthenticationHandler.AuthenticateAsync(account, groupName, pluginVersion);
                if (!string.IsNullOrEmpty(secretOrSession))
                {
                    executor.Settings.SessionId = secretOrSession;
                }

                IocContainer.Get<IErrorManager>().RemoveErrorsOfLoginForAccount(account, typeof(LoginError));
                return true;
            }
            catch (WebException webEx)
            {
                CreateWebExceptionError(webEx, account);
                return false;
            }
            catch (Exception ex)
            {
                CreateLoginError(ex, account);
                return false;
            }
        }

        private void CreateLoginError(Exception e, Account account)
        {
            // Both flags are passed as true, then the message is logged.
            _errorManager.AddError(new LoginError(account, e), true, true);
            Logger.Error("Error while performing login: " + e.Message);
            Logger.Error(e.Message);
        }

        private void CreateWebExceptionError(Exception e, Account account)
        {
            AbstractSynchronizationError synchronizationError = null;
            if (e is WebException webException)
            {
                // An HTTP protocol error is built only when the exception carries an
                // HttpWebResponse and the account has at least one folder mapping, and it is tied
                // to the first mapping. A timeout with no response falls through to
                // CreateLoginError.
                if (webException.Response is HttpWebResponse && account.FolderMappings?.FirstOrDefault() != null)
                {
                    synchronizationError =
                        new HttpProtocolSynchronizationError(account.FolderMappings?.FirstOrDefault(), webException, @"\", string.Empty,
                            "client");
                }

                if (synchronizationError is not null)
                {
                    _errorManager.AddError(synchronizationError, true, true);
                    return;
                }
            }

            CreateLoginError(e, account);
        }

        public bool Login(Account[] accounts)
        {
            // ToList forces a login attempt for every account, because All alone would stop at the
            // first false; an empty array returns false.
            return accounts.Length != 0 && accounts.Select(s => Login(s, null)).ToList().All(r => r);
        }

        public bool LoginAll()
        {
            return Login(DirectoryManager.Instance.Accounts.ToArray());
        }

        /// <summary>
        /// Logs in and provides a link that can be used to enter the software via browser.
        /// </summary>
        public string TokenLogin(Account account)
        {
            // Stays null when no redirect exception is raised, and then the result is just the
            // remote server address.
            string redirectProtocolAndDomain = null;
            // The "N" format gives 32 hex digits with no hyphens, and the same value is sent in
            // the request and appended to the link.
            var clientToken = (Guid.NewGuid()).ToString("N");

            try
            {
                var executor = IocContainer.Get<IConnectionManager>().GetExecutor(account, true);
                var request = new TokenLoginRequest(executor.Settings, true, clientToken);
                // Only a redirect exception is caught here; any other failure propagates to the
                // caller.
                request.GetResponse(executor);
            }
            catch (OXRedirectWebException e)
            {
                redirectProtocolAndDomain = e.Location + "&clientToken=" + clientToken;
            }

            return account.RemoteServer + redirectProtocolAndDomain;
        }

        public void Logout(Executor executor)
        {
            try
            {
                var request = new LogoutRequest();
                request.GetResponse(executor);
                // The executor is removed on both paths, so a failed logout request still drops
                // the local connection.
                _connectionManager.RemoveExecutor(executor);
            }
            catch (Exception e)
            {
                Logger.Error("Error logging out: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                _connectionManager.RemoveExecutor(executor);
            }
        }

        public void Logout(Executor[] executors)
        {
            // Logout catches its own exceptions, so one failing executor does not stop the rest
            // from being logged out.
            foreach (var executor in executors)
            {
                Logout(executor);
            }
        }
    }
}
