/*
 * Event-handler delegate that pairs a sender with SessionExpiredEventArgs.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void SessionExpiredEventHandler(object seder, SessionExpiredEventArgs e);
}
