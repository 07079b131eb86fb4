using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Legal
{
    public static class LegalHelper
    {

        /// <summary>
        /// Gets the privacy policy directory inside the install directory.
        /// </summary>
        /// <returns>Full path to the privacy policy directory</returns>
        public static string GetPolicyDirectory()
        {
            var installdir = IocContainer.Get<IConfiguration>().InstallDir;

            installdir = Path.Combine(installdir, "Policies");

            if (!installdir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                installdir += Path.DirectorySeparatorChar;
            }

            return installdir;
        }
    }
}
