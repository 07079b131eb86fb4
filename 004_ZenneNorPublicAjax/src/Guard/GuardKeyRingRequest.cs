/*
 * Fetches the key ring the user stored at the server's encryption service. With a password the
 * server hands the ring out only when the password is the one stored with it; without one it only
 * tells whether a ring is stored. The answer's data is null when no ring is stored.
 */
using System.Collections.Generic;
using JsonFx.Json;
using ZenneNor.Public.Ajax.Guard.PGP.Keys;

namespace ZenneNor.Public.Ajax.Guard
{
    public class GuardKeyRingRequest : BaseRequest<GuardKeyRingResponse>
    {
        public string Password { get; set; }

        public GuardKeyRingRequest(string password)
        {
            Password = password;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/guard?action=getkeys"; }
        }

        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                if (Password != null)
                {
                    parameters.Add(new Parameter("password", Password));
                }
                return parameters;
            }
        }
    }

    public class GuardKeyRingResponse : BaseResponse
    {
        /// <summary>
        /// The stored key ring (its private ring only when the password matched), null when none
        /// is stored.
        /// </summary>
        [JsonName("data")]
        public GuardKeyRingData KeyRing { get; set; }
    }
}
