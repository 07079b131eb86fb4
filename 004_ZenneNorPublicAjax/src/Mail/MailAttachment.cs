/*
 * One attachment of a mail as listed in the mail's "attachments" array. The library reads the list
 * only as a whole; no member of an attachment is used.
 */
namespace ZenneNor.Public.Ajax.Mail
{
    /// <summary>
    /// An attachment of a mail.
    /// </summary>
    public class MailAttachment
    {
    }
}
