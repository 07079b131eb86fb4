/*
 * Contract for collecting synchronization errors: AddError records an error and raises NewError,
 * Errors exposes the known errors read-only, and ClearErrors empties them.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZenneNor.CyleVel.Core.Requests
{
    public delegate void ErrorManagerEventHandler(object sender, SyncErrorEventArgs e);

    public interface IErrorManager
    {

        /// <summary>
        /// The errors known by the error manager.
        /// </summary>
        IReadOnlyCollection<CyleVelSynchronizationError> Errors { get; }

        /// <summary>
        /// Invoked when a new error is added by AddError.
        /// </summary>
        event ErrorManagerEventHandler NewError;

        /// <summary>
        /// By default an added error is saved persistently and does not trigger a new
        /// synchronization attempt.
        /// </summary>
        void AddError(CyleVelSynchronizationError error, bool savePersistent = true, bool retrySynchronization = false);

        void ClearErrors();
    }

}
