/*
 * Older way to detect the feature: fetches the backend manifest and reports true if any listed
 * capability has the Id "drive".
 */
namespace ZenneNor.CyleVel.Configuration.Remote
{
    using Core.FileSystem;
    using IoC;
    using Public.Ajax.Manifest;

    /// <summary>
    /// This class checks if CyleVel is available on the OX backend via manifest.
    /// </summary>
    [System.Obsolete("You should use ZenneNor.CyleVel.Configuration.Remote.CapabilitiesAvailability in order to check if CyleVel is available on the backend", false)]
    public class ManifestAvailability : ICyleVelAvailability
    {
        public bool IsCyleVelAvailable(Account account)
        {
            var connectionManager = IocContainer.Get<Core.Authentication.IConnectionManager>();
            var request = new ManifestGetRequest();
            // No exceptions are caught here, so request failures propagate to the caller.
            var response = request.GetResponse(connectionManager.GetExecutor(account, true));
            var manifest = response.Manifest;
            // A missing manifest or capability list returns false, as does a list with no "drive"
            // entry.
            if (manifest is not null
                && manifest.Capabilities is not null)
            {
                foreach (var capability in manifest.Capabilities)
                {
                    if (capability.Id == "drive")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
