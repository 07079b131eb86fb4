namespace ZenneNor.CyleVel.Configuration
{
    using System;

    /// <summary>
    /// Describes this device by its computer name and operating system.
    /// </summary>
    public class ComputerNameDeviceInformation : IDeviceInformation
    {
        /// <summary>
        /// Gets the string that names this device, e.g. "PC-01 (Microsoft Windows NT 10.0.19045.0)".
        /// </summary>
        public string GetClientDeviceString()
        {
            return string.Format("{0} ({1})", Environment.MachineName, Environment.OSVersion);
        }
    }
}
