/*
 * Chooses the formatter matching the quota's type: file-count quotas get FilesQuotaPrettyPrinter
 * and storage quotas get StorageQuotaPrettyPrinter. A null quota throws ArgumentNullException, and
 * any other type throws ArgumentException.
 */
using ZenneNor.Public.Ajax.Drive;
using System;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public static class QuotaPrettyPrinterFactory
  {
    public static QuotaPrettyPrinter CreatePrettyPrinter(ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota quota)
    {
      if (quota == null)
        throw new ArgumentNullException("quota");
      if (quota.Type == QuotaType.File)
        return new FilesQuotaPrettyPrinter(quota);
      if (quota.Type == QuotaType.Storage)
        return new StorageQuotaPrettyPrinter(quota);
      throw new ArgumentException(string.Format("Cannot create PrettyPrinter for unknown quota type {0}", quota.Type), "quota");
    }
  }
}
