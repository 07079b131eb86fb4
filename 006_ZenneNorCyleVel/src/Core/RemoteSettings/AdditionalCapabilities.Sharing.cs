/*
 * Returns a new array of four sharing feature names on every read; they are the same strings that
 * the Can* properties in RemoteSettings test for.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal class SharingCapabilities : ISharingCapabilities
    {
        public string[] Capabilities =>
            new[]
            {
                "invite_guests", 
                "multiple_folder_long_polling", 
                "share_links", 
                "invite_users_and_groups"
            };
    }
}
