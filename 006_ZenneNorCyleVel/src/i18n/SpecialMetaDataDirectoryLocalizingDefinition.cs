/*
 * Decides localization purely from stored directory metadata. A folder is localized when its
 * record is flagged as a default folder, and the list of localized folders is the directory name
 * of each default record. Each call opens and disposes its own unit of work.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.i18n
{
    internal class SpecialMetaDataDirectoryLocalizingDefinition : IDirectoryLocalizingDefinition
    {
        public bool IsDirectoryLocalized(string path)
        {
            using (IUnitOfWork uow = IoC.IocContainer.Get<IUnitOfWork>())
            {
                var metaData = uow.CyleVelDirectoryMetadataRepository.FindByName(path);
                if (metaData != null)
                {
                    // A path without a metadata record is not localized.
                    return metaData.DefaultFolder;
                }
            }

            return false;
        }

        public IEnumerable<string> GetAllLocalizedDirectories()
        {
            var localizedDirectories = new List<string>();
            using (IUnitOfWork uow = IoC.IocContainer.Get<IUnitOfWork>())
            {
                foreach (var metaData in uow.CyleVelDirectoryMetadataRepository.FindDefault())
                {
                    localizedDirectories.Add(metaData.DirectoryName);
                }
            }

            return localizedDirectories;
        }
    }
}
