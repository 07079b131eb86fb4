/*
 * Completes a login that requires multi-factor authentication: the code the chosen device shows
 * is sent for it; on success the session becomes usable.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.MultiFactor
{
    /// <summary>
    /// The device is named in the URL and the code goes in a JSON body, sent with PUT.
    /// </summary>
    public class MultiFactorFinishAuthenticationRequest : BaseRequest<MultiFactorFinishAuthenticationResponse>
    {
        public string DeviceId { get; set; }
        public string ProviderName { get; set; }
        public string SecretCode { get; set; }

        public MultiFactorFinishAuthenticationRequest(string deviceId, string providerName, string secretCode)
        {
            DeviceId = deviceId;
            ProviderName = providerName;
            SecretCode = secretCode;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/multifactor/device?action=finishAuthentication"; }
        }

        /// <summary>
        /// The device is named by both its id and its provider name, which match the Id and
        /// ProviderName of an entry from MultiFactorDevicesRequest.
        /// </summary>
        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("deviceId", DeviceId));
                parameters.Add(new Parameter("providerName", ProviderName));
                return parameters;
            }
        }

        /// <summary>
        /// The body is one JSON object with a single key. For example, code "123456" gives
        /// {"secret_code":"123456"}.
        /// </summary>
        public override string PutData
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("secret_code", SecretCode);
                return JsonWriter.Serialize(data);
            }
        }
    }

    /// <summary>
    /// Data is left untyped, so a caller must check its runtime type before reading it.
    /// </summary>
    public class MultiFactorFinishAuthenticationResponse : BaseResponse
    {
        [JsonName("data")]
        public object Data { get; set; }
    }
}
