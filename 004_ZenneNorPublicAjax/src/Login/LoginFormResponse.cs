using System;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Login
{
    public class LoginFormResponse : BaseResponse
    {
        /// <summary>
        /// Reference to cookie: JSESSIONID=...
        /// </summary>
        [JsonName("session")]
        public string Session
        {
            get;
            set;
        }

        /// <summary>
        /// A random string used for session string generation.
        /// </summary>
        [JsonName("random")]
        public string Random
        {
            get;
            set;
        }
    }
}
