/*
 * Event-handler delegate whose sender is typed as LongPolling rather than object.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void LongPollingEventHandler(LongPolling sender, LongPollingEventArgs args);
}
