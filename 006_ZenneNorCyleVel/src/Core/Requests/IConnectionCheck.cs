/*
 * Internal contract with a bool connection query and an availability change event.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    internal interface IConnectionCheck
    {
        event InternetAvailabilityChangedEventHandler AvailabilityChanged;

        bool IsConnected();
    }
}
