/*
 * Reads the server's manifest configuration for the user, which lists the capabilities the user
 * has (e.g. "drive").
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Manifest
{
    public class ManifestGetRequest : BaseRequest<ManifestGetResponse>
    {
        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/apps/manifests?action=config"; }
        }
    }

    public class ManifestGetResponse : BaseResponse
    {
        [JsonName("data")]
        public Manifest Manifest { get; set; }
    }

    public class Manifest
    {
        [JsonName("capabilities")]
        public ManifestCapability[] Capabilities { get; set; }
    }

    public class ManifestCapability
    {
        [JsonName("id")]
        public string Id { get; set; }
    }
}
