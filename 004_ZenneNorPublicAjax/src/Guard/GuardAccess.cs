/*
 * The client's view of the key ring stored at the server's encryption service: whether there is
 * one, and the ring itself for the right password. Server errors (e.g. a wrong password) give no
 * ring.
 */
using ZenneNor.Public.Ajax.Guard.PGP.Keys;

namespace ZenneNor.Public.Ajax.Guard
{
    public static class GuardAccess
    {
        /// <summary>
        /// Returns the user's stored key ring, or null when there is none or the password is wrong.
        /// </summary>
        public static GuardKeyRingData GetCurrentKeyRing(string password, Executor executor)
        {
            try
            {
                return new GuardKeyRingRequest(password).GetResponse(executor).KeyRing;
            }
            catch (OXException e)
            {
                e.LogError();
                return null;
            }
        }

        /// <summary>
        /// True when the user has a key ring stored.
        /// </summary>
        public static bool HasKeyRing(Executor executor)
        {
            return GetCurrentKeyRing(null, executor) != null;
        }
    }
}
