/*
 * Share recipient kinds; JsonName gives each member the lowercase string used in JSON instead of
 * its name.
 */
using JsonFx.Json;
namespace ZenneNor.Public.Ajax.Drive {
    public enum RecipientType {
        [JsonName("user")]       User,
        [JsonName("group")]      Group,
        [JsonName("guest")]      Guest,
        [JsonName("anonymous")]  Anonymous
    }
}
