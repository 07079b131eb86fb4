/*
 * Reports whether the volume holding a path is formatted as NTFS, using AlphaFS DriveInfo; any
 * exception is logged and reported as false.
 */
using System;
using Alphaleonis.Win32.Filesystem;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public static class DriveHelper
    {
        public static bool IsDriveNtfsFormatted(string path)
        {
            try
            {
                var driveInfo = new DriveInfo(path);

                // An exact, case-sensitive comparison against the file system name the drive
                // reports.
                return driveInfo.DriveFormat == "NTFS";
            }
            catch (Exception ex)
            {
                Logger.Error("Error checking if \"" + path + "\" is NTFS formatted: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                return false;
            }
        }
    }
}
