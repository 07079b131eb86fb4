/*
 * Lists the second-factor devices the user has registered (e.g. an authenticator app), so the
 * user can pick the one to answer with after a login that requires multi-factor authentication.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.MultiFactor
{
    public class MultiFactorDevicesRequest : BaseRequest<MultiFactorDevicesResponse>
    {
        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/multifactor/devices"; }
        }
    }

    public class MultiFactorDevicesResponse : BaseResponse
    {
        [JsonName("data")]
        public List<MultiFactorDevice> Data { get; set; }
    }

    /// <summary>
    /// A registered second-factor device.
    /// </summary>
    public class MultiFactorDevice
    {
        [JsonName("id")]
        public string Id { get; set; }

        /// <summary>
        /// The kind of device, e.g. "TOTP" for an authenticator app.
        /// </summary>
        [JsonName("providerName")]
        public string ProviderName { get; set; }

        /// <summary>
        /// The name the user gave the device.
        /// </summary>
        [JsonName("name")]
        public string Name { get; set; }
    }
}
