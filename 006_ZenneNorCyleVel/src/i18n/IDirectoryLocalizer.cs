/*
 * Localizes directories, either one local path or the folders of whole accounts.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.i18n
{
    public interface IDirectoryLocalizer
    {
        bool LocalizeDirectory(string localPath);

        /// <summary>
        /// Depth defaults to 65534; accounts is params, so it may be passed singly or left empty.
        /// </summary>
        bool LocalizeAccounts(int depth = 65534, params Account[] accounts);
    }
}
