/*
 * Event-handler delegate that pairs a sender with NetworkStatusChangedArgs.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
