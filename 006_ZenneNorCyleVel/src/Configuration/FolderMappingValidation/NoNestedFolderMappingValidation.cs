namespace ZenneNor.CyleVel.Configuration.FolderMappingValidation
{
    using System.Linq;
    using DAL;
    using IoC;

    internal class NoNestedFolderMappingValidation : IFolderMappingValidation
    {
        public bool ValidateFolderMapping(Core.FileSystem.FolderMapping folderMapping, out string message)
        {
            message = null;
            using (var uow = IocContainer.Get<IUnitOfWork>())
            {
                string nestedFolderMappingError = (string)IocContainer.Get<i18n.ITranslationManager>().Translate("Error_MappingValidation_NestedFolder", folderMapping.LocalFolderPath, IocContainer.Get<IConfiguration>().ApplicationNameInApp);

                //Check if the new folder mapping is a parent directory of an existing folder directory
                if (uow.CyleVelDirectoryRepository.FindByName(folderMapping.LocalFolderPath) is not null)
                {
                    message = nestedFolderMappingError;
                    return false;
                }

                //Check if the new folder mapping is a child folder of an existing folder directory
                var directory = new Alphaleonis.Win32.Filesystem.DirectoryInfo(folderMapping.LocalFolderPath);
                while ((directory = directory.Parent) is not null)
                {
                    if (uow.CyleVelDirectoryRepository.FindByName(directory.FullName + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar ) is not null)
                    {
                        message = nestedFolderMappingError;
                        return false;
                    }
                }

                //check if we already have files inside the new folder mapping dir
                var dirs = uow.CyleVelDirectoryRepository.FindForDirectory(folderMapping.LocalFolderPath);
                if (dirs.Any())
                {
                    message = nestedFolderMappingError;
                    return false;
                }
            }

            return true;
        }
    }
}
