/*
 * Event-handler delegate that pairs a sender with RequestEventArgs.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void RequestQueueEventHandler(object sender, RequestEventArgs e);
}
