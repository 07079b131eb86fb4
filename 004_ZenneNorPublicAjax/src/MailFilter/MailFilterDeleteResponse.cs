/*
 * Empty response type for a filter delete; it declares no members of its own.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterDeleteResponse : BaseResponse
    {
    }
}
