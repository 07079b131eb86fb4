/*
 * Starts the DotDrive logger at Verbose level, then silences it when the DisableLogging value
 * under HKCU Software\ZenneNor\CyleVel converts to true; InitializeLogging only forwards here.
 */
using System;
using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Logging.DotDriveLogging
{
    public class DotDriveInitialiser
    {
        public static void InitializeLogging()
        {
            InitializeDotDriveLogging();
        }

        public static void InitializeDotDriveLogging()
        {
            DotDriveLogger.Init(System.Diagnostics.TraceLevel.Verbose);

            // disable logging on user request by checking corresponding registry key
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\ZenneNor\\CyleVel"))
            {
                // A missing key or a missing value keeps logging on, because the default passed to
                // GetValue is false.
                if (key != null && Convert.ToBoolean(key.GetValue("DisableLogging", false)))
                {
                    DotDriveLogger.DisableLogging = true;
                }
            }

            // Written after the registry check, so this line is dropped when logging was just
            // disabled.
            DotDriveLogger.Verbose("DotDriveLogger initialized");
        }
    }
}
