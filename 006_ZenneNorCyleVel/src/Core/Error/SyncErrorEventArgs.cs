/*
 * Event payload for a synchronization error: the error, the matching rule and two flags, all
 * settable, defaulting to null and false.
 */
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using System;

namespace ZenneNor.CyleVel.Core.Error
{
    public class SyncErrorEventArgs : EventArgs
    {
        public AbstractSynchronizationError Error { get; set; }

        public ErrorHandlingRule ErrorRule { get; set; }

        public bool WarnUser { get; set; }

        public bool SynchronizationStopped { get; set; }
    }
}
