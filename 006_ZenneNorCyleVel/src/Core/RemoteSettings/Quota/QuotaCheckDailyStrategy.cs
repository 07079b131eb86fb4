/*
 * Allows at most one quota check per folder mapping per UTC calendar day. The time of the last
 * allowed check is kept per mapping in an in-memory dictionary. A check at 23:50 UTC therefore
 * still permits another at 00:10.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public class QuotaCheckDailyStrategy : ICheckQuotaStrategy
  {
    private readonly Dictionary<FolderMapping, DateTime> lastChecks = new Dictionary<FolderMapping, DateTime>();

    public bool CheckRequired(FolderMapping rootFolderMapping)
    {
      DateTime dateTime = this.lastChecks.ContainsKey(rootFolderMapping) ? this.lastChecks[rootFolderMapping] : DateTime.MinValue;
      if (!(dateTime == DateTime.MinValue) && dateTime.Date == DateTime.UtcNow.Date)
        return false;
      this.lastChecks[rootFolderMapping] = DateTime.UtcNow;
      return true;
    }
  }
}
