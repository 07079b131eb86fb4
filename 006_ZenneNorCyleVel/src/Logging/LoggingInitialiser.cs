using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Logging
{
    public class LoggingInitialiser
    {

        /// <summary>
        /// Initializes the logging in the local app data folder of the application.
        /// </summary>
        /// <param name="configuration">Configuration object</param>
        public static void InitializeLogging(IConfiguration configuration)
        {
            // initialize logging
            LoggingInitialiser.InitializeLogging(new LocalApplicationDirectory(configuration).ApplicationDirectory + configuration.ApplicationNameInternal + ".log");
        }

        /// <summary>
        /// Initializes the logging in the specified log path.
        /// </summary>
        /// <param name="fullPath">
        /// The full path to the log file.
        /// </param>
        public static void InitializeLogging(string fullPath)
        {
            Logger.Init(System.Diagnostics.TraceLevel.Verbose, true, fullPath, false, 50000000, 1, false, false);

            // disable logging on user request by checking corresponding registry key
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\ZenneNor\\CyleVel"))
            {
                if (key != null && System.Convert.ToBoolean(key.GetValue("DisableLogging", false)))
                {
                    Logger.DisableLogging = true;
                }
            }

            Logger.Verbose("Logger initialized");
        }
    }
}
