/*
 * Empty response type for getscript; it declares no members of its own.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterScriptGetResponse : BaseResponse
    {

    }
}
