/*
 * Collects synchronization errors in memory, optionally stores them in the database, and tells
 * subscribers about each one. It can also schedule a delayed retry. A retry starts a one-shot
 * timer whose interval comes from the registered wait-time strategy for the next attempt number.
 * When it fires, the manager waits for the synchronization manager to stop, restarts whatever is
 * not running and syncs everything. The attempt count grows with each scheduled retry and drops to
 * zero after a successful cycle, so the delays start over.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Configuration;
using System.Timers;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class DefaultErrorManager : IErrorManager
    {
        /// <summary>
        /// Initial interval only; each scheduled retry replaces it with the strategy's value.
        /// </summary>
        private const double ErrorRetryTime = 60000.0; //ms
        private readonly IConfiguration configuration;
        private readonly List<CyleVelSynchronizationError> errorList = new List<CyleVelSynchronizationError>();
        private readonly object locker = new object();
        /// <summary>
        /// Resolved on the first AddError, not in the constructor. The timer also starts only from
        /// AddError, so the elapsed handler never runs before this is set.
        /// </summary>
        private ISynchronizationManager synchronizationManager;
        private readonly Timer retryTimer;
        private bool isTimerRunning;
        /// <summary>
        /// Retries scheduled since the last successful cycle; it is incremented before the strategy
        /// is asked, so the first retry requests attempt 1.
        /// </summary>
        private int attemptCount;

        public DefaultErrorManager(IConfiguration configuration)
        {
            this.configuration = configuration;
            retryTimer = new Timer(ErrorRetryTime);
            retryTimer.Elapsed += RetryTimerElapsed;
            retryTimer.AutoReset = false;
            isTimerRunning = false;
        }

        void RetryTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The flag is cleared before restarting, so an error reported during the restart can
            // schedule the next retry.
            lock (locker)
            {
                retryTimer.Stop();
                isTimerRunning = false;
            }

            synchronizationManager.WaitForStop();

            if (!synchronizationManager.IsRunning)
            {
                synchronizationManager.StartWork();
            }
            if (!synchronizationManager.IsPolling)
            {
                synchronizationManager.StartPolling(configuration.PollingInterval);
            }
            if (!synchronizationManager.IsLongPolling)
            {
                synchronizationManager.StartLongPolling();
            }
            synchronizationManager.SynchronizeAllAsync();
        }

        private void synchronizationManager_FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            // Only a successful cycle resets the count. Until then, an exponential strategy with
            // 1000 ms and factor 2 gives delays of 1000, 2000, 4000 ms.
            if (e.Synchronized)
            {
                attemptCount = 0;
            }
        }

        public IReadOnlyCollection<CyleVelSynchronizationError> Errors
        {
            // A read-only wrapper over the live list, so it reflects later additions and
            // ClearErrors.
            get { return errorList.AsReadOnly(); }
        }

        public event ErrorManagerEventHandler NewError;

        public void AddError(CyleVelSynchronizationError error, bool savePersistent = true, bool retrySynchronization = false)
        {
            if (synchronizationManager == null)
            {
                synchronizationManager = IocContainer.Get<ISynchronizationManager>();
                synchronizationManager.FinishedCycle += synchronizationManager_FinishedCycle;
            }

            errorList.Add(error);

            // A persistent error is written and saved in its own unit of work before subscribers
            // hear of it.
            if (savePersistent)
            {
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    unitOfWork.CyleVelSynchronizationErrorRepostiory.Create(error);
                    unitOfWork.SaveChanges();
                }
            }

            if (retrySynchronization)
            {
                lock (locker)
                {
                    // While a retry is pending, further retry requests are ignored, so a burst of
                    // errors leads to one retry and one increment of the attempt count.
                    if (!isTimerRunning)
                    {
						Logger.Verbose(string.Format("Getting retry interval from current wait-time-strategy for retry attempt {0}...",attemptCount));

                        IErrorRetryWaitTimeStrategy currentWaitTimeStategy = 
                            IocContainer.Get<IErrorRetryWaitTimeStrategy>();

                        retryTimer.Interval = currentWaitTimeStategy.GetInterval(++attemptCount);
                        Logger.Info(string.Format("DefaultErrorManager: Retrying in {0} milliseconds", retryTimer.Interval));
                        retryTimer.Start();
                        isTimerRunning = true;
                    }
                    else
                    {
                        Logger.Warning("Not retrying synchronization because we");
                    }
                }
            }

            // Raised for every error, whether or not it was stored or a retry was scheduled.
            OnNewError(new SyncErrorEventArgs {Error = error});
        }

        public void ClearErrors()
        {
            // Empties only the in-memory list; stored records stay in the database.
            errorList.Clear();
        }

        protected virtual void OnNewError(SyncErrorEventArgs args)
        {
            if (NewError != null)
                NewError(this, args);
        }
    }
}
