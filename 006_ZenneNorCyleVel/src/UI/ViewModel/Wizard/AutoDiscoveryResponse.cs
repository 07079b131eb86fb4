/*
 * Holds a deserialized reply that carries a request id plus either a result or an error
 * dictionary; both stay null unless the payload sets them.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public class AutoDiscoveryResponse
    {
        public string reqId { get; set; }
        
        [DefaultValue(null)]
        public Dictionary<string, object> result { get; set; } = null;

        [DefaultValue(null)]
        public Dictionary<string, object> error { get; set; } = null;
    }
}
