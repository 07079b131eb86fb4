/*
 * Simulates a file or directory when the directory that governs it exists and
 * FileSystemSecurityHelper.CheckWriteAccess returns false for it. A file is judged by its parent
 * directory and a directory by itself. Neither case ever raises an error.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Security;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class NoWriteAccessSimulateDefinition : ISimulateDefinition
    {
        private string GetMessage(string directory)
        {
            var translationManager = IocContainer.Get<ITranslationManager>();
            return (string)translationManager.Translate("Virtual_NoWriteAccess", directory);
        }

        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            var fileInfo = new FileInfo(file);
            var parentDirectoryInfo = fileInfo.Directory;

            var isSimulated = false;
            // A parent directory that does not exist on disk leaves the file not simulated.
            if (parentDirectoryInfo != null && parentDirectoryInfo.Exists)
            {
                isSimulated = !FileSystemSecurityHelper.CheckWriteAccess(parentDirectoryInfo);
            }

            // The message naming the parent directory is built even when the item is not
            // simulated.
            return new SimulateDefinitionResult
            {
                IsSimulated = isSimulated,
                Message = GetMessage(parentDirectoryInfo.FullName),
                RaiseError = false
            };
        }

        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            var dir = new DirectoryInfo(directory);

            var isSimulated = false;
            // A directory that does not exist is reported as not simulated.
            if (dir.Exists)
            {
                isSimulated = !FileSystemSecurityHelper.CheckWriteAccess(dir);
            }

            return new SimulateDefinitionResult
            {
                IsSimulated = isSimulated,
                Message = GetMessage(directory),
                RaiseError = false
            };
        }
    }
}
