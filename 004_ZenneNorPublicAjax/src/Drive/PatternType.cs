/*
 * Link pattern kinds, serialized under the lowercase JsonName strings shown.
 */
using JsonFx.Json;
namespace ZenneNor.Public.Ajax.Drive {
    public enum PatternType {
        [JsonName("exact")]   Exact,
        [JsonName("glob")]    Glob,
        [JsonName("regex")]   Regex
    }
}
