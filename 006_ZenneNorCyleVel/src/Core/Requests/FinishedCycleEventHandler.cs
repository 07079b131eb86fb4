/*
 * Event-handler delegate that pairs a sender with FinishedCycleEventArgs.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void FinishedCycleEventHandler(object sender, FinishedCycleEventArgs e);
}
