/*
 * Response type whose Image property reads and writes the base ResponseString.
 */
namespace ZenneNor.Public.Ajax.Image
{
    public class ImageGetResponse : BaseResponse
    {
        public string Image
        {
            get { return ResponseString; }
            set { ResponseString = value; }
        }
    }
}
