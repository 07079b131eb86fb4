/*
 * Allows at most one update per folder mapping per UTC calendar day, keeping the last approved
 * check in memory only, so a restart allows a new check.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Update.Check
{
    public class DailyUpdateStrategy : IUpdateStrategy
    {
        readonly Dictionary<FolderMapping,DateTime> lastChecks = new Dictionary<FolderMapping, DateTime>();

        public bool ShouldUpdate(FolderMapping rootFolderMapping)
        {
            var lastCheck = lastChecks.ContainsKey(rootFolderMapping) ? lastChecks[rootFolderMapping] : DateTime.MinValue;
            // E.g. approved at 23:50 UTC and asked again at 00:10 UTC: the dates differ, so it
            // returns true.
            if(lastCheck == DateTime.MinValue || lastCheck.Date != DateTime.UtcNow.Date)
            {
                lastChecks[rootFolderMapping] = DateTime.UtcNow;
                return true;
            }
            return false;
        }
    }
}
