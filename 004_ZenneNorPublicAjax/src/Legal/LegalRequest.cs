/*
 * Reads a stored settings tree of the user by its id (e.g. the tree of the Drive app's settings, which
 * holds the privacy policy links and their version). The caller reads the tree from the response text.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Legal
{
    public class LegalRequest : BaseRequest<LegalResponse>
    {
        /// <summary>
        /// The id of the settings tree.
        /// </summary>
        public string Id { get; set; }

        public LegalRequest(string id)
        {
            Id = id;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/jslob?action=get"; }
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

    /// <summary>
    /// The answer to a <see cref="LegalRequest"/>; the tree is in <see cref="BaseResponse.ResponseString"/>.
    /// </summary>
    public class LegalResponse : BaseResponse
    {
    }
}
