namespace ZenneNor.Public.Ajax.Login
{
    /// <summary>
    /// The answer to a <see cref="LogoutRequest"/>; it carries no data.
    /// </summary>
    public class LogoutResponse : BaseResponse
    {
    }
}
