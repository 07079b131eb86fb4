/*
 * Contract for logging in to the server with credentials or an existing session, reporting whether
 * a login is active, and ending the session.
 */
using System;

namespace ZenneNor.CyleVel.Core.Login
{
    public interface ILoginManager
    {
        Boolean LoggedIn { get; }

        /// <summary>
        /// Updates the credentials and tries to login.
        /// If no session needs to be provided, perform a regular login.
        /// </summary>
        /// <returns>True if login was successful, false otherwise.</returns>
        Boolean Login(String server, String username, String password, String session = null);

        string TokenLogin();
        
        /// <summary>
        /// Deletes the session
        /// </summary>
        void Logout();
    }
}
