/*
 * Contract that decides, for each root FolderMapping, whether a check is required.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
    public interface ICheckQuotaStrategy
    {
        bool CheckRequired(FolderMapping rootFolderMapping);
    }
}
