/*
 * Check strategy that requests a quota check on every call, for any folder mapping.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public class QuotaCheckAllwaysStrategy : ICheckQuotaStrategy
  {
    public bool CheckRequired(FolderMapping rootFolderMapping)
    {
      return true;
    }
  }
}
