using ZenneNor.Public.Ajax.Drive;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem.Util {

    public static class CyleVelDirectoryExtension {

        /// <summary>
        /// Maps the CyleVelDirectory object to a DirectoryVersion object  that will be required to communicate to the middleware API
        /// </summary>
        /// <param name="knownDirectory"></param>
        /// <param name="versionType">if <paramref name="versionType"/> is set to <see cref="DirectoryVersionType.Client"/>, <see cref="CyleVelDirectory.Checksum"/> is used and if <paramref name="versionType"/> is set to<see cref="DirectoryVersionType.Original"/> <see cref="CyleVelDirectory.AcknowledgedChecksum"/> is used</param>
        public static DirectoryVersion ToDirectoryVersion(this CyleVelDirectory knownDirectory, DirectoryVersionType versionType) {
            if (knownDirectory == null) {
                return null;
            }

            if (versionType == DirectoryVersionType.Client) {
                
                return new DirectoryVersion(knownDirectory.RemoteDirectoryName, knownDirectory.Checksum);
            }

            // if we don't have a known acknowledged version, we return null because for original, we have to return what has been acknowledged by the server and nothing else
            if (knownDirectory.AcknowledgedChecksum != null) {
                return new DirectoryVersion(knownDirectory.RemoteDirectoryName, knownDirectory.AcknowledgedChecksum);
            }

            return null;
        }

        /// <summary>
        /// Same as ToDirectoryVersion() but uses the provided checksum instead of the CyleVelDirectory checksum
        /// </summary>
        public static DirectoryVersion ToDirectoryVersionWithNewChecksum(this CyleVelDirectory knownDirectory, DirectoryVersionType versionType, string newChecksum) {
            if (knownDirectory == null) {
                return null;
            }

            if (versionType == DirectoryVersionType.Client) {
                return new DirectoryVersion(knownDirectory.RemoteDirectoryName, newChecksum);
            }

            if (knownDirectory.AcknowledgedChecksum != null) {
                return new DirectoryVersion(knownDirectory.RemoteDirectoryName, knownDirectory.AcknowledgedChecksum);
            }

            return null;
        }

        public static List<DirectoryVersion> ToDirectoryVersions(this IList<CyleVelDirectory> knownDirectories, DirectoryVersionType versionType) {
            List<DirectoryVersion> versions = new List<DirectoryVersion>();
            foreach (var knownDirectory in knownDirectories) {

                if (knownDirectory.DirectoryName.Contains("\\.drive\\") || knownDirectory.RemoteDirectoryName.Contains("/.drive") || knownDirectory.RemoteDirectoryName.Contains("/.drive/")) { // do not upload the '.drive'

                    ZenneNor.CyleVel.Logging.DotDriveLogging.DotDriveLogger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name + " --> '.drive' is in knownDirectories but will be ignored --- knownDirectory.DirectoryName: " + knownDirectory.DirectoryName + " --- knownDirectory.RemoteDirectoryName: " + knownDirectory.RemoteDirectoryName + " ");

                } else {

                    var directoryVersion = knownDirectory.ToDirectoryVersion(versionType);
                    if (directoryVersion != null) {
                        versions.Add(directoryVersion);
                    }

                }

            }
            return versions;
        }

        public enum DirectoryVersionType {
            Client,
            Original
        }
    }
}
