/*
 * Decides which account folders get a localized display name and lists every such folder across
 * all accounts. Under this definition, application directories are never localized and main
 * directories always are. Any other folder is localized only when its stored metadata marks it as
 * a default folder and its path lies under the my-files path.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.i18n
{
    public class AccountsDirectoriesLocalizingDefinition : IDirectoryLocalizingDefinition
    {
        public bool IsDirectoryLocalized(string path)
        {
            string name = new Alphaleonis.Win32.Filesystem.DirectoryInfo(path).Name;

            // This check runs first, so a name found in both lists is treated as not localized.
            if (Globals.ApplicationDirectories.Contains(name))
            {
                return false;
            }

            if (Globals.MainDirectories.Contains(name))
            {
                return true;
            }

            using (var uow = IoC.IocContainer.Get<DAL.IUnitOfWork>())
            {
                CyleVelDirectoryMetaData metaData = uow.CyleVelDirectoryMetadataRepository.FindByName(path);
                if (metaData != null)
                {
                    // The metadata is looked up by full path. The default flag alone is not
                    // enough; the path must also contain MyFilesString.
                    return metaData.DefaultFolder && path.Contains(Globals.MyFilesString);
                }
            }

            return false;
        }

        public IEnumerable<string> GetAllLocalizedDirectories()
        {
            var results = new List<string>();

            var definitionSet = IoC.IocContainer.Get<IDirectoryLocalizingDefinitionSet>();

            foreach (var account in DirectoryManager.Instance.Accounts)
            {
                // Scans three levels below each account root, or one level when the configured
                // Company is OBS.
                foreach (var directory in account.MainFolderPath.GetDirectories(IoC.IocContainer.Get<Configuration.IConfiguration>().Company != "OBS" ? 3 : 1))
                {
                    // Asks the whole definition set, not this definition alone, and passes the
                    // path with a trailing backslash; the unchanged path is what gets returned.
                    if (definitionSet.IsDirectoryLocalized(directory.EndsWith("\\") ? directory : directory + "\\"))
                    {
                        results.Add(directory);
                    }
                }
            }

            return results;
        }
    }
}
