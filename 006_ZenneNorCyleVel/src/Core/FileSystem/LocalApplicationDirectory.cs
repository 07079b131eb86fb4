/*
 * Builds the per-user application data folder from configuration, always ending with a directory
 * separator. FileTrash appends its trash folder name to this path directly.
 */
using ZenneNor.CyleVel.Configuration;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class LocalApplicationDirectory : IApplicationDirectory
    {
        private readonly IConfiguration configuration;

        public LocalApplicationDirectory(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public string ApplicationDirectory
        {
            get
            {
                var value = string.Empty;
                // For every company except one fixed name, an extra ProgramFilesSubFolder level
                // sits between the local application data folder and the application folder.
                if (configuration.Company != "Brirenix")
                {
                    value = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                            Path.DirectorySeparatorChar +
                            configuration.ProgramFilesSubFolder +
                            Path.DirectorySeparatorChar +
                            configuration.ApplicationNameInternal +
                            Path.DirectorySeparatorChar;
                }
                else
                {
                    // For that one company the application folder sits directly under the local
                    // application data folder.
                    value = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                            Path.DirectorySeparatorChar +
                            configuration.ApplicationNameInternal +
                            Path.DirectorySeparatorChar;
                }

                return value;
            }
        }
    }
}
