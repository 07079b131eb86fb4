/*
 * Runs a background loop that repeatedly sends a DriveListenRequest for one root folder mapping or
 * for a set of them, and raises PushNotification with the returned actions, split per root when
 * several roots are watched. Start spawns the polling thread, Stop clears the running flag and
 * cancels the token source, and Started and Finished bracket the loop. After a non-web failure the
 * thread waits on locker, either until the connection check reports the network is back or until a
 * one-shot retry timer fires after a delay taken from the matched error-handling rule. Both wake
 * it through Monitor.Pulse on the same lock. Web failures are reported to the error manager and
 * end the loop.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Security.Policy;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;

    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.Error;
    using ZenneNor.CyleVel.Core.Error.ErrorHandling;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.Public;
    using ZenneNor.Public.Ajax;
    using ZenneNor.Public.Ajax.Drive;

    using Timer = System.Timers.Timer;

    public class LongPolling
    {
        /// <summary>
        /// Monitor object the polling thread waits on while suspended or backing off; the retry
        /// timer and the availability handler pulse it to wake that thread.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Guards isTimerRunning inside the timer callback.
        /// </summary>
        private readonly object timerLocker = new object();

        /// <summary>
        /// Read once from the container at construction; in single-root mode the root's remote
        /// folder id is appended to it for each request.
        /// </summary>
        private readonly string pushToken;

        /// <summary>
        /// One-shot timer (AutoReset is false) whose interval is set before every retry wait, so
        /// the 60 second value from the constructors is overwritten each time.
        /// </summary>
        private readonly Timer retryTimer;

        /// <summary>
        /// Set only by the single-root constructor; when it is null, rootFolders is used and
        /// notifications are split per root.
        /// </summary>
        public FileSystem.FolderMapping rootFolder;

        private readonly FileSystem.FolderMapping[] rootFolders;

        /// <summary>
        /// Loop condition for LongPoll; cleared by Stop, by any web failure, by a rule that forbids
        /// retry, or when no account is found.
        /// </summary>
        private bool isRunning;

        private bool isTimerRunning;

        private Thread pollingThread;

        /// <summary>
        /// Number of consecutive retries, used as the exponent of the backoff; reset to 0 after
        /// every request that returns without an exception.
        /// </summary>
        private int retryCounter;

        private CancellationTokenSource cts;

        private CancellationToken ct;

        /// <summary>
        /// Set true at the start of each attempt and false on failures or when no account is
        /// available.
        /// </summary>
        public bool IsPolling { get; private set; }

        internal event LongPollingEventHandler PushNotification;

        internal event LongPollingEventHandler Finished;

        internal event LongPollingEventHandler Started;

        /// <summary>
        /// Single-root mode: the timer and event wiring match the array constructor, only
        /// rootFolder is stored.
        /// </summary>
        public LongPolling(FileSystem.FolderMapping rootFolderMapping)
        {
            this.retryTimer = new Timer(60 * 1000);
            this.retryTimer.Elapsed += this.RetryTimerElapsed;
            this.retryTimer.AutoReset = false;           
            this.isTimerRunning = false;
            this.rootFolder = rootFolderMapping;
            this.pushToken = IocContainer.Get<IPushToken>().PushToken;
            // Subscribing here lets a restored connection wake a thread suspended in LongPoll.
            IocContainer.Get<IConnectionCheck>().AvailabilityChanged += this.LongPolling_AvailabilityChanged;
        }

        public LongPolling(FileSystem.FolderMapping[] rootFolderMappings)
        {
            this.retryTimer = new Timer(60 * 1000); // 60*1000 = 1 minute
            this.retryTimer.Elapsed += this.RetryTimerElapsed;
            this.retryTimer.AutoReset = false;
            this.isTimerRunning = false;
            this.rootFolders = rootFolderMappings;
            this.pushToken = IocContainer.Get<IPushToken>().PushToken;
            IocContainer.Get<IConnectionCheck>().AvailabilityChanged += this.LongPolling_AvailabilityChanged;
        }

        protected virtual void OnPushNotification(DriveAction<DirectoryVersion>[] actions)
        {
            var handler = this.PushNotification;
            if (handler != null)
            {
                if (this.rootFolder != null)
                {
                    handler(this, new LongPollingEventArgs(this.rootFolder) { Actions = actions });
                }
                else
                {
                    // Actions are grouped by their Root value, so a response mixing two roots
                    // yields two events, each carrying only its own actions in their original
                    // order.
                    var actionsByRootFolder = from x in actions.ToList() 
                                              group x by x.Root;

                    foreach (var actionList in actionsByRootFolder)
                    {
                        // List.Find yields null when no mapping has the group's remote folder id,
                        // and that null is passed into the event args.
                        var matchingRootFolder = this.rootFolders.ToList().Find(x => x.RemoteFolderId == actionList.Key);

                        handler(this, new LongPollingEventArgs(matchingRootFolder) { Actions = actionList.ToArray() });
                    }
                }
            }
        }

        /// <summary>
        /// Called by the connection check; the handler is async void, so any failure is caught and
        /// logged here rather than propagated.
        /// </summary>
        private async void LongPolling_AvailabilityChanged(object sender, InternetAvailabilityChangedEventHandlerArgs e)
        {
            try
            {
                if (e.IsConnected)
                {
                    Logger.Info("Network is available again: resuming long polling");
                    // The delay comes before the pulse, so the polling thread resumes at least
                    // five seconds after the connection event.
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    lock (this.locker)
                    {
                        // Pulse releases the polling thread if it is in Monitor.Wait; with no
                        // waiter the pulse is not remembered.
                        Monitor.Pulse(this.locker);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        protected virtual void OnFinished(LongPollingEventArgs args)
        {
            var handler = this.Finished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnStarted(LongPollingEventArgs args)
        {
            var handler = this.Started;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void Start()
        {
            // Only one polling thread is created; a second Start while the thread reference is set
            // does nothing.
            if (!this.isRunning && this.pollingThread == null)
            {
                this.pollingThread = new Thread(this.LongPoll) { IsBackground = true };
                this.pollingThread.Start();
            }
        }

        /// <summary>
        /// Stop does not pulse locker, so a thread waiting on a retry or on the network leaves only
        /// after the next timer or availability pulse, then sees isRunning false.
        /// </summary>
        public void Stop()
        {
            this.isRunning = false;
            this.cts?.Cancel();
            // Clearing the reference lets a later Start create a fresh thread.
            this.pollingThread = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread once the backoff interval has passed.
        /// </summary>
        private void RetryTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.timerLocker)
            {
                this.retryTimer.Stop();
                this.isTimerRunning = false;
            }

            // Taking locker here blocks until LongPoll has entered Monitor.Wait, because LongPoll
            // starts the timer while holding the same lock.
            lock (this.locker)
            {
                Monitor.Pulse(this.locker);
            }
        }

        private void LongPoll()
        {
            // Created on the polling thread at each run; Stop cancels whichever source was stored
            // last.
            this.cts = new CancellationTokenSource();
            this.ct = this.cts.Token;
            // The account and executor come from this mapping: the single root, or the first of
            // the array in multi-root mode.
            var accountFolder = this.rootFolder ?? this.rootFolders?.FirstOrDefault();

            this.isRunning = true;
            // In multi-root mode rootFolder is null, so Started and Finished carry a null mapping.
            this.OnStarted(new LongPollingEventArgs(this.rootFolder));
            while (this.isRunning)
            {
                if (accountFolder != null && accountFolder.Account != null)
                {
                    this.IsPolling = true;
                    try
                    {
                        DriveListenRequest request;

                        if (this.rootFolder != null)
                        {
                            // root folder is set
                            var userPushToken = this.pushToken + this.rootFolder.RemoteFolderId;
                            // Single root: the push token is extended with the remote folder id,
                            // e.g. token T and folder 42 give T42.
                            request = new DriveListenRequest(this.rootFolder.RemoteFolderId, userPushToken, 7, "separate");
                        }
                        else
                        {
                            // Multi-root: no single folder or token; instead the request lists
                            // every root's remote folder id.
                            request = new DriveListenRequest(null, null, 7, "separate");
                            request.RootFolderIDs = this.rootFolders.Select(x => x.RemoteFolderId).ToArray();
                        }

                        var connectionManager = IocContainer.Get<IConnectionManager>();
                        var executor = connectionManager.GetExecutor(accountFolder.Account, true);

                        // The request runs on a new Executor constructed from the one the
                        // connection manager returns for the account.
                        var clonedExecutor = new Executor(executor);
                        DriveListenResponse response;
                        // Blocks until the server answers; a null or empty action list just loops
                        // into a new request.
                        response = request.GetResponse(clonedExecutor);
                        this.retryCounter = 0;
                        if (response != null && response.Actions != null && response.Actions.Length > 0)
                        {
                            this.OnPushNotification(response.Actions);
                        }
                        else
                        {
                            Logger.Info("Received empty action list from longpolling. Restarting longpolling...");
                        }
                    }
                    catch (WebException e)
                    {
                        Logger.Error("Error longpolling (webexception): " + e.Message);
                        Logger.Verbose(e.StackTrace);

                        AbstractSynchronizationError error = null;
                        // The error type depends on e.Response: an HttpWebResponse or no response
                        // at all; any other response type leaves error null.
                        if (e.Response is HttpWebResponse)
                        {
                            error = new HttpProtocolSynchronizationError(this.rootFolder, e, "\\", string.Empty, "client");
                        }

                        if (e.Response == null)
                        {
                            error = new HttpProtocolSynchronizationWithoutResponseError(this.rootFolder, e, "\\", string.Empty, "client");
                        }

                        // Handle the error..
                        var matchingRule = IocContainer.Get<IErrorHandlingRuleDefinitionSet>().FindMatchingRule(error);

                        // With a matching rule the second AddError argument is false only when the
                        // rule's MatchValue prints as 408; without a rule it is true.
                        if (error != null && matchingRule != null)
                        {
                            IocContainer.Get<IErrorManager>()
                                .AddError(
                                    error,
                                    matchingRule?.MatchValue.ToString() != "408",
                                    true);
                        }
                        else
                        {
                            IocContainer.Get<IErrorManager>()
                                .AddError(error, true, true);
                        }

                        // Web failures never retry here: the loop ends after the error is
                        // recorded.
                        this.isRunning = false;
                        this.IsPolling = false;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                        this.IsPolling = false;

                        // Non-web failures first check connectivity; if offline, no error is
                        // recorded and the thread waits for a pulse from the availability handler
                        // or the retry timer.
                        if (!IocContainer.Get<IConnectionCheck>().IsConnected())
                        {
                            Logger.Error("Network is not available.  \r\n                              Long polling has been suspended until the   \r\n                              network is available again.");
                            lock (this.locker)
                            {
                                Monitor.Wait(this.locker);
                            }
                        }
                        else
                        {
                            // don't add error if you have already connection problems
                            Logger.Error("Error during long polling: " + e.Message);

                            var error = new LongPollingErrorSynchronizationError(
                                this.rootFolder,
                                e,
                                "\\",
                                string.Empty,
                                "client");

                            var oxException = e as OXException;
                            // A message containing SES-0203 is recorded as a local exception error
                            // naming the account folder instead of the long polling error; the
                            // rule lookup below still uses the long polling error.
                            if (oxException != null && oxException.Message.Contains("SES-0203"))
                            {
                                var uknownSubCrptionError = new LocalExceptionSynchronizationError(this.rootFolder, e, accountFolder.RemoteFolderName, string.Empty, "client");
                                IocContainer.Get<IErrorManager>().AddError(uknownSubCrptionError, true, true);
                            }
                            else
                            {
                                IocContainer.Get<IErrorManager>().AddError(error, true, true);
                            }

                            // Handle the error..
                            var matchingRule = IocContainer.Get<IErrorHandlingRuleDefinitionSet>().FindMatchingRule(error);
                            // Worked backoff: with DelayTime 1000 and factor 2, retry counters 0,
                            // 1, 2 give 1, 1000, 2000 ms when the instant first retry is on, and
                            // 1000, 2000, 4000 ms when it is off.
                            if (matchingRule.Retry)
                            {
                                double retryTime;
                                if (matchingRule.InstantRetryOnFirstAttempt && this.retryCounter == 0)
                                {
                                    retryTime = 1;
                                }
                                else
                                {
                                    retryTime = matchingRule.DelayTime * Math.Pow(matchingRule.DelayTimeIncreaseFactor, matchingRule.InstantRetryOnFirstAttempt ? this.retryCounter - 1 : this.retryCounter);
                                }

                                // System.Timers.Timer rejects an interval of zero, so a computed 0
                                // becomes 1 ms.
                                this.retryTimer.Interval = retryTime == 0 ? 1 : retryTime;
                                Logger.Error(string.Format("Retrying long polling in {0} milliseconds...", this.retryTimer.Interval));
                                this.isTimerRunning = true;
                                // Starting the timer inside the lock means its callback cannot
                                // pulse before Wait has released the lock, so the wake-up is not
                                // lost.
                                lock (this.locker)
                                {
                                    this.retryTimer.Start();
                                    Monitor.Wait(this.locker);
                                }

                                // Stop may have cleared isRunning during the wait; the while
                                // condition then ends the loop.
                                if (this.isRunning)
                                {
                                    Logger.Info("Retrying long polling");
                                }

                                // Incremented after the wait, so the next failure uses the next
                                // power of the factor.
                                this.retryCounter++;
                            }
                            else
                            {
                                Logger.Error("Stopping long polling.");
                                this.isRunning = false;
                            }
                        }
                    }
                }
                else
                {
                    // Without an account no request can be built, so the loop ends instead of
                    // spinning.
                    Logger.Verbose("Longpolling: Account is null (" + accountFolder?.ShortDescription + ")");
                    this.isRunning = false;
                    this.IsPolling = false;
                }
            }

            Logger.Info("long polling stopped.");
            // Finished is raised on the polling thread after the loop exits for any reason.
            this.OnFinished(new LongPollingEventArgs(this.rootFolder));
        }

        /// <summary>
        /// Copies only the local path and remote name onto the existing rootFolder object, keeping
        /// its remote id; this needs single-root mode, since rootFolder is null otherwise.
        /// </summary>
        public void UpdateRootFolder(FileSystem.FolderMapping mapping)
        {
            this.rootFolder.LocalFolderPath = mapping.LocalFolderPath;
            this.rootFolder.RemoteFolderName = mapping.RemoteFolderName;
        }
    }
}
