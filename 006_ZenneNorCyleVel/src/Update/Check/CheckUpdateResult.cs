/*
 * Immutable outcome of an update check; the checkers leave the remote version and download
 * location null when UpdateAvailable is false.
 */
using System;

namespace ZenneNor.CyleVel.Update.Check
{
    public class CheckUpdateResult
    {
        public CheckUpdateResult(Version remoteVersion, Uri updateLocation, bool updateAvailable)
        {
            RemoteVersion = remoteVersion;
            UpdateLocation = updateLocation;
            UpdateAvailable = updateAvailable;
        }

        public Version RemoteVersion { get; private set; }

        public Uri UpdateLocation { get; private set; }

        public bool UpdateAvailable { get; private set; }
    }
}
