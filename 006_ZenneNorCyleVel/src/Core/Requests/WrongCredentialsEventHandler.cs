/*
 * Event-handler delegate that pairs a sender with WrongCredentialsEventArgs.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void WrongCredentialsEventHandler(object sender, WrongCredentialsEventArgs e);
}
