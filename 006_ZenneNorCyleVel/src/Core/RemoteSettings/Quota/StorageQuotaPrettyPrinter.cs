/*
 * Formats a storage quota in bytes for display. Limit, used and available sizes are passed through
 * BytePrettyPinter.ToAppropriated, and "-" is shown for values of zero or below. The amounts need
 * no translation. Only the full-text properties fetch the translation manager, on each read, to
 * prefix a translated label.
 */
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.i18n;
using System;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public class StorageQuotaPrettyPrinter : QuotaPrettyPrinter
  {
    public StorageQuotaPrettyPrinter(ZenneNor.CyleVel.Core.RemoteSettings.Quota.Quota quota) : base(quota)
    {
    }

    public override string LimitPretty
    {
      get
      {
        return this.Quota.Limit <= 0L ? "-" : BytePrettyPinter.ToAppropriated(this.Quota.Limit);
      }
    }

    public override string UsedPretty
    {
      get
      {
        return this.Quota.Used <= 0L ? "-" : BytePrettyPinter.ToAppropriated(this.Quota.Used);
      }
    }

    public override string UsedPercentPretty
    {
      get
      {
        // "-" appears only when limit and used are both zero. Otherwise the percentage is printed,
        // even when the limit is zero.
        return this.Quota.Limit == 0L && this.Quota.Used == 0L ? "-" : this.Quota.UsedPercent.ToString() + "%";
      }
    }

    public override string AvailablePretty
    {
      get
      {
        return this.Quota.Available <= 0L ? "-" : BytePrettyPinter.ToAppropriated(this.Quota.Available);
      }
    }

    public override double UsedPercentDoublePretty
    {
      get
      {
        return Convert.ToDouble(this.Quota.UsedPercent);
      }
    }

    public override string LimitFullTextPretty
    {
      get
      {
        // The translated label is followed by a space and LimitPretty, so a non-positive limit
        // yields the label followed by "-".
        return string.Format("{0} {1}", IoC.IocContainer.Get<ITranslationManager>().Translate("Preferences_Quota_Available").ToString(), this.LimitPretty);
      }
    }

    public override string AvailableFullTextPretty
    {
      get
      {
        return string.Format("{0} {1}", IoC.IocContainer.Get<ITranslationManager>().Translate("Preferences_Quota_Free").ToString(), this.AvailablePretty);
      }
    }
  }
}
