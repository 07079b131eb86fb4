/*
 * Empty response type for deletescript; it declares no members of its own.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterScriptDeleteResponse : BaseResponse
    {
    }
}
