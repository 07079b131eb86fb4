using System;
using System.Reflection;

using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Core.Authentication
{
    public abstract class AbstractAuthenticationHandler
    {
        private readonly string authenticationServiceUrl;

        /// <summary>
        ///     Constructor to create an instance of a authenticationhandler
        /// </summary>
        /// <param name="authenticationServiceUrl">the url for the login-page (e.g. https://server.example/ajax) </param>
        protected AbstractAuthenticationHandler(string authenticationServiceUrl)
        {
            this.authenticationServiceUrl = authenticationServiceUrl;
        }

        [AutoConfigProperty(false)]
        public string AuthenticationServiceUrl
        {
            get { return authenticationServiceUrl; }
        }

        #region IAuthenticationHandler Members

        /// <summary>
        ///     Checks if every of the necessary authentication informations are given
        /// </summary>
        /// <returns></returns>
        public abstract bool CanAuthenticate();

        /// <summary>
        ///     Call this method to try a login at the given Url
        /// </summary>
        public abstract string Authenticate(Account account, string clientName, string clientVersion);

        public abstract Task<string> AuthenticateAsync(Account account, string clientName, string clientVersion);

        #endregion

        public static bool IsPropertyEncrpted(Type authentciationHandlerType, string propertyName)
        {
            var properties = authentciationHandlerType.GetProperties();
            foreach (var property in properties)
                if (property.Name.ToUpper() == propertyName.ToUpper())
                {
                    var configPropertyAttribute =
                        property.GetCustomAttribute<AutoConfigProperty>();
                    if (configPropertyAttribute != null)
                        if (configPropertyAttribute.Encrypt)
                            return true;
                }

            return false;
        }
    }
}
