/*
 * Maps a JSON object's "data" member into a string-keyed dictionary through JsonFx.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class ManifestResponse
    {
        [JsonName("data")]
        public Dictionary<string, object> Data { get; set; }
    }
}
