/*
 * Carries the outcome of a credential test: session, success or error text, profile details and
 * whether a matching account is already configured.
 */
namespace ZenneNor.CyleVel.Core.Util.Login
{
    public class LoginTestResult
    {
        public string SessionId
        {
            get;
            set;
        }
        public bool Success
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public bool AccountExist
        {
            get;
            set;
        }

        /// <summary>
        /// Int32.MinValue when the user lookup did not succeed.
        /// </summary>
        public int UserId
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }


        /// <summary>
        /// Set, with Success false, when login needs a second factor.
        /// </summary>
        public bool NeedsMultifactor { get; set; }

    }
}
