/*
 * Fetches quota figures for a synced folder mapping from the remote drive service and raises the
 * static QuotaWarning event when usage passes a configured percentage. CheckQuotaForStrategy asks
 * a strategy whether a check is due. CheckQuota then picks the restriction with the highest usage
 * and compares it with WarningBoundPercent. GetQuota converts the first restriction into the local
 * Quota type, and GetQuotaAsync does this on a new thread and hands the result, possibly null, to
 * a callback. Remote requests block on their Result.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using System;
using System.Threading;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public class QuotaAccessEventArgs : EventArgs
  {
    public string QuotaUrl { get; set; }

    public QuotaRestriction Restriction { get; set; }

    public int UsedInPercent { get; set; }

    public FolderMapping FolderMapping { get; set; }
  }

  public static class QuotaAccess
  {
    /// <summary>
    /// Read once from configuration on first use of the class; later assignments to
    /// WarningBoundPercent replace it.
    /// </summary>
    static QuotaAccess()
    {
      QuotaAccess.WarningBoundPercent = IocContainer.Get<IConfiguration>().QuotaWarningBoundary;
    }

    public static int WarningBoundPercent { get; set; }

    public static event QuotaAccessEventHandler QuotaWarning;

    /// <summary>
    /// A zero limit yields 0 instead of dividing by zero. Example: use 1 of limit 8 gives 12.5,
    /// which is rounded away from zero to 13.
    /// </summary>
    private static int GetUsedQuotaInPercent(QuotaRestriction restriction)
    {
      if (restriction.Limit == 0)
        return 0;
      return (int) Math.Round((double) ((float) restriction.Use / (float) restriction.Limit * 100f), MidpointRounding.AwayFromZero);
    }

    private static void OnQuotaWarning(FolderMapping folderMapping, string quotaUrl, QuotaRestriction restriction, int usedPercent)
    {
      QuotaAccessEventHandler quotaWarning = QuotaAccess.QuotaWarning;
      if (quotaWarning == null)
        return;
      QuotaAccessEventArgs args = new QuotaAccessEventArgs();
      args.FolderMapping = folderMapping;
      args.QuotaUrl = quotaUrl;
      args.Restriction = restriction;
      args.UsedInPercent = usedPercent;
      // The sender is null because the class is static.
      quotaWarning(null, args);
    }

    private static void CheckQuota(FolderMapping rootFolder)
    {
      QuotaRestriction highestRestriction = null;
      Public.Ajax.Drive.Quota internalQuota = QuotaAccess.GetQuotaInternal(rootFolder);
      foreach (QuotaRestriction restriction in internalQuota.Restrictions)
      {
        // The comparison is strict, so on ties the earlier restriction is kept.
        if (highestRestriction == null || QuotaAccess.GetUsedQuotaInPercent(restriction) > QuotaAccess.GetUsedQuotaInPercent(highestRestriction))
          highestRestriction = restriction;
      }
      // With no restrictions there is nothing to warn about.
      if (highestRestriction == null)
        return;
      int usedQuotaInPercent = QuotaAccess.GetUsedQuotaInPercent(highestRestriction);
      // Warns only strictly above the bound. With a bound of 80, 80% stays silent and 81% warns.
      if (usedQuotaInPercent <= QuotaAccess.WarningBoundPercent)
        return;
      QuotaAccess.OnQuotaWarning(rootFolder, internalQuota.ManageLink, highestRestriction, usedQuotaInPercent);
    }

    private static Public.Ajax.Drive.Quota GetQuotaInternal(FolderMapping rootFolder)
    {
      Executor executor = IocContainer.Get<IConnectionManager>().GetExecutor(rootFolder.Account, true);
      // Blocks the calling thread until the response arrives.
      return new DriveQuotaRequest(rootFolder.RemoteFolderId, 7).GetResponse(executor).Result;
    }

    public static ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota GetQuota(FolderMapping rootFolder)
    {
      try
      {
        Public.Ajax.Drive.Quota quotaInternal = QuotaAccess.GetQuotaInternal(rootFolder);
        if (quotaInternal != null)
        {
          ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota quota = new ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota(quotaInternal.Restrictions[0].Type)
          {
            Link = quotaInternal.ManageLink
          };
          if (quotaInternal.Restrictions.Length > 0)
          {
            quota.Limit = quotaInternal.Restrictions[0].Limit;
            quota.Used = quotaInternal.Restrictions[0].Use;
          }
          return quota;
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and null is returned, so callers must handle a null quota.
        Logger.Error(ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
      return null;
    }

    private static void GetQuotaAsyncInternal(object param)
    {
      object[] arguments = (object[]) param;
      FolderMapping folderMapping = (FolderMapping) arguments[0];
      Action<ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota> action = (Action<ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota>) arguments[1];
      action(QuotaAccess.GetQuota(folderMapping));
    }

    public static void GetQuotaAsync(FolderMapping rootFolder, Action<ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota> callback)
    {
      // The mapping and the callback travel as an object array. The callback runs on the new
      // thread, not on the caller's thread.
      new Thread(new ParameterizedThreadStart(QuotaAccess.GetQuotaAsyncInternal)).Start(new object[] { rootFolder, callback });
    }

    public static void CheckQuotaForStrategy(FolderMapping rootFolder, ICheckQuotaStrategy checkQuotaStrategy)
    {
      if (!checkQuotaStrategy.CheckRequired(rootFolder))
        return;
      try
      {
        QuotaAccess.CheckQuota(rootFolder);
      }
      catch (Exception ex)
      {
        // Errors are logged per mapping and not rethrown, so a failing check does not propagate to
        // the caller.
        Logger.Error("An error occured while checking quota for foldermapping \"" + rootFolder.ShortDescription + "\": " + ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }
  }
}
