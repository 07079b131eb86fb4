/*
 * Logs in with a username and password and fills in missing profile data for the account.
 * Authenticate and AuthenticateAsync follow the same steps: take the executor the connection
 * manager holds for the account, copy the credentials into its settings, send a login request, and
 * on success store the returned session on the executor. When the account's profile is incomplete,
 * they ask for the current user, then ask for the user by id if a first or last name is still
 * empty, and save the account through IConfiguration. Profile failures are only logged and do not
 * change the result, and a failed login returns null. An executor matching the account must
 * already exist, because GetExecutor is called with its default of throwing.
 */
using System;
using System.Threading.Tasks;
using ZenneNor.CyleVel.Configuration;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using Ajax = ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.User;

namespace ZenneNor.CyleVel.Core.Authentication
{
    public class CredentialAuthenticationHandler : AbstractAuthenticationHandler
    {
        private string password;
        private string userName;

        /// <summary>
        /// Leaves both credentials null, so CanAuthenticate is false until Username and Password
        /// are set. This is the constructor the factory's single-URL shortcut reaches.
        /// </summary>
        public CredentialAuthenticationHandler(string authenticationServiceUrl)
            : base(authenticationServiceUrl)
        {
        }
        /// <summary>
        ///     Constructor for an authenticationhandler that uses a username and a password.
        /// </summary>
        /// <param name="authenticationServiceUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public CredentialAuthenticationHandler(string authenticationServiceUrl, string userName, string password)
            : base(authenticationServiceUrl)
        {
            this.userName = userName;
            this.password = password;
        }

        [AutoConfigProperty(false)]
        public string Username
        {
            get { return userName; }
            set { userName = value; }
        }

        [AutoConfigProperty(true)]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        #region Implementation of IAuthenticationHandler

        public override string ToString()
        {
            // Only the user name and service URL appear; the password is left out.
            return string.Format("{0}@{1}", userName, AuthenticationServiceUrl);
        }

        public override bool CanAuthenticate()
        {
            // The URL, user name and password must each be non-null and non-empty.
            return (!string.IsNullOrEmpty(AuthenticationServiceUrl) && !string.IsNullOrEmpty(userName) &&
                    !string.IsNullOrEmpty(password));
        }

        /// <summary>
        ///     Method to authenticate the User with the given username and password.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        /// <param name="clientVersion">The version of the client.</param>
        /// <returns>The session id of the new session.</returns>
        public override string Authenticate(Account account, string clientName, string clientVersion)
        {
            // Throws KeyNotFoundException when no executor matches the account's server and
            // credentials, because throwException defaults to true.
            var executor = IocContainer.Get<IConnectionManager>().GetExecutor(account);
            // Set credentials (till login is done since login may update them)
            executor.Settings.Username = userName;
            executor.Settings.Password = password;

            // The request carries its own connection settings with the service URL, credentials,
            // client name and version, separate from the executor's settings.
            var loginRequest = new LoginRequest(new Ajax.ConnectionSettings(AuthenticationServiceUrl, userName, password, clientName, clientVersion));
            var loginResponse = loginRequest.GetResponse(executor);
            
            // On a null response or one with errors, null is returned, and the executor keeps the
            // credentials but gets no new session id.
            if (loginResponse != null && !loginResponse.HasErrors)
            {
                // Set session id
                executor.Settings.SessionId = loginResponse.Session;

                // Try to get user id of the profile owner.
                if (account.UserId == int.MinValue || 
                    String.IsNullOrEmpty(account.DisplayName) || 
                    String.IsNullOrEmpty(account.FirstName) || 
                    String.IsNullOrEmpty(account.LastName) || 
                    String.IsNullOrEmpty(account.Email))
                {
                    // int.MinValue marks an unknown user id, and any empty name or email also
                    // triggers the lookup.
                    Logger.Verbose("User if of profile owner not known. Trying to get it.");
                    try
                    {
                        UserMeRequest userMeRequest = new UserMeRequest();
                        UserMeResponse userMeResponse = userMeRequest.GetResponse(executor);
                        if (userMeResponse != null && !userMeResponse.HasErrors)
                        {
                            // Data is cast straight to a dictionary and its values to int and
                            // string, so a missing key or a different type throws and the catch
                            // below logs it. Fields assigned before the throw stay changed on the
                            // account, but UpdateAccounts is not reached, so they are not saved.
                            // For example, if "email_address" is absent, UserId and DisplayName
                            // are updated in memory only.
                            account.UserId = (Int32)((Dictionary<String, Object>)userMeResponse.Data)["user_id"];
                            account.DisplayName = (String)((Dictionary<String, Object>)userMeResponse.Data)["display_name"];
                            account.Email = (String)((Dictionary<String, Object>)userMeResponse.Data)["email_address"];
                            if (string.IsNullOrEmpty(account.FirstName) || string.IsNullOrEmpty(account.LastName))
                            {
                                // This second request runs only when a first or last name is still
                                // empty, and it uses the user id just read.
                                var userGetRequest = new UserGETRequest(account.UserId);
                                var userGetResponse = userGetRequest.GetResponse(executor);
                                if (userGetResponse != null && !userGetResponse.HasErrors)
                                {
                                    account.FirstName = userGetResponse.Data.FirstName;
                                    account.LastName = userGetResponse.Data.LastName;
                                }
                            }
                            Logger.Verbose("User id of profile {0} is: \"{1}\"", account.Id, account.UserId);
                            // Save updated account
                            IocContainer.Get<IConfiguration>().UpdateAccounts(new[] {account});
                        }
                    }
                    catch (Exception e)
                    {
                        // The session from the successful login is still returned below.
                        Logger.Error("Error getting user id: {0}", e.Message);
                        Logger.Verbose(e.StackTrace);
                    }
                }
                return loginResponse.Session;
            }

            return null;
        }

        /// <summary>
        ///     Method to authenticate the User with the given username and password.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        /// <param name="clientVersion">The version of the client.</param>
        /// <returns>The session id of the new session.</returns>
        public override async System.Threading.Tasks.Task<string> AuthenticateAsync(Account account, string clientName, string clientVersion)
        {
            // Follows the same flow as Authenticate, but reads the credentials through the
            // properties, which return the same fields.
            var executor = IocContainer.Get<IConnectionManager>().GetExecutor(account);
            // Set credentials (till login is done since login may update them)
            executor.Settings.Username = Username;
            executor.Settings.Password = Password;

            var loginRequest = new LoginRequest(new Ajax.ConnectionSettings(AuthenticationServiceUrl, Username, Password, clientName, clientVersion));
            // Globals.ct is passed to every request. A cancellation during login is not caught
            // here and propagates, while one during the profile lookup is an Exception that is
            // caught and logged below.
            var loginResponse = await loginRequest.GetResponseAsync(executor, Globals.ct);

            if (loginResponse != null && !loginResponse.HasErrors)
            {
                // Set session id
                executor.Settings.SessionId = loginResponse.Session;

                // Try to get user id of the profile owner.
                if (account.UserId == int.MinValue ||
                    String.IsNullOrEmpty(account.DisplayName) ||
                    String.IsNullOrEmpty(account.FirstName) ||
                    String.IsNullOrEmpty(account.LastName) ||
                    String.IsNullOrEmpty(account.Email))
                {
                    Logger.Verbose("User if of profile owner not known. Trying to get it.");
                    try
                    {
                        UserMeRequest userMeRequest = new UserMeRequest();
                        UserMeResponse userMeResponse = await userMeRequest.GetResponseAsync(executor, Globals.ct);
                        if (userMeResponse != null && !userMeResponse.HasErrors)
                        {
                            account.UserId = (Int32)((Dictionary<String, Object>)userMeResponse.Data)["user_id"];
                            account.DisplayName = (String)((Dictionary<String, Object>)userMeResponse.Data)["display_name"];
                            account.Email = (String)((Dictionary<String, Object>)userMeResponse.Data)["email_address"];
                            if (string.IsNullOrEmpty(account.FirstName) || string.IsNullOrEmpty(account.LastName))
                            {
                                var userGetRequest = new UserGETRequest(account.UserId);
                                var userGetResponse = await userGetRequest.GetResponseAsync(executor, Globals.ct);
                                if (userGetResponse != null && !userGetResponse.HasErrors)
                                {
                                    account.FirstName = userGetResponse.Data.FirstName;
                                    account.LastName = userGetResponse.Data.LastName;
                                }
                            }
                            Logger.Verbose("User id of profile {0} is: \"{1}\"", account.Id, account.UserId);
                            // Save updated account
                            IocContainer.Get<IConfiguration>().UpdateAccounts(new[] { account });
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error getting user id: {0}", e.Message);
                        Logger.Verbose(e.StackTrace);
                    }
                }
                return loginResponse.Session;
            }

            return null;
        }

        #endregion
    }
}
