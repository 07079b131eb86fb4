using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Image
{
    /// <summary>
    /// Image request, currently support is only for file urls, so the url must
    /// point at the file on the file system.
    /// 
    /// Example: file:///tmp/test.png
    /// </summary>
    public class ImageGetRequest : BaseRequest<ImageGetResponse>
    {
        public string Url { get; set; }

        public ImageGetRequest(string url)
        {
            Url = url;
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GetData;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return Url;
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                return new List<Parameter>();
            }
        }
    }
}
