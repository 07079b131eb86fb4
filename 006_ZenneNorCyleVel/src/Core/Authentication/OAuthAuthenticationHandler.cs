/*
 * Holds an OAuth access token and secret for a service URL, all fixed at construction.
 * CanAuthenticate requires the URL, token and secret to be non-empty.
 */
using System;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Authentication
{
    public partial class OAuthAuthenticationHandler : AbstractAuthenticationHandler
    {
        private readonly string oAuthAccessToken;
        private readonly string oAuthSecret;

        #region Constructors

        /// <summary>
        /// Has three parameters, so the factory needs exactly three named pairs:
        /// authenticationServiceUrl, oAuthAccessToken and oAuthSecret.
        /// </summary>
        public OAuthAuthenticationHandler(string authenticationServiceUrl, string oAuthAccessToken,
                                          string oAuthSecret)
            : base(authenticationServiceUrl)
        {
            this.oAuthAccessToken = oAuthAccessToken;
            this.oAuthSecret = oAuthSecret;
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            // The token and secret are kept out of the string; only the URL is shown.
            return string.Format("OAuth-Login @{0}", AuthenticationServiceUrl);
        }

        #endregion

        #region IAuthenticationHandler Members

        public override bool CanAuthenticate()
        {
            return (!string.IsNullOrEmpty(AuthenticationServiceUrl) && !string.IsNullOrEmpty(oAuthSecret) &&
                    !string.IsNullOrEmpty(oAuthAccessToken));
        }

        #endregion
    }
}
