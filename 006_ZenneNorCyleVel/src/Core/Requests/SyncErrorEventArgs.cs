/*
 * Carries the single synchronization error that a NewError event reports.
 */
using System;
using ZenneNor.CyleVel.Core.FileSystem;


namespace ZenneNor.CyleVel.Core.Requests
{
    public class SyncErrorEventArgs : EventArgs
    {
        public CyleVelSynchronizationError Error { get; set; }
    }
}
