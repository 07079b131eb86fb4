namespace ZenneNor.Public.Ajax.Mail
{
    /// <summary>
    /// Represents an OX Mail.
    /// </summary>
    public class Mail : MailData<Mail>
    {
    }
}
