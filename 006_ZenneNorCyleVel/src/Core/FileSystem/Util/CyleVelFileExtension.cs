using System.Collections.Generic;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem.Util {

    public static class CyleVelFileExtension {

        /// <summary>
        /// Maps the CyleVelFile object to a FileVersion object  that will be required to communicate to the middleware API
        /// </summary>
        /// <param name="knownFile"></param>
        /// <param name="versionType">if <paramref name="versionType"/> is set to <see cref="FileVersionType.Client"/>, <see cref="CyleVelFile.Checksum"/> is used and if <paramref name="versionType"/> is set to<see cref="FileVersionType.Original"/> <see cref="CyleVelFile.AcknowledgedChecksum"/> is used</param>
        public static FileVersion ToFileVersion(this CyleVelFile knownFile, FileVersionType versionType) {
            if (knownFile == null)
                return null;

            if (versionType == FileVersionType.Client)
                return new FileVersion(knownFile.FileName, knownFile.Checksum);
            else
                return new FileVersion(knownFile.FileName, knownFile.AcknowledgedChecksum);
        }

        public static List<FileVersion> ToFileVersions(this IList<CyleVelFile> knownFiles, FileVersionType versionType) {
            List<FileVersion> versions = new List<FileVersion>();
            foreach (var knownFile in knownFiles) {

                var fileVersion = knownFile.ToFileVersion(versionType);

                if (fileVersion != null) {
                    versions.Add(fileVersion);
                }
            }
            return versions;
        }

        /// <summary>
        /// Maps the CyleVelFile object to a FileVersionWithPath that will be required to communicate to the middleware API
        /// </summary>
        /// <param name="knownFile"></param>
        /// <param name="versionType">if <paramref name="versionType"/> is set to <see cref="FileVersionType.Client"/>, <see cref="CyleVelFile.Checksum"/> is used and if <paramref name="versionType"/> is set to<see cref="FileVersionType.Original"/> <see cref="CyleVelFile.AcknowledgedChecksum"/> is used</param>
        public static FileVersionWithPath ToFileVersionWithPath(this CyleVelFile knownFile, FileVersionType versionType) {
            if (knownFile == null)
                return null;

            if (versionType == FileVersionType.Client)
                return new FileVersionWithPath(knownFile.Directory.RemoteDirectoryName, knownFile.FileName, knownFile.Checksum);
            else
                return new FileVersionWithPath(knownFile.Directory.RemoteDirectoryName, knownFile.FileName, knownFile.AcknowledgedChecksum);
        }

        public static List<FileVersionWithPath> ToFileVersionsWithPath(this IList<CyleVelFile> knownFiles, FileVersionType versionType) {
            List<FileVersionWithPath> versions = new List<FileVersionWithPath>();
            foreach (var knownFile in knownFiles) {

                var fileVersion = knownFile.ToFileVersionWithPath(versionType);

                if (fileVersion != null) {
                    versions.Add(fileVersion);
                }
            }
            return versions;
        }

        public enum FileVersionType {
            Client,
            Original
        }
    }
}
