/*
 * Quota kinds, written in JSON as the lowercase names set by JsonName.
 */
using JsonFx.Json;
namespace ZenneNor.Public.Ajax.Drive {
    public enum QuotaType {
        [JsonName("storage")]   Storage,
        [JsonName("file")]      File
    }
}
