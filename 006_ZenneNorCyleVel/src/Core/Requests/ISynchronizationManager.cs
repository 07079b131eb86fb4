/*
 * Contract for the component that drives synchronization. It has state flags, a per-cycle limit,
 * access to the executor container, and many lifecycle, error and polling events. Its methods
 * start, stop, poll and long-poll, and synchronize all root folders or chosen ones.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests
{
    public interface ISynchronizationManager
    {
        bool IsRunning { get; }

        bool IsStopping { get; }

        bool IsSyncing { get; }

        bool IsPolling { get; }

        bool IsLongPolling { get; }

        uint MaxSyncsPerCycle { get; set; }

        IRequestExecutorContainer RequestExecutorContainer { get; }

        event RequestQueueEventHandler BeginCycle;

        event FinishedCycleEventHandler FinishedCycle;

        event RequestQueueEventHandler RequestError;

        event RequestQueueEventHandler RequestExecuting;

        event RequestQueueEventHandler RequestExecuted;

        event RequestQueueEventHandler RequestExecutedAll;

        event RequestQueueEventHandler Started;

        event RequestQueueEventHandler Stopping;

        event RequestQueueEventHandler Stopped;

        event SessionExpiredEventHandler SessionExpired;

        event WrongCredentialsEventHandler WrongCredentials;

        event LongPollingEventHandler LongPollingStarted;

        event LongPollingEventHandler LongPollingFinished;

        event LongPollingEventHandler PushNotifciationHandled;

        void StartWork();

        void StopWork();

        void ContinueWork();

        void WaitForStop();

        /// <summary>
        /// The interval is a plain int, so its unit is not carried by the type.
        /// </summary>
        void StartPolling(int interval);

        void StopPolling();

        void StartLongPolling();

        void StopLongPolling();

        bool SynchronizeAll();

        /// <summary>
        /// Because the parameter is params, callers may pass zero or more root folders, or an
        /// existing array.
        /// </summary>
        bool SynchronizeFolders(params FolderMapping[] rootFolders);

        /// <summary>
        /// The Async variants return void rather than a Task, so callers cannot await or observe
        /// their completion.
        /// </summary>
        void SynchronizeAllAsync();

        void SynchronizeFoldersAsync(params FolderMapping[] rootFolders);

        void SignalSessionExpired(Account account, FolderMapping rootFolderMapping);

        void SignalWrongCredentials(Account account);

        void Lock();

        void Unlock();

        void UpdateLongPolling(FolderMapping mapping);
    }
}
