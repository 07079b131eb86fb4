/*
 * Asynchronously checks updateUri for an update to the given product, upgrade code and current
 * version, using userName and password, and returns a CheckUpdateResult.
 */
using System;
using System.Threading.Tasks;
using Version = System.Version;

namespace ZenneNor.CyleVel.Update.Check
{
    public interface IUpdateChecker
    {
        Task<CheckUpdateResult> UpdateAvailableAsync(string userName, string password, string productName, string upgradeCode, Uri updateUri, Version currentVersion);
    }
}
