/*
 * Makes a file or directory simulated when the registered definition set says its parent directory
 * is simulated. A file is judged through its containing directory. The question is not asked once
 * the item or its parent is a local root folder, and the result is then not simulated.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Security;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class IsParentFolderVirtualSimulatedDefinition : ISimulateDefinition
    {
        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            if (!string.IsNullOrEmpty(file))
            {
                var fi = new FileInfo(file);
                if (fi.Directory != null)
                {
                    return IsDirectorySimulated(fi.Directory.FullName);
                }
            }
            return new SimulateDefinitionResult
            {
                IsSimulated = false,
            };
        }
        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                var directoryInfo = new DirectoryInfo(directory);
                if (directoryInfo.Parent != null)
                {
                    var parentFolderPath = directoryInfo.Parent.FullName;
                    //Append endings, so it doesn't mark as virtual
                    if (!parentFolderPath.EndsWith(@"\"))
                    {
                        // Both paths get a trailing backslash before the root test, so "C:\Sync"
                        // and "C:\Sync\" are compared in the same form.
                        parentFolderPath += @"\";
                    }
                    if (!directory.EndsWith(@"\"))
                    {
                        directory += @"\";
                    }
                    if (!DirectoryManager.Instance.IsLocalRootFolder(directory) && !DirectoryManager.Instance.IsLocalRootFolder(parentFolderPath))
                    {
                        // If the set includes this definition, the question climbs one level per
                        // call. For C:\Sync\A\B\ under root C:\Sync\, B asks about A, and A stops
                        // because its parent is the root.
                        return IocContainer.Get<ISimulateDefinitionSet>().IsDirectorySimulated(parentFolderPath);
                    }
                }
            }

            return new SimulateDefinitionResult
            {
                IsSimulated = false,
                RaiseError = false
            };
        }
    }
}
