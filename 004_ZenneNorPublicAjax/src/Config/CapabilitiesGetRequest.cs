/*
 * Asks whether the user has one capability (a feature switched on for the user on the server).
 * The answer's data describes the capability, or is null when the user lacks it.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Config
{
    /// <summary>
    /// Requests one capability by its id.
    /// </summary>
    public class CapabilitiesGetRequest : BaseRequest<CapabilitiesGetResponse>
    {
        /// <summary>
        /// The capability's id, e.g. "drive".
        /// </summary>
        public string Id { get; set; }

        public CapabilitiesGetRequest(string id)
        {
            Id = id;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/capabilities?action=get"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("id", Id));
                return parameters;
            }
        }
    }

    public class CapabilitiesGetResponse : BaseResponse
    {
        /// <summary>
        /// The capability, null when the user does not have it.
        /// </summary>
        [JsonName("data")]
        public object Data { get; set; }
    }
}
