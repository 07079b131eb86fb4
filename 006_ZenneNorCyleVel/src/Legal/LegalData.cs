/*
 * Newtonsoft.Json model for a legal document: the root "data" object holds an id, a meta object
 * and a "tree" whose "privacypolicy" member is read; each property binds to the lowercase name in
 * its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace ZenneNor.CyleVel.Legal
{
    public class LegalData
    {
        [JsonProperty(PropertyName = "data")]
        public LegalInformation LegalInformation { get; set; }
    }

    public class LegalInformation
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "tree")]
        public Tree Tree { get; set; }

        [JsonProperty(PropertyName = "meta")]
        public PrivacypolicyMeta Meta { get; set; }
    }

    public class Tree
    {
        [JsonProperty(PropertyName = "privacypolicy")]
        public PrivacyPolicy PrivacyPolicy { get; set; }
    }
}
