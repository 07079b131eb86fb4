namespace ZenneNor.CyleVel.Core.Authentication
{
	#region using

    using System;
    using System.Threading.Tasks;
    using FileSystem;
    using Public.Ajax;

    #endregion

    /// <summary>
	/// Provide the necessary methods for the login of Executor into an OX6 Backend.
	/// </summary>
	public interface ILoginManager
	{
		/// <summary>
		/// Checks if the Executor is logged in the backend.
		/// </summary>
		/// <param name="account">The Account to login</param>
		/// <returns>If Account is logged in</returns>
        bool IsLoggedIn(Account account);

		/// <summary>
		/// Login in OX6 backend.
		/// </summary>
		/// <param name="account">The Account to login</param>
		/// <returns>If the login was successful.</returns>
		/// <exception cref="ArgumentException">If Login was not successful</exception>
		/// <remarks>Can be called multiple times</remarks>
        bool Login(Account account, string session = null);

        /// <summary>
        /// Asynchronously login in OX6 backend.
        /// </summary>
        /// <param name="account">The Account to login</param>
        /// <returns>If the login was successful.</returns>
        /// <exception cref="ArgumentException">If Login was not successful</exception>
        /// <remarks>Can be called multiple times</remarks>
        Task<bool> LoginAsync(Account account, string session = null);

        bool Login(Account[] accounts);

        bool LoginAll();

		/// <summary>
		/// Uses the internal saved session id to login without password. Is only possible if it was logged in previously.
		/// </summary>
		/// <param name="account">The account to login</param>
		/// <returns>the new session id</returns>
		string TokenLogin(Account account);

        /// <summary>
        /// Logout from OX6 Backend
        /// </summary>
        /// <param name="executor">The executor for ox6 connection</param>
        void Logout(Executor executor);
        void Logout(Executor[] executors);
	}
}
