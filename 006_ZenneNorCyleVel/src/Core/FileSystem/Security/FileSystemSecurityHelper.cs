/*
 * Reads and edits NTFS access rules for the current Windows user. It can add a rule to a
 * directory's access list, or test whether rules for the user or the user's groups grant a set of
 * rights. The write check combines one allow test and one deny test.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32.SafeHandles;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ZenneNor.CyleVel.Core.FileSystem.Security {
    public static class FileSystemSecurityHelper {
        /// <summary>
        /// Throws when the process identity or its SID is missing. Translating the SID to an
        /// account name can also throw if no account maps to it.
        /// </summary>
        public static IdentityReference GetCurrentIdReference() {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity == null || windowsIdentity.User == null) {
                throw new Exception("Could not read the current user identity");
            }

            return windowsIdentity.User.Translate(typeof(NTAccount));
        }

        /// <summary>
        /// Reads the whole access list, appends a rule for the current account, and writes the list
        /// back. No inheritance flags are passed, so the new rule covers only this directory.
        /// </summary>
        public static void AddDirectoryAccessRule(string path, FileSystemRights right, AccessControlType controlType) {
            // Get a DirectoryInfo object for the specified directory.
            DirectoryInfo dInfo = new DirectoryInfo(path);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings. 
            dSecurity.AddAccessRule(new FileSystemAccessRule(GetCurrentIdReference(), right, controlType));

            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Rules come back as SIDs, both explicit and inherited. A rule matches when its identity
        /// is the user or one of the user's groups and its type equals the requested one. It must
        /// also hold every requested bit: asking for WriteData against a FullControl rule returns
        /// true, but a ReadData-only rule does not. Rights spread over several rules are not
        /// combined.
        /// </summary>
        public static bool AccessRightExplicitSet(DirectoryInfo directory, FileSystemRights rights, AccessControlType type) {

            // does also check for inherited membership
            DirectorySecurity aSec = directory.GetAccessControl();
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            IdentityReference aRef = identity.User;
            var aCol = aSec.GetAccessRules(true, true, typeof(SecurityIdentifier));

            foreach (FileSystemAccessRule rule in aCol) {
                if ((rule.IdentityReference == aRef || (identity.Groups != null && identity.Groups.Contains(rule.IdentityReference))) && (rule.AccessControlType == type)) {
                    if ((rights & rule.FileSystemRights) == rights)
                        return true;

                }
            }


            return false;
        }

        /// <summary>
        /// Returns true only when an allow rule covers WriteData and no deny rule does. The access
        /// list is therefore read twice.
        /// </summary>
        public static bool CheckWriteAccess(DirectoryInfo directory) {

            bool hasAllow = AccessRightExplicitSet(directory, FileSystemRights.WriteData, AccessControlType.Allow);
            bool hasDeny = AccessRightExplicitSet(directory, FileSystemRights.WriteData, AccessControlType.Deny);

            return (hasAllow && (!hasDeny));
        }
    }
}
