/*
 * Formats a file-count quota for display. Limit, used and available counts are turned into
 * translated text through the Preferences_Quota_Files entry, and "-" is shown when a value is zero
 * or negative. The translation manager is fetched once in the constructor, while the full-text
 * properties fetch it again on each read to prefix a label.
 */
using ZenneNor.CyleVel.i18n;
using System;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public class FilesQuotaPrettyPrinter : QuotaPrettyPrinter
  {
    private readonly ITranslationManager translationManager;

    public FilesQuotaPrettyPrinter(Quota quota) : base(quota)
    {
      this.translationManager = IoC.IocContainer.Get<ITranslationManager>();
    }

    public override string LimitPretty
    {
      get
      {
        return this.Quota.Limit <= 0 ? "-" : (string) this.translationManager.Translate("Preferences_Quota_Files", this.Quota.Limit.ToString());
      }
    }

    public override string UsedPretty
    {
      get
      {
        return this.Quota.Used <= 0 ? "-" : (string) this.translationManager.Translate("Preferences_Quota_Files", this.Quota.Used.ToString());
      }
    }

    public override string UsedPercentPretty
    {
      get
      {
        // "-" appears only when limit and used are both zero. A zero limit with some use still
        // prints the percentage.
        return this.Quota.Limit == 0L && this.Quota.Used == 0 ? "-" : this.Quota.UsedPercent.ToString() + "%";
      }
    }

    public override string AvailablePretty
    {
      get
      {
        return this.Quota.Available <= 0 ? "-" : (string) this.translationManager.Translate("Preferences_Quota_Files", this.Quota.Available.ToString());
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
