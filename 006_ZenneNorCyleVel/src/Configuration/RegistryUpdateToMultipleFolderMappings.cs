/*
 * Declares an update task whose name and description speak of moving to multiple remote folder
 * mappings, while its UpdateConfiguration makes no change and returns false for any input.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using ZenneNor.CyleVel.Core.FileSystem;

    public class RegistryUpdateToMultipleFolderMappings : IConfigurationUpdateTask
    {
        #region IConfigurationUpdateTask Members

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            // Neither argument is read, so the configuration and newVersion have no effect on the
            // result.
            return false;
        }

        #endregion

        #region IConfigurationUpdateTask Members

        public string Description
        {
            get { return "Upgrades from single remote folder mapping to multiple remote folder mappings"; }
        }

        public string Name
        {
            get { return "Multi root-folder updater"; }
        }

        #endregion
    }
}
