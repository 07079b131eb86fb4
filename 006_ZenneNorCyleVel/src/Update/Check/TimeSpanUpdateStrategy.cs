/*
 * Approves an update once at least the configured span has passed since the last approved check,
 * storing that time under the current user's registry key; the folder mapping argument is ignored,
 * so all mappings share one timestamp.
 */
using System;
using Microsoft.Win32;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Update.Check
{
    public class TimeSpanUpdateStrategy : IUpdateStrategy
    {
        private readonly TimeSpan timeSpan;
        private const string LastCheckKeyName = @"Software\ZenneNor\CyleVel\";
        private const string LastCheckValueName = @"LastUpdateCheck";
        public TimeSpanUpdateStrategy(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        private DateTime GetLastCheck()
        {
            var regKey = Registry.CurrentUser.OpenSubKey(LastCheckKeyName, false);
            if (regKey == null)
            {
                // MinValue plus a span of days or hours is long past, so the first call returns
                // true.
                return DateTime.MinValue;
            }
            var lastUpdateCheck = regKey.GetValue(LastCheckValueName);
            regKey.Close();
            if(lastUpdateCheck != null)
            {
                return DateTime.Parse(lastUpdateCheck.ToString());    
            }
            return DateTime.MinValue;
        }

        private void SetLastCheck(DateTime lastCheck)
        {
            var regKey = Registry.CurrentUser.CreateSubKey(LastCheckKeyName);
            regKey.SetValue(LastCheckValueName, lastCheck.ToString());
            regKey.Close();
        }

        public bool ShouldUpdate(FolderMapping rootFolderMapping)
        {
            var lastCheck = GetLastCheck();
            var nextCheckDue = lastCheck.Add(timeSpan);
            // Times are local. E.g. with a span of one day and a last check stored yesterday at
            // 10:00, the check is due today at 10:00, so a call at 09:30 returns false and one at
            // 10:30 returns true and stores the new time.
            if (nextCheckDue < DateTime.Now)
            {
                SetLastCheck(DateTime.Now);
                return true;
            }
            return false;
        }
    }
}
