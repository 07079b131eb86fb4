/*
 * Base for quota formatters. It holds the quota given at construction and declares the display
 * strings and numeric percentage that each quota type supplies.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
  public abstract class QuotaPrettyPrinter
  {
    /// <summary>
    /// Set only by the constructor.
    /// </summary>
    public Quota Quota { get; private set; }

    protected QuotaPrettyPrinter(Quota quota)
    {
      this.Quota = quota;
    }

    public abstract string LimitPretty  { get; }

    public abstract string UsedPretty { get; }

    public abstract string UsedPercentPretty { get; }

    public abstract string AvailablePretty { get; }

    public abstract double UsedPercentDoublePretty { get; }

    public abstract string LimitFullTextPretty { get; }

    public abstract string AvailableFullTextPretty { get; }
  }
}
