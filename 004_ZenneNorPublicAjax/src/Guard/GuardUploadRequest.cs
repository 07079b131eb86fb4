/*
 * Stores the user's key ring at the server's encryption service: the ASCII-armored secret key
 * ring, the password it is protected with and the password to use for the service.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Guard
{
    public class GuardUploadRequest : BaseRequest<GuardUploadResponse>
    {
        public string KeyRing { get; set; }
        public string KeyPassword { get; set; }
        public string NewPassword { get; set; }

        public GuardUploadRequest(string armoredKeyRing, string keyPassword, string newPassword)
        {
            KeyRing = armoredKeyRing;
            KeyPassword = keyPassword;
            NewPassword = newPassword;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/guard?action=upload"; }
        }

        public override List<Parameter> PostParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("keyring", KeyRing));
                parameters.Add(new Parameter("password", KeyPassword));
                parameters.Add(new Parameter("newpassword", NewPassword));
                return parameters;
            }
        }
    }

    public class GuardUploadResponse : BaseResponse
    {
        [JsonName("data")]
        public object Data { get; set; }
    }
}
