namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    class DefaultSimulateDefinitionSet : ISimulateDefinitionSet
    {
        public ISimulateDefinition[] SimulateDefinitions
        {
            get { return defaultSet; }
            set { defaultSet = value; }
        }

        private ISimulateDefinition[] defaultSet = new ISimulateDefinition[]
        {
            new IsLegacyItemIgnored(),
            new MaxPathExceededSimulateDefinition(),
            new IsParentFolderVirtualSimulatedDefinition(),
            new DriveMetaDataFileSimulateDefinition()
        };
    }

    /// <summary>
    /// Extensions to simplyfy working with simulation definition
    /// </summary>
    public static class SimulateDefinitionSetExtension
    {
        /// <summary>
        /// true, if file is supposed to be virtual
        /// </summary>
        /// <param name="file">The file name</param>
        /// <returns>true if file should be virtual</returns>
        public static SimulateDefinitionResult IsFileSimulated(this ISimulateDefinitionSet simulateDefinitionSet, string file)
        {
            foreach (ISimulateDefinition sd in simulateDefinitionSet.SimulateDefinitions)
            {
                SimulateDefinitionResult r = sd.IsFileSimulated(file);
                if (r != null && r.IsSimulated)
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// true, if a directory is supposed to be virtual
        /// </summary>
        /// <param name="directory">The name of the directory</param>
        /// <returns>true, if a directory is supposed to be virtual</returns>
        public static SimulateDefinitionResult IsDirectorySimulated(this ISimulateDefinitionSet simulateDefinitionSet, string directory)
        {
            foreach (ISimulateDefinition sd in simulateDefinitionSet.SimulateDefinitions)
            {
                SimulateDefinitionResult r = sd.IsDirectorySimulated(directory);
                if (r != null && r.IsSimulated)
                {
                    if (FileSystem.DirectoryManager.Instance.IsLocalRootFolder(directory))
                    {
                        string errorMessage = string.Format("CyleVelVirtualFileItemException: It is not allowed to mark a root directory as virtual/simulated({0})", directory);
                        throw new Error.Exceptions.CyleVelVirtualFileItemException(errorMessage);
                    }
                    return r;
                }
            }
            return null;
        }
    }
}
