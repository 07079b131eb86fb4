/*
 * Checks a user's credentials against a remote service and gathers profile details, reporting
 * every outcome as a LoginTestResult instead of throwing. Each test sets the proxy and logs in
 * with CustomLoginRequest to obtain a session. It then asks for the current user and that user's
 * names, and checks whether a configured account already has the same user id and server. The
 * executor overload of Test stops after login when multifactor is required and leaves the session
 * in the executor, so TestAfterMfa can finish the profile lookup with that same executor. The
 * Begin methods run these tests through delegate BeginInvoke and keep the delegate in a field,
 * which the matching End method reads.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZenneNor.CyleVel.Core.Util.Login
{
    public class CredentialLoginTester
    {
        /// <summary>
        /// Each field holds the delegate from the latest call to its Begin method. A new Begin of
        /// the same kind replaces it, so call the matching End with the IAsyncResult that Begin
        /// returned.
        /// </summary>
        Func<string, string, string, LoginTestResult> asyncTest;
        Func<string, string, string, Executor, LoginTestResult> asyncTestAfterMfa;
        Func<string, string, string, Executor, LoginTestResult> asyncTestExecutor;

        /// <summary>
        /// Runs the three-argument Test on a thread-pool thread. callback fires when it finishes,
        /// and EndTest returns its result.
        /// </summary>
        public IAsyncResult BeginTest(string serviveUrl, string username, string password, AsyncCallback callback)
        {
            asyncTest = new Func<string, string, string,
                LoginTestResult>(Test);

            return asyncTest.BeginInvoke(serviveUrl, username, password, callback, null);
        }

        /// <summary>
        /// Runs the executor overload of Test asynchronously. Collect its result with
        /// EndTestExecutor, not EndTest.
        /// </summary>
        public IAsyncResult BeginTest(string serviveUrl, string username, string password, Executor executor, AsyncCallback callback)
        {
            asyncTestExecutor = new Func<string, string, string, Executor,
                LoginTestResult>(Test);

            return asyncTestExecutor.BeginInvoke(serviveUrl, username, password, executor, callback, null);
        }

        /// <summary>
        /// Runs TestAfterMfa asynchronously. Pass the executor used by the earlier executor test,
        /// so the session it stored carries the login.
        /// </summary>
        public IAsyncResult BeginTestAfterMfa(string serviveUrl, string username, string password, Executor executor, AsyncCallback callback)
        {
            asyncTestAfterMfa = new Func<string, string, string, Executor,
                LoginTestResult>(TestAfterMfa);

            return asyncTestAfterMfa.BeginInvoke(serviveUrl, username, password, executor, callback, null);
        }

        public LoginTestResult EndTest(IAsyncResult asyncResult)
        {
            return asyncTest.EndInvoke(asyncResult);
        }

        public LoginTestResult EndTestAfterMfa(IAsyncResult asyncResult)
        {
            return asyncTestAfterMfa.EndInvoke(asyncResult);
        }

        public LoginTestResult EndTestExecutor(IAsyncResult asyncResult)
        {
            return asyncTestExecutor.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Builds its own Executor, so the session it obtains is only returned in the result and
        /// not kept for later calls.
        /// </summary>
        public LoginTestResult Test(string serviceUrl, string username, string password)
        {
            try
            {
                // Set before any request is made, so the current proxy configuration applies to
                // this test.
                Settings.Proxy = WebProxyFactory.GetProxy();

                CustomLoginRequest request = new CustomLoginRequest()
                {
                    Username = username,
                    Password = password
                };

                Executor execturor = new Executor(new ConnectionSettings(serviceUrl, username, password, 10000, 10000));

                LoginResponse response = request.GetResponse(execturor);
                
                // A missing session becomes an exception, so the general catch below reports
                // "Login failed" with Success false.
                if (response.Session == null)
                {
                    throw new Exception("Login failed");
                }

                // Int32.MinValue marks that no user id was read. It stays in the result when the
                // profile lookup fails.
                int userId = Int32.MinValue;

                string displayName = string.Empty, firstName = string.Empty, lastName = string.Empty, email = string.Empty;
                if (response != null && !response.HasErrors)
                {
                    // Stores the new session only when the executor has none, so later requests
                    // through this executor can use it.
                    if (execturor.Settings.SessionId == null)
                        execturor.Settings.SessionId = response.Session;

                    UserMeRequest meRequest = new UserMeRequest();

                    UserMeResponse meResponse = meRequest.GetResponse(execturor);
                    
                    if (meResponse != null && !meResponse.HasErrors)
                    {
                        // Data is cast to a dictionary. A missing key or a value of another type
                        // throws, and the general catch turns that into a failed result.
                        userId = (int)((Dictionary<string, object>)meResponse.Data)["user_id"];
                        displayName = (string)((Dictionary<string, object>)meResponse.Data)["display_name"];
                        email = (string)((Dictionary<string, object>)meResponse.Data)["email_address"];
                        UserGETRequest userRequest = new UserGETRequest(userId);

                        // First and last names come from a second request. If it fails they stay
                        // empty, but the test still succeeds.
                        UserGETResponse userResponse = userRequest.GetResponse(execturor);
                        
                        if (userResponse != null && !userResponse.HasErrors)
                        {
                            firstName = userResponse.Data.FirstName;
                            lastName = userResponse.Data.LastName;
                        }


                        IEnumerable<Account> accounts = IocContainer.Get<IConfiguration>().GetAllAccounts(false);

                        // Server URLs are compared after trimming trailing slashes, so "host/" and
                        // "host" count as the same server. Both user id and server must match.
                        bool accountExist = accounts.Any(a => a.UserId == userId && a.RemoteServer.TrimEnd('/') == serviceUrl.TrimEnd('/'));


                        return new LoginTestResult() { SessionId = response.Session, Success = true, ErrorMessage = null, AccountExist = accountExist, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
                    }
                }

                // Reached when the login or the me request reported errors. It is still Success
                // true with the session, but AccountExist is false and the profile fields keep
                // their defaults.
                return new LoginTestResult() { SessionId = response.Session, Success = true, ErrorMessage = null, AccountExist = false, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
            }
            catch (WebException we)
            {
                var result = new LoginTestResult() { Success = false };
                // A 503 is detected from the exception text under ProtocolError. It gets a
                // translated message and a toast notification.
                if (we.Status == WebExceptionStatus.ProtocolError && we.Message.Contains("503"))
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Service_Unavailable").ToString();
                    ShowNotification(result.ErrorMessage);
                    return result;
                }

                // A failed secure-channel negotiation gets a translated message but no toast.
                if (we.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_TLS_Version").ToString();
                    return result;
                }

                // Any other web error passes its raw message through and also shows a toast.
                result.ErrorMessage = we.Message;
                ShowNotification(result.ErrorMessage);
                return result;
            }
            catch (Exception e)
            {
                var result = new LoginTestResult() { Success = false };
                // Falls back to a fixed text, so this path never returns an empty ErrorMessage.
                if (string.IsNullOrEmpty(e.Message))
                {
                    result.ErrorMessage = "Unknown Error";
                }
                else
                {
                    result.ErrorMessage = e.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Skips the login request and relies on the session already held by executor. SessionId in
        /// the result is read from the executor, not from a login response.
        /// </summary>
        public LoginTestResult TestAfterMfa(string serviceUrl, string username, string password, Executor executor)
        {
            try
            {
                Settings.Proxy = WebProxyFactory.GetProxy();

                int userId = Int32.MinValue;

                UserMeRequest meRequest = new UserMeRequest();

                UserMeResponse meResponse = meRequest.GetResponse(executor);

                string displayName = string.Empty, firstName = string.Empty, lastName = string.Empty, email = string.Empty;
                if (meResponse != null && !meResponse.HasErrors)
                {
                    userId = (int)((Dictionary<string, object>)meResponse.Data)["user_id"];
                    displayName = (string)((Dictionary<string, object>)meResponse.Data)["display_name"];
                    email = (string)((Dictionary<string, object>)meResponse.Data)["email_address"];
                    UserGETRequest userRequest = new UserGETRequest(userId);

                    UserGETResponse userResponse = userRequest.GetResponse(executor);

                    if (userResponse != null && !userResponse.HasErrors)
                    {
                        firstName = userResponse.Data.FirstName;
                        lastName = userResponse.Data.LastName;
                    }


                    IEnumerable<Account> accounts = IocContainer.Get<IConfiguration>().GetAllAccounts(false);

                    bool accountExist = accounts.Any(a => a.UserId == userId && a.RemoteServer.TrimEnd('/') == serviceUrl.TrimEnd('/'));

                    return new LoginTestResult() { SessionId = executor.Settings.SessionId, Success = true, ErrorMessage = null, AccountExist = accountExist, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
                }

                return new LoginTestResult() { SessionId = executor.Settings.SessionId, Success = true, ErrorMessage = null, AccountExist = false, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
            }
            catch (WebException we)
            {
                var result = new LoginTestResult() { Success = false };
                if (we.Status == WebExceptionStatus.ProtocolError && we.Message.Contains("503"))
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Service_Unavailable").ToString();
                    ShowNotification(result.ErrorMessage);
                    return result;
                }

                if (we.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_TLS_Version").ToString();
                    return result;
                }

                result.ErrorMessage = we.Message;
                ShowNotification(result.ErrorMessage);
                return result;
            }
            catch (Exception e)
            {
                var result = new LoginTestResult() { Success = false };
                if (string.IsNullOrEmpty(e.Message))
                {
                    result.ErrorMessage = "Unknown Error";
                }
                else
                {
                    result.ErrorMessage = e.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike the three-argument Test, this works on a caller-supplied executor and leaves the
        /// session in it, which TestAfterMfa depends on.
        /// </summary>
        public LoginTestResult Test(string serviceUrl, string username, string password, Executor executor)
        {
            try
            {
                Settings.Proxy = WebProxyFactory.GetProxy();

                CustomLoginRequest request = new CustomLoginRequest()
                {
                    Username = username,
                    Password = password
                };

                // Credentials already on the executor win, and the arguments only fill empty ones.
                // The login request itself always posts the arguments.
                if (string.IsNullOrEmpty(executor.Settings.Username))
                {
                    executor.Settings.Username = username;
                }
                if (string.IsNullOrEmpty(executor.Settings.Password))
                {
                    executor.Settings.Password = password;
                }
                LoginResponse response = request.GetResponse(executor);

                if (response.Session == null)
                {
                    throw new Exception("Login failed");
                }

                // Stored before the multifactor check, so the session survives into the follow-up
                // TestAfterMfa call.
                if (executor.Settings.SessionId == null)
                    executor.Settings.SessionId = response.Session;

                // Returns without profile data. Success is false but ErrorMessage is null, so
                // callers must check NeedsMultifactor before treating this as a failure.
                if (response.RequiresMultifactor)
                {
                    return new LoginTestResult() { Success = false, NeedsMultifactor = true };
                }

                int userId = Int32.MinValue;

                string displayName = string.Empty, firstName = string.Empty, lastName = string.Empty, email = string.Empty;
                if (response != null && !response.HasErrors)
                {
                    UserMeRequest meRequest = new UserMeRequest();

                    UserMeResponse meResponse = meRequest.GetResponse(executor);
                    if (meResponse != null && !meResponse.HasErrors)
                    {
                        userId = (int)((Dictionary<string, object>)meResponse.Data)["user_id"];
                        displayName = (string)((Dictionary<string, object>)meResponse.Data)["display_name"];
                        email = (string)((Dictionary<string, object>)meResponse.Data)["email_address"];
                        UserGETRequest userRequest = new UserGETRequest(userId);

                        UserGETResponse userResponse = userRequest.GetResponse(executor);
                        
                        if (userResponse != null && !userResponse.HasErrors)
                        {
                            firstName = userResponse.Data.FirstName;
                            lastName = userResponse.Data.LastName;
                        }


                        IEnumerable<Account> accounts = IocContainer.Get<IConfiguration>().GetAllAccounts(false);

                        bool accountExist = accounts.Any(a => a.UserId == userId && a.RemoteServer.TrimEnd('/') == serviceUrl.TrimEnd('/'));

                        return new LoginTestResult() { SessionId = response.Session, Success = true, ErrorMessage = null, AccountExist = accountExist, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
                    }
                }

                return new LoginTestResult() { SessionId = response.Session, Success = true, ErrorMessage = null, AccountExist = false, UserId = userId, DisplayName = displayName, FirstName = firstName, LastName = lastName, Email = email };
            }
            catch (WebException we)
            {
                var result = new LoginTestResult() { Success = false };
                if (we.Status == WebExceptionStatus.ProtocolError && we.Message.Contains("503"))
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Service_Unavailable").ToString();
                    ShowNotification(result.ErrorMessage);
                    return result;
                }

                if (we.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    result.ErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_TLS_Version").ToString();
                    return result;
                }

                // In this overload, other web errors return their message without a toast, unlike
                // the other two tests.
                result.ErrorMessage = we.Message;
                return result;
            }
            catch (Exception e)
            {
                var result = new LoginTestResult() { Success = false };
                if (string.IsNullOrEmpty(e.Message))
                {
                    result.ErrorMessage = "Unknown Error";
                }
                else
                {
                    result.ErrorMessage = e.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Shows a toast titled with the configured application name and the theme's app image.
        /// </summary>
        private void ShowNotification(string message)
        {
            var config = IocContainer.Get<IConfiguration>();
            string name = config.ApplicationNameInApp;
            ToastNotification.Notify.ShowToastNotification(message, name, IocContainer.Get<IIconTheme>().AppImageString);
        }

        /// <summary>
        /// Adds to LoginRequest the credentials plus client group, version and language sent in the
        /// login POST.
        /// </summary>
        private class CustomLoginRequest : LoginRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }

            /// <summary>
            /// Rebuilt on every read, so client group, version and language reflect the settings at
            /// the time it is read.
            /// </summary>
            public override List<Parameter> PostParameters
            {
                get
                {
                    List<Parameter> postParameters = new List<Parameter>
                    {
                        new Parameter("name", Username),
                        new Parameter("password", Password)
                    };
                    string clientId = IocContainer.Get<IClientGroupName>().GetGroupName();
                    postParameters.Add(new Parameter("client", clientId));
                    Public.AssemblyInfo.Assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    string version = Public.AssemblyInfo.AssemblyVersion;
                    postParameters.Add(new Parameter("version", version));
                    // Sends the culture name of the translation manager's current language.
                    postParameters.Add(new Parameter("language", IocContainer.Get<ITranslationManager>().CurrentLanguage.TextInfo.CultureName));

                    return postParameters;
                }
            }

        }
    }

}
