/*
 * Builds a POST form-login request whose body combines the stored account credentials with the
 * options given to the constructor. The constructor only saves the options. The parameter list is
 * rebuilt each time PostParameters is read.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Login
{
    public class LoginFormRequest : BaseRequest<LoginFormResponse>
    {
        private string client;
        private string version;
        private bool autoLogin;
        private string uiWebPath;

        public LoginFormRequest(string Client, string Version, bool AutoLogin, string UIWebPath)
        {
            client = Client;
            version = Version;
            autoLogin = AutoLogin;
            uiWebPath = UIWebPath;
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.Post;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return "/ajax/login?action=formlogin";
            }
        }

        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> retval = new List<Parameter>();

                // The login name and password come from the static Settings values when the list
                // is built, not when the request is constructed.
                retval.Add(new Parameter("login", Settings.Username));
                retval.Add(new Parameter("password", Settings.Password));
                // A new GUID is generated on every read of PostParameters, so two reads of the
                // same request send different authId values.
                retval.Add(new Parameter("authId", Guid.NewGuid().ToString()));

                // The optional client, version and uiWebPath values are left out when they are
                // null or empty, so the server sees no key at all rather than an empty one.
                if (!string.IsNullOrEmpty(client))
                {
                    retval.Add(new Parameter("client", client));
                }

                if (!string.IsNullOrEmpty(version))
                {
                    retval.Add(new Parameter("version", version));
                }

                // The autologin flag is always sent, using bool.ToString(), which yields "True" or
                // "False" with a capital letter.
                retval.Add(new Parameter("autologin", autoLogin.ToString()));

                if (!string.IsNullOrEmpty(uiWebPath))
                {
                    retval.Add(new Parameter("uiWebPath", uiWebPath));
                }

                return retval;
            }
        }
    }
}
