/*
 * Event-handler delegate that pairs a sender with QuotaAccessEventArgs.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
    public delegate void QuotaAccessEventHandler(object sender, QuotaAccessEventArgs e);
}
