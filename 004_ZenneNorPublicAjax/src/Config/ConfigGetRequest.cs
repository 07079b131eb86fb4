/*
 * Reads one value of the user's configuration tree by its path, e.g. "serverVersion" or
 * "folder/infostore". The value comes back as it is stored: a string, a number, a list or an
 * object.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Config
{
    /// <summary>
    /// Requests a configuration value by its path.
    /// </summary>
    public class ConfigGetRequest : BaseRequest<ConfigGetResponse>
    {
        /// <summary>
        /// The path of the value in the configuration tree, parts separated by '/'.
        /// </summary>
        public string Path { get; set; }

        public ConfigGetRequest(string path)
        {
            Path = path;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/config/" + Path; }
        }
    }

    public class ConfigGetResponse : BaseResponse
    {
        /// <summary>
        /// The configuration value.
        /// </summary>
        [JsonName("data")]
        public object Data { get; set; }
    }
}
