/*
 * Formats a byte count as a whole number with a binary-scaled unit from b up to EB, choosing the
 * unit by comparing the count against successive powers of 1024.
 */
using System;

namespace ZenneNor.CyleVel.Core.FileTransfer.Measurement
{
    public static class BytePrettyPinter
    {
        public static string ToAppropriated(long n)
        {
            if (n < 1024)
                return n.ToString("F0") + " b";

            // The kB branch divides as a long, so the fraction is truncated (1536 gives "1 kB").
            // The later branches divide by a double, which "F0" then rounds. A negative count
            // always lands in the first branch.
            if (n < Math.Pow(1024, 2))
                return (n / 1024).ToString("F0") + " kB";

            if (n < Math.Pow(1024, 3))
                return (n / Math.Pow(1024, 2)).ToString("F0") + " MB";

            if (n < Math.Pow(1024, 4))
                return (n / Math.Pow(1024, 3)).ToString("F0") + " GB";

            if (n < Math.Pow(1024, 5))
                return (n / Math.Pow(1024, 4)).ToString("F0") + " TB";

            if (n < Math.Pow(1024, 6))
                return (n / Math.Pow(1024, 5)).ToString("F0") + " PB";

            return (n / Math.Pow(1024, 6)).ToString("F0") + " EB";
        }
    }
}
