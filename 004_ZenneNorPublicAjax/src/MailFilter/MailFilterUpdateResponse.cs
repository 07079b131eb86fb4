/*
 * Response type that adds no members of its own, relying entirely on BaseResponse.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterUpdateResponse : BaseResponse
    {
    }
}
