/*
 * Manages the server session: logging in, producing a browser login URL and logging out. Login
 * fills the shared API settings with the server, credentials, client group name and this
 * assembly's version. It then either makes a login call or adopts a session id it was given. A
 * failure is recorded as a synchronization error and returned as false. Being logged in means the
 * settings hold a non-empty session id.
 */
using System;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;

namespace ZenneNor.CyleVel.Core.Login
{
    public class LoginManager : ILoginManager
    {
        private readonly IConfiguration configuration;

        public LoginManager(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public bool LoggedIn
        {
			get { return !string.IsNullOrEmpty(Settings.SessionId); }
        }

        public bool Login(string server, string username, string password, string session = null)
        {
            try
            {
                Logger.Info(string.Format("Login for {0}:***@{1}", username, server));
                
                Settings.ForceHTTP10 = true;

                AssemblyInfo.Assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var version = AssemblyInfo.AssemblyVersion;

                var clientGroupName = IocContainer.Get<IClientGroupName>().GetGroupName();

                Settings.Init(server, username, password, clientGroupName, version);

                // With a supplied session no login call is made, and the id is taken as is.
                if (String.IsNullOrEmpty(session))
                    HttpAPI.Login();
                else
                    Settings.SessionId = session;

                return true;
            }
            catch (Exception ex)
            {
                // Recorded with an empty directory and a null file name, so the error is tied to
                // no path; it is also stored persistently by default.
                var synchronizationError = CyleVelSynchronizationErrorFactory.Create(ex.Message ,string.Empty, null);
                IocContainer.Get<IErrorManager>().AddError(synchronizationError);
                Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The token-login request is answered with a redirect, surfacing as
        /// OXRedirectWebException, and its location plus the random client token is appended to the
        /// configured server. If no redirect comes, location stays null and the result is just the
        /// server string. Any other exception propagates to the caller.
        /// </summary>
        public string TokenLogin()
        {
            string location = null;
            var clientToken = Guid.NewGuid().ToString("N");

            try
            {
                var tokenLogin = new TokenLoginRequest(true, clientToken);
                tokenLogin.GetResponse();
            }
            catch (OXRedirectWebException redirectException)
            {
                location = redirectException.Location + "&clientToken=" + clientToken;
            }

            return configuration.Server + location;
        }

        public void Logout()
        {
            try
            {
                // A logout is sent only when a session id is present; errors are logged and
                // swallowed, so this method never throws.
                if (LoggedIn)
                {
                    var request = new LogoutRequest();
                    request.GetResponse();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
    }
}
