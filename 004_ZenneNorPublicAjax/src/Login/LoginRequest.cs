using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Login
{
    /// <summary>
    /// Logs a user in with name and password; the answer carries the new session.
    /// </summary>
    /// <remarks>
    /// The Executor sends no session with this request and logs in with it by itself when a
    /// request needs a session.
    /// </remarks>
    public class LoginRequest : BaseRequest<LoginResponse>
    {
        private readonly ConnectionSettings settings;

        /// <summary>
        /// A login with the credentials of <see cref="ConnectionSettings.Default"/>.
        /// </summary>
        public LoginRequest() : this(ConnectionSettings.Default)
        {
        }

        /// <summary>
        /// A login with the credentials and client name of the given settings.
        /// </summary>
        public LoginRequest(ConnectionSettings settings)
        {
            this.settings = settings;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/login?action=login"; }
        }

        /// <summary>
        /// The user's name and password, the client's name and version.
        /// </summary>
        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> retval = new List<Parameter>();
                retval.Add(new Parameter("name", settings.Username));
                retval.Add(new Parameter("password", settings.Password));

                if (!string.IsNullOrEmpty(settings.ClientName))
                {
                    retval.Add(new Parameter("client", settings.ClientName));
                }

                if (!string.IsNullOrEmpty(settings.ClientVersion))
                {
                    retval.Add(new Parameter("version", settings.ClientVersion));
                }

                return retval;
            }
        }
    }
}
