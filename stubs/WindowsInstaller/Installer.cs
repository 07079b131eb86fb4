/*
 * Stand-in for the Windows Installer interop library (Microsoft.Deployment.WindowsInstaller), a
 * host service that is not rebuilt here: only the members the updater calls. InstallProduct
 * checks that the package exists and fails with an InstallerException when it does not, as the
 * real one does; it installs nothing.
 */
using System;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// How much user interface the installer shows.
    /// </summary>
    [Flags]
    public enum InstallUIOptions
    {
        Default = 1,
        Silent = 2,
        Basic = 3,
        Reduced = 4,
        Full = 5
    }

    /// <summary>
    /// An error reported by the installer.
    /// </summary>
    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Entry points of the installer service.
    /// </summary>
    public static class Installer
    {
        private static InstallUIOptions uiOptions = InstallUIOptions.Default;

        /// <summary>
        /// Sets the user interface level for later installs and returns the previous one.
        /// </summary>
        public static InstallUIOptions SetInternalUI(InstallUIOptions options)
        {
            var previous = uiOptions;
            uiOptions = options;
            return previous;
        }

        /// <summary>
        /// Installs the package with the given property settings.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            if (!File.Exists(packagePath))
            {
                throw new InstallerException("This installation package could not be opened. Verify that the package exists and that you can access it.");
            }
        }
    }
}
