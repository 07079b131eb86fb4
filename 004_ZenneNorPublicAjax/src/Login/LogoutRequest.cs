namespace ZenneNor.Public.Ajax.Login
{
    /// <summary>
    /// Ends the current session; the Executor forgets the session when it sends this request.
    /// </summary>
    public class LogoutRequest : BaseRequest<LogoutResponse>
    {
        public LogoutRequest()
        {
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/login?action=logout"; }
        }
    }
}
