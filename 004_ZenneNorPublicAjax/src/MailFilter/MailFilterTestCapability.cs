/*
 * Holds one test name from the config reply, together with the comparison names listed for that
 * test.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterTestCapability
    {
        [JsonFx.Json.JsonName("test")]
        public string Test { get; set; }

        [JsonFx.Json.JsonName("comparison")]
        public string[] Comparison { get; set; }
    }
}
