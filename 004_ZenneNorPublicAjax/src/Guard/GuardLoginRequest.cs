/*
 * Authenticates the user's key password at the server's encryption service. The answer's auth
 * value is the token that later encrypt/decrypt actions send; for a wrong password the server
 * answers with the auth value "Bad Password" instead of an error.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Guard
{
    public class GuardLoginRequest : BaseRequest<GuardLoginResponse>
    {
        public string Password { get; set; }

        /// <summary>
        /// The language of the server's messages, e.g. "en-US".
        /// </summary>
        public string Language { get; set; }

        public GuardLoginRequest(string password, string language)
        {
            Password = password;
            Language = language;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/guard?action=login"; }
        }

        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("password", Password));
                if (!string.IsNullOrEmpty(Language))
                {
                    parameters.Add(new Parameter("lang", Language));
                }
                return parameters;
            }
        }
    }

    public class GuardLoginResponse : BaseResponse
    {
        /// <summary>
        /// The authentication token, or "Bad Password".
        /// </summary>
        [JsonName("auth")]
        public string Auth { get; set; }
    }
}
