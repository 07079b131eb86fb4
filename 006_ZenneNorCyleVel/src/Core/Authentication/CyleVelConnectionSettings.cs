/*
 * Identifies a server connection by its URL alone: equality and hashing ignore the authentication
 * handler, so settings with the same URL act as one key in dictionaries and sets.
 */
namespace ZenneNor.CyleVel.Core.Authentication
{
    /// <summary>
    /// This class identifies a unique server connection
    /// </summary>
    public class CyleVelConnectionSettings
    {
        public CyleVelConnectionSettings(string serverUrl, AbstractAuthenticationHandler authenticationHandler)
        {
            this.AuthenticationHandler = authenticationHandler;
            this.ServerUrl = serverUrl;
        }

        public string ServerUrl { get; private set; }

        public AbstractAuthenticationHandler AuthenticationHandler { get; private set; }

        public override string ToString()
        {
            // Display text comes from the handler, not from the URL.
            return this.AuthenticationHandler.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance even with a matching URL.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((CyleVelConnectionSettings)obj);
        }

        protected bool Equals(CyleVelConnectionSettings other)
        {
            return string.Equals(this.ServerUrl, other.ServerUrl);
        }

        public override int GetHashCode()
        {
            // A null URL hashes to 0, keeping hashing consistent with null URLs comparing equal.
            return this.ServerUrl == null ? 0 : this.ServerUrl.GetHashCode();
        }
    }
}
