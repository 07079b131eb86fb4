using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Login
{
    /// <summary>
    /// The answer to a <see cref="LoginRequest"/>: the session (and random) of a form login, and
    /// whether the user still has to pass a second factor.
    /// </summary>
    public class LoginResponse : LoginFormResponse
    {
        /// <summary>
        /// True when the session is usable only after a multi-factor authentication.
        /// </summary>
        [JsonName("requires_multifactor")]
        public bool RequiresMultifactor
        {
            get;
            set;
        }
    }
}
