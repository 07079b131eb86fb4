/*
 * Event-handler delegate that pairs a sender with InternetAvailabilityChangedEventHandlerArgs.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void InternetAvailabilityChangedEventHandler(object sender,
        InternetAvailabilityChangedEventHandlerArgs args);
}
