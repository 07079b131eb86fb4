/*
 * Maps a numeric permission mask to a SharingRole. The mask is rendered as a 28-digit binary
 * string, split into 7-bit groups, and tested for a few group values and fixed masks.
 */
using System;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public static class SharingHelper
    {
        public static SharingRole GetRoleFromBits(bool isDirectory, long bits)
        {
            var role = SharingRole.Viewer;
            // Convert.ToString never adds leading zeros, so a 29-digit string always starts with
            // '1': any value from 2^28 to 2^29−1 returns Administrator at once.
            var roleBits = Convert.ToString(bits, 2).PadLeft(28, '0');

            if (roleBits.Length == 29)
            {
                if (roleBits.Substring(0, 1) == "1") return SharingRole.Administrator;
                roleBits = roleBits.Remove(0, 1);
            }

            // For 28 digits, GetByteArray yields four groups: [3] is the lowest 7 bits and [0] the
            // highest. For bits = 2, [3] is 2.
            var byteArray = GetByteArray(roleBits);
            var hasRead = byteArray[2] == 1 || byteArray[2] == 2;
            var hasCreateObjects = byteArray[1] == 1 || byteArray[1] == 2;
            var hasEditAllDelOwn = byteArray[0] == 1 || byteArray[0] == 2;

            if (isDirectory)
            {
                // Later checks overwrite earlier ones, so the order sets priority: Owner over
                // Administrator over Author over Reviewer, otherwise Viewer.
                if ((bits & 33025) == 33025 || (hasRead && hasCreateObjects && hasEditAllDelOwn == false))
                    role = SharingRole.Reviewer;

                if ((bits & 4227332) == 4227332 || (hasRead && hasCreateObjects && hasEditAllDelOwn))
                    role = SharingRole.Author;

                if ((bits & 272662788) == 272662788) role = SharingRole.Administrator;

                if ((bits & 403710016) == 403710016) role = SharingRole.Owner;
            } else
            {
                // For a file only the lowest group matters. For example, bits = 2 gives Reviewer,
                // while bits = 5 stays Viewer.
                if (byteArray[3] == 2 || byteArray[3] == 4) role = SharingRole.Reviewer;
            }


            return role;
        }

        private static byte[] GetByteArray(string binaryString)
        {
            var totalBytes = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(binaryString.Length) / 8));
            var ret = new byte[totalBytes];
            var offset = 7;

            // Slices run 7 characters at a time from the right end. The last slice starts at 0 and
            // is shortened by how far it would go negative.
            for (var i = 1; i <= totalBytes; i++)
            {
                var BitStart = binaryString.Length - (7 * i);
                if (BitStart < 0)
                {
                    offset = 7 + BitStart;
                    BitStart = 0;
                }

                var bits = binaryString.Substring(BitStart, offset);
                ret[totalBytes - i] = Convert.ToByte(bits, 2);
            }

            return ret;
        }
    }
}
