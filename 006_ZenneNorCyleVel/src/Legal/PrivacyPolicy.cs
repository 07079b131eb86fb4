/*
 * Maps the privacy policy section of the server's legal JSON: URLs and update texts keyed by
 * language code, the version compared with the stored one, and the fallback language.
 * PrivacypolicyMeta maps a single configurable flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Legal
{
    public class PrivacyPolicy
    {
        [JsonProperty(PropertyName = "url")]
        public Dictionary<string, string> Url { get; set; }

        [JsonProperty(PropertyName = "url-version")]
        public int UrlVersion { get; set; }

        [JsonProperty(PropertyName = "update-texts")]
        public Dictionary<string, string> UpdateTexts { get; set; }

        [JsonProperty(PropertyName = "fallback-lang")]
        public string FallbackLanguage { get; set; }
    }

    public class PrivacypolicyMeta
    {
        [JsonProperty(PropertyName = "configurable")]
        public bool Configurable { get; set; }
    }
}
