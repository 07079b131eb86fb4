/*
 * Checks credentials by sending a login request whose post fields it builds itself. It reports
 * success with the returned session id, or failure with a message. Test can be called directly, or
 * through BeginTest and EndTest, which run it through a delegate's asynchronous invoke. Every
 * failure, thrown or not, ends in the same result shape.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;

namespace ZenneNor.CyleVel.Core.Util.Login
{
    public class LoginTester
    {
        /// <summary>
        /// Holds the delegate that EndTest needs to finish the call BeginTest started.
        /// </summary>
        Func<string, string, LoginTestResult> asyncTest;

        public IAsyncResult BeginTest(string username, string password, AsyncCallback callback)
        {
            asyncTest = Test;
            // No state object is passed, so a callback can tell calls apart only by their
            // IAsyncResult.
            return asyncTest.BeginInvoke(username, password, callback, null);
        }

        public LoginTestResult EndTest(IAsyncResult asyncResult)
        {
            return asyncTest.EndInvoke(asyncResult);
        }

        private class CustomLoginRequest : LoginRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }

            /// <summary>
            /// Sends the name, password, client group name and this assembly's version; the list is
            /// rebuilt on each read, so the group name and version are fetched every time.
            /// </summary>
            public override List<Parameter> PostParameters
            {
                get
                {
                    var list = new List<Parameter>();
                    list.Add(new Parameter("name", Username));
                    list.Add(new Parameter("password", Password));
                    
                    var clientGroupName = IocContainer.Get<IClientGroupName>().GetGroupName();
                    list.Add(new Parameter("client", clientGroupName));

                    AssemblyInfo.Assembly = Assembly.GetExecutingAssembly();
                    var version = AssemblyInfo.AssemblyVersion;
                    list.Add(new Parameter("version", version));

                    return list;
                }
            }
        }


        public LoginTestResult Test(string username, string password)
        {
            try
            {
                var request = new CustomLoginRequest
                {
                    Username = username,
                    Password = password
                };

                var response = request.GetResponse();

                // A response without a session counts as a failure and takes the same catch path
                // as a thrown error.
                if (response.Session == null)
                    throw new Exception("Login failed");

                return new LoginTestResult
                {
                    SessionId = response.Session,
                    Success = true,
                    ErrorMessage = null
                };
            }
            catch (Exception ex)
            {
                var result = new LoginTestResult();
                result.Success = false;

                // Guarantees a non-empty message: an exception with an empty message yields
                // "Unknown Error".
                if (string.IsNullOrEmpty(ex.Message))
                    result.ErrorMessage = "Unknown Error";
                else
                    result.ErrorMessage = ex.Message;

                return result;
            }
        }
    }
}
