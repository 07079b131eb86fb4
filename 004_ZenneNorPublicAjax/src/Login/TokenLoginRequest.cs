using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Login
{
    /// <summary>
    /// Logs a user in for the web interface with a pair of tokens: the client sends its part (the
    /// client token) with the credentials, and the server answers with a redirect to the web
    /// interface whose address carries the server's part. The caller reads that address from the
    /// <see cref="OXRedirectWebException"/> and appends "&amp;clientToken=" and its token.
    /// </summary>
    /// <remarks>
    /// Being a <see cref="LoginRequest"/>, it is sent without a session.
    /// </remarks>
    public class TokenLoginRequest : LoginRequest
    {
        private readonly bool autoLogin;
        private readonly string clientToken;

        /// <summary>
        /// A token login with the credentials of <see cref="ConnectionSettings.Default"/>.
        /// </summary>
        public TokenLoginRequest(bool autoLogin, string clientToken) : this(ConnectionSettings.Default, autoLogin, clientToken)
        {
        }

        /// <summary>
        /// A token login with the credentials and client name of the given settings.
        /// </summary>
        public TokenLoginRequest(ConnectionSettings settings, bool autoLogin, string clientToken) : base(settings)
        {
            this.autoLogin = autoLogin;
            this.clientToken = clientToken;
        }

        public override string RelativeURL
        {
            get { return "/ajax/login?action=tokenLogin"; }
        }

        /// <summary>
        /// The login's parameters, the auto-login flag and the client token.
        /// </summary>
        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> retval = base.PostParameters;
                retval.Add(new Parameter("autologin", autoLogin.ToString()));
                retval.Add(new Parameter("clientToken", clientToken));
                return retval;
            }
        }
    }
}
