/*
 * Turns incoming synchronization errors into user-facing behaviour by matching each error to an
 * error-handling rule. The rule decides the error's message text, whether it is stored, whether
 * synchronization stops, whether a retry is scheduled and whether the user is warned. AddError
 * enqueues errors and HandleQueue drains the queue under locker; an error whose message is already
 * listed counts as a repeat, and the stored rows of repeats are later trimmed to one per message.
 * Retries use a single one-shot timer with backoff counters per rule and folder or account. When
 * the timer fires, RetryTimerElapsed unpauses and logs in the error's account and restarts
 * synchronization, and a successful cycle reported through FinishedCycle resets that account's
 * counters. The ClearErrors overloads and RemoveErrorsOfLoginForAccount delete errors from both
 * the database and the in-memory list, and QueueTimerElapsed runs the same drain with a few
 * branches that differ.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IPC;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.Lists;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;
using FileNotFoundException = System.IO.FileNotFoundException;

namespace ZenneNor.CyleVel.Core.Error
{
    /// <summary>
    /// Used from the UI thread, from thread-pool tasks started by AddError and from the retry
    /// timer's thread; locker serialises queue drains and guards the retry state shared between
    /// them.
    /// </summary>
    internal class DefaultErrorManager : IErrorManager
    {
        /// <summary>
        /// Remembers how many retries have been scheduled for one pairing of rule and root folder,
        /// or of rule and account when the error has no root folder; the count picks the backoff
        /// exponent and is compared with the rule's MaxRetry.
        /// </summary>
        private class Retry
        {
            public ErrorHandlingRule ErrorHandlingRule { get; set; }

            /// <summary>
            /// Number of the next attempt for this pairing. A new entry starts one above the
            /// attempt just scheduled and each later scheduling adds one, so with
            /// InstantRetryOnFirstAttempt the entry reads 1, 2 and then 3 after the first three
            /// retries.
            /// </summary>
            public int RetryCounter { get; set; }

            /// <summary>
            /// Null when the error was not tied to a folder mapping; matching then falls back to
            /// the account id.
            /// </summary>
            public FolderMapping RootFolder { get; set; }

            /// <summary>
            /// Used by synchronizationManager_FinishedCycle to drop the counters of an account
            /// after a successful cycle, and by the scheduling code when RootFolder is null.
            /// </summary>
            public Account Account { get; set; }
        }

        /// <summary>
        /// Interval in milliseconds given to the timer at construction; each scheduled retry
        /// overwrites Interval before starting, so retries wait the rule-derived time instead.
        /// </summary>
        private const double ErrorRetryTime = 10 * 1000;

        /// <summary>
        /// Errors handled since the last clear, in arrival order. An incoming error whose
        /// ErrorData.Message equals one already here is treated as a repeat and skips all rule
        /// handling.
        /// </summary>
        private readonly List<AbstractSynchronizationError> errorList = new List<AbstractSynchronizationError>();

        /// <summary>
        /// Holds at most one error per message: the newest repeat replaces an older one, and after
        /// each drain its CreatedOn is copied onto the single database row kept for that message.
        /// </summary>
        private readonly List<AbstractSynchronizationError> duplicateErrorList = new List<AbstractSynchronizationError>();

        /// <summary>
        /// Single one-shot timer, so only one retry can be pending at a time; isTimerRunning
        /// mirrors whether it is started.
        /// </summary>
        private readonly System.Timers.Timer retryTimer;

        /// <summary>
        /// Taken for the whole drain in HandleQueue and around the retry state. C# lock is
        /// reentrant, so the nested lock in the retry branch and the inline call from AddError do
        /// not block the thread that already owns it.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Written when a retry is scheduled and read by RetryTimerElapsed, which resumes and logs
        /// into this error's account before restarting synchronization.
        /// </summary>
        private AbstractSynchronizationError currentRetryError;

        /// <summary>
        /// Set just before the timer starts and cleared when it fires. While it is true, further
        /// retry requests only log a warning, so a burst of errors schedules a single retry.
        /// </summary>
        private bool isTimerRunning;

        /// <summary>
        /// Backoff history per rule and folder or account. It survives across drains and is pruned
        /// for an account when a cycle for it finishes synchronized.
        /// </summary>
        private readonly List<Retry> retryCounters = new List<Retry>();

        /// <summary>
        /// AddError enqueues and HandleQueue drains; a ConcurrentQueue lets the UI-thread path
        /// enqueue without holding locker.
        /// </summary>
        private readonly ConcurrentQueue<ErrorQueueItem> _errorQueue = new ConcurrentQueue<ErrorQueueItem>();

        /// <summary>
        /// Resolved once from the container when the manager is constructed and used for most of
        /// the message texts below.
        /// </summary>
        private readonly ITranslationManager _translationManager = IocContainer.Get<ITranslationManager>();

        /// <summary>
        /// Notification texts raised recently. A text still contained here turns off WarnUser for
        /// the next error with the same text, so a burst of equal errors warns once while the text
        /// stays listed.
        /// </summary>
        private ExpirableList<string> _expirableErrorList = new ExpirableList<string>(1000, new TimeSpan(0, 0, 5));

        /// <summary>
        /// Resolved on the first drained error rather than in the constructor, and FinishedCycle is
        /// subscribed in the same step so the handler is attached once. Retries are only scheduled
        /// after this assignment, which RetryTimerElapsed relies on.
        /// </summary>
        private ISynchronizationManager synchronizationManager;

        /// <summary>
        /// Builds only the retry timer; the synchronization manager and its event are wired up
        /// later by the first drain.
        /// </summary>
        public DefaultErrorManager()
        {
            // configure retry timer
            this.retryTimer = new System.Timers.Timer(DefaultErrorManager.ErrorRetryTime);
            // Elapsed is raised on a thread-pool thread, not on the UI thread.
            this.retryTimer.Elapsed += this.RetryTimerElapsed;
            // AutoReset false makes each Start fire once, so every new retry must start the timer
            // again.
            this.retryTimer.AutoReset = false;
            this.isTimerRunning = false;
        }

        /// <summary>
        /// Runs when a scheduled retry is due. It takes a snapshot of the pending error under
        /// locker, unpauses and logs in that error's account if it has one, then waits for any
        /// stopping cycle and starts a full synchronization.
        /// </summary>
        private void RetryTimerElapsed(object sender, ElapsedEventArgs e)
        {
            AbstractSynchronizationError workSet;

            lock (this.locker)
            {
                // retry has elapsed, stop the timer
                this.retryTimer.Stop();
                this.isTimerRunning = false;
                // Read under the same lock that scheduling writes it under, so the snapshot
                // matches the isTimerRunning reset; a new error may schedule the next retry as
                // soon as the lock is released.
                workSet = this.currentRetryError;
            }

            var loginManager = IocContainer.Get<ILoginManager>();
            // Errors without an account skip straight to restarting synchronization.
            if (workSet.Account != null)
            {
                // Looks the account up again by id from configuration, where the stop branch
                // stored IsPaused = true, and works on that record.
                var account = IocContainer.Get<IConfiguration>().GetAccount(workSet.Account.Id);
                // Undoes the pause set when the error stopped synchronization. ConsolidateFolders
                // runs after UpdateAccounts, so it sees the unpaused account.
                if (account.IsPaused)
                {
                    account.IsPaused = false;
                    IocContainer.Get<IConfiguration>().UpdateAccounts(account);
                    DirectoryManager.Instance.ConsolidateFolders();
                }

                // Logs in only when the account has no active login.
                if (!loginManager.IsLoggedIn(account))
                {
                    if (!loginManager.Login(account))
                    {
                        // A failed login abandons this retry without restarting; isTimerRunning is
                        // already false, so a later error can schedule another attempt.
                        return;
                    }
                }
            }

            // Waits for a cycle that is still stopping before Start, so the restarted
            // synchronization does not overlap it.
            synchronizationManager.WaitForStop();
            StartStopFacade.Start();
            Logger.Error("DefaultErrorManager: Now retrying synchronization due previous errors.");
            synchronizationManager.SynchronizeAllAsync();
        }

        /// <summary>
        /// Reacts to each finished cycle. Failed cycles are ignored here; retry state and stored
        /// HTTP errors are only reset after a synchronized one.
        /// </summary>
        private void synchronizationManager_FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            if (e.Synchronized)
            {
                // cycle was successful, we can forget any retrys for that account
                lock (this.locker)
                {
                    // Forgets the account's backoff so its next failure starts again at the first
                    // attempt; counters stored without an account are kept.
                    retryCounters.RemoveAll(rc => rc.Account != null && rc.Account.Id == e.Account.Id);
                }

                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    // Hands the account's stored HTTP protocol errors to the resolver once the
                    // account has synchronized successfully.
                    var httpErrors = unitOfWork.CyleVelSynchronizationErrorRepository.GetAllHttpProtocolErrorsForAccount(e.Account.Id);
                    CyleVelSynchronizationErrorResolver.Resolve(httpErrors.ToArray());
                }

                // Refreshes the shell view of the mapping's local folder so its icons follow the
                // new state; skipped when the mapping has no local path.
                var shellNotification = new ShellNotification();
                if (!String.IsNullOrEmpty(e.RootFolder.LocalFolderPath))
                    shellNotification.UpdateShellDirectories(e.RootFolder.LocalFolderPath);
            }
        }

        /// <summary>
        /// Raises the NewError event.
        /// </summary>
        /// <param name="args">The <see cref="SyncErrorEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNewError(SyncErrorEventArgs args)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot leave a null handler; subscribers run synchronously on the thread that drains
            // the queue.
            var handler = this.NewError;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Read-only wrapper over the live list, not a copy, so it reflects later additions and
        /// clears.
        /// </summary>
        public IReadOnlyCollection<AbstractSynchronizationError> Errors => this.errorList.AsReadOnly();

        /// <summary>
        /// Raised once per non-repeated error from the drain, with WarnUser saying whether a user
        /// warning is wanted.
        /// </summary>
        public event ErrorManagerEventHandler NewError;

        /// <summary>
        /// Builds the user-facing text for DRV-0011 to DRV-0015 from a translated template and the
        /// error's file and directory. It returns null for any other code, and the caller then
        /// keeps the original message.
        /// </summary>
        private string CheckForCustomErrorMessage(string errorCode, AbstractSynchronizationError error)
        {
            string bodyText = null;
            switch (errorCode)
            {
                case "DRV-0011":
                    bodyText = string.Format(_translationManager.Translate("Error_DRV_0011_Notification").ToString(), error.ErrorData.FileName);
                    break;
                case "DRV-0012":
                    bodyText = string.Format(_translationManager.Translate("Error_DRV_0012_Notification").ToString(), error.ErrorData.Directory, error.ErrorData.FileName);
                    break;
                case "DRV-0013":
                    // The first placeholder gets the file name with the machine-name part removed
                    // by CorrectFileName, the second the name as stored.
                    bodyText = string.Format(_translationManager.Translate("Error_DRV_0013_Notification").ToString(), this.CorrectFileName(error.ErrorData.FileName), error.ErrorData.FileName);
                    break;
                case "DRV-0014":
                    bodyText = string.Format(_translationManager.Translate("Error_DRV_0014_Notification").ToString(), error.ErrorData.Directory);
                    break;
                case "DRV-0015":
                    // The trailing backslash is trimmed before asking for the parent, so the
                    // parent of the folder itself is used. When GetParent returns null, ?. passes
                    // null, which string.Format prints as empty.
                    bodyText = string.Format(_translationManager.Translate("Error_DRV_0015_Notification").ToString(),
                        Directory.GetParent(error.ErrorData.Directory.EndsWith("\\") ? error.ErrorData.Directory.TrimEnd('\\') : error.ErrorData.Directory)?.FullName, error.ErrorData.Directory);
                    break;
            }

            return bodyText;
        }

        /// <summary>
        /// Removes from a file name the part that starts two characters before the machine name and
        /// ends at the last ')', using ')' followed by '.' when present. Example with machine name
        /// PC01: in "Report (PC01 2).docx", PC01 starts at 8, so the cut starts at 6; ")." is at
        /// 14, so the cut ends at 15, and Remove(6, 9) drops " (PC01 2)" to return "Report.docx".
        /// </summary>
        private string CorrectFileName(string fileName)
        {
            // Contains and IndexOf are both case-sensitive, so a machine name written in other
            // casing leaves the name unchanged.
            if (fileName.Contains(Environment.MachineName))
            {
                // strip file name of machine name and increment
                var machineNamePos = fileName.IndexOf(Environment.MachineName) - 2;
                // Expects at least two characters before the machine name and a ')' after it.
                // Otherwise Remove gets a negative start or count and throws
                // ArgumentOutOfRangeException.
                var incrementStartPos = (fileName.LastIndexOf(").") >= 0 ? fileName.LastIndexOf(").") : fileName.LastIndexOf(')')) + 1;
                return fileName.Remove(machineNamePos, (incrementStartPos - machineNamePos));
            }
            else
                return fileName;
        }

        /// <summary>
        /// Drains the error queue under locker. Each item is checked for a repeated message,
        /// matched to a rule, given rule-specific text or dialogs, optionally persisted, and judged
        /// for stop, retry and warning before NewError is raised and the rule's action runs. Once
        /// the queue is empty, stored rows of repeated messages are trimmed and an update is
        /// broadcast.
        /// </summary>
        private async void HandleQueue()
        {
            // Holding the lock for the whole drain serialises background drains with inline ones
            // and with RetryTimerElapsed's snapshot, and keeps errorList, duplicateErrorList and
            // retryCounters consistent while they are read and written. Dialogs shown through
            // Dispatcher.Invoke block the drain, and the lock with it, until they close.
            lock(locker)
            {
                // Items enqueued while this loop runs are handled by the same drain. A call that
                // finds the queue empty only does the trimming and broadcast after the loop.
                while (_errorQueue.TryDequeue(out var errorQueueItem))
                {
                    if (errorQueueItem == null)
                        continue;

                    // A message already in errorList marks a repeat. Only the newest repeat is
                    // kept for later trimming, and rule handling, retry and NewError are all
                    // skipped for it.
                    if (errorList.Any(x => x.ErrorData.Message == errorQueueItem.Error.ErrorData.Message))
                    {
                        var duplicateError = duplicateErrorList.FirstOrDefault(x => x.ErrorData.Message == errorQueueItem.Error.ErrorData.Message);
                        if (duplicateError == null)
                        {
                            duplicateErrorList.Add(errorQueueItem.Error);
                        }
                        else
                        {
                            // Swaps the older repeat for the new one, so the new one's CreatedOn
                            // is copied onto the kept row.
                            duplicateErrorList.Remove(duplicateError);
                            duplicateErrorList.Add(errorQueueItem.Error);
                        }
                        continue;
                    }

                    var error = errorQueueItem.Error;
                    var savePersistent = errorQueueItem.SavePersistent;
                    var stopSynchronization = errorQueueItem.StopSynchronization;

                    ExecuteOnMatchDelegate ruleSpecificAction = null;

                    // The first drained error wires up the synchronization manager; later drains
                    // reuse it.
                    if (synchronizationManager == null)
                    {
                        synchronizationManager = IocContainer.Get<ISynchronizationManager>();
                        synchronizationManager.FinishedCycle += this.synchronizationManager_FinishedCycle;
                    }

                    // find matching rule
                    var errorHandlingRule = IocContainer.Get<IErrorHandlingRuleDefinitionSet>().FindMatchingRule(error);
                    // Without a matching rule the error keeps its own severity and ContinueSync,
                    // and the defaults below give no warning, no stop and no retry.
                    if (errorHandlingRule != null)
                    {
                        error.ErrorData.Severity = errorHandlingRule.ErrorSeverity;
                        // ContinueSync is true only for rules set to StopOnError.No;
                        // DependsOnSource counts as stopping here.
                        error.ContinueSync = errorHandlingRule.StopSynchronization == StopOnError.No;
                    }

                    // Handling des Fehlercode HTTPStatusError: to many requests
                    if ((string)errorHandlingRule?.MatchValue == "429")
                    {
                        // For a 429 rule, a Retry-After header is read in seconds and stored on
                        // the rule in milliseconds before the retry delay is computed below. For
                        // example, a value of 30 gives DelayTime 30000, so with a factor of 0 or
                        // less the timer waits 30000 ms. Errors of another type, or without the
                        // header, leave DelayTime as configured.
                        var retryAfterValue = (error as HttpProtocolSynchronizationError)?.webException.Response.Headers["Retry-After"];
                        if (retryAfterValue != null)
                            errorHandlingRule.DelayTime = Convert.ToInt32(retryAfterValue) * 1000;
                    }

                    // set special error rules
                    if ((string)errorHandlingRule?.MatchValue == "DRV-0011" ||
                        (string)errorHandlingRule?.MatchValue == "DRV-0012" ||
                        (string)errorHandlingRule?.MatchValue == "DRV-0013" ||
                        (string)errorHandlingRule?.MatchValue == "DRV-0014" ||
                        (string)errorHandlingRule?.MatchValue == "DRV-0015")
                    {
                        // These five codes do not affect the sync state. Their listed and stored
                        // message is replaced by the notification text before the error is added
                        // and persisted, while the System text set further down only becomes the
                        // NewError body.
                        error.ErrorData.AffectSyncState = false;
                        var customErrorMessage = CheckForCustomErrorMessage((string)errorHandlingRule?.MatchValue, error);
                        if (!String.IsNullOrEmpty(customErrorMessage))
                            error.ErrorData.Message = customErrorMessage;
                    }

                    // save the new error
                    this.errorList.Add(error);

                    // persist it in the index
                    if (savePersistent && errorHandlingRule != null && errorHandlingRule.PersistError)
                    {
                        // Stored only when the caller asked for it, a rule matched and the rule
                        // allows persistence; ErrorClass records the runtime error type's name and
                        // ErrorValue the rule's match value. The error is already in errorList
                        // either way.
                        using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                        {
                            error.ErrorData.ErrorClass = error.GetType().Name;
                            error.ErrorData.ErrorValue = errorHandlingRule?.MatchValue.ToString();
                            unitOfWork.CyleVelSynchronizationErrorRepository.Create(error.ErrorData);
                            unitOfWork.SaveChanges("HandleQueue");
                        }
                    }

                    // State is refreshed after the error is listed and possibly stored, so the
                    // monitor sees it.
                    IocContainer.Get<IStateMonitor>().RefreshState();

                    // go with some defaults
                    WarnOnError warnUser = WarnOnError.No;
                    // Defaults for errors without a rule: no warning, no stop, no retry; the event
                    // is still raised, with ErrorRule null.
                    StopOnError stopSync = StopOnError.No;
                    bool retry = false;
                    int currentRetry = 0, maxRetry = 0;

                    // should behaviour change?
                    if (errorHandlingRule != null)
                    {
                        // Handling des OxPathTooLongException Fehler
                        if ((string)errorHandlingRule.MatchValue == "PathTooLongException")
                        {
                            // This branch requires a LocalExceptionSynchronizationError. If its
                            // LocalException is not an OxPathTooLongException, the inner cast
                            // throws and the catch wraps the exception instead.
                            var localExceptionError = (LocalExceptionSynchronizationError)error;
                            OxPathTooLongException pathTooLongException = null;
                            try
                            {
                                pathTooLongException =
                                    (OxPathTooLongException)localExceptionError.LocalException;
                            }
                            catch (Exception)
                            {
                                // Fallback for a local exception of another type; the steps below
                                // read Directory, File, RemoteDirectory and OriginaLongException
                                // from this wrapper.
                                pathTooLongException = new OxPathTooLongException(
                                    null, null, null, localExceptionError.LocalException as System.IO.PathTooLongException);
                            }

                            // Path shown to the user: directory and file combined when both are
                            // set, else whichever one is set, else empty.
                            var path = string.Empty;

                            if (!string.IsNullOrEmpty(pathTooLongException.Directory) &&
                                !string.IsNullOrEmpty(pathTooLongException.File))
                            {
                                path = Path.Combine(pathTooLongException.Directory, pathTooLongException.File);
                            }
                            else if (string.IsNullOrEmpty(pathTooLongException.Directory) &&
                                     !string.IsNullOrEmpty(pathTooLongException.File))
                            {
                                path = pathTooLongException.File;
                            }
                            else if (!string.IsNullOrEmpty(pathTooLongException.Directory) &&
                                     string.IsNullOrEmpty(pathTooLongException.File))
                            {
                                path = pathTooLongException.Directory;
                            }

                            // Message layout: the original exception's message, a blank line, the
                            // local label with the path, a line break, then the remote label with
                            // RemoteDirectory or, when that is null, the backend-unavailable text
                            // formatted with an empty argument.
                            var localFolder = _translationManager.Translate("LinkFoldersControl_Local").ToString();
                            var remoteFolder = _translationManager.Translate("LinkFoldersControl_Remote").ToString();
                            var backendUnsupportedMessage = string.Format(
                                _translationManager.Translate("State_CyleVelNoAvailableOnBackend").ToString(),
                                string.Empty);
                            errorHandlingRule.CustomErrorMessage = pathTooLongException.OriginaLongException.Message +
                                                                   "\r\n\r\n" + localFolder + " " + path +
                                                                   "\r\n" +
                                                                   remoteFolder + " " + (pathTooLongException.RemoteDirectory ?? backendUnsupportedMessage);

                            // Records the item in quarantine with the current local time and
                            // "backend" as creator, and writes the composed message onto the
                            // error's stored data in the same save.
                            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                            {
                                var item = new CyleVelQuarantineItem()
                                {
                                    Directory = pathTooLongException.Directory,
                                    FileName = pathTooLongException.File,
                                    CreatedOn = DateTime.Now,
                                    CreatedBy = "backend",
                                    Description = pathTooLongException.Message
                                };

                                unitOfWork.CyleVelQuarantineItemRepository.Create(item);
                                error.ErrorData.Message = errorHandlingRule.CustomErrorMessage;
                                unitOfWork.CyleVelSynchronizationErrorRepository.Update(error.ErrorData);
                                unitOfWork.SaveChanges("HandleQueue");
                            }
                        }

                        // Handling des CyleVelSimulateException Fehlers
                        else if ((string)errorHandlingRule.MatchValue == "CyleVelSimulateException")
                        {
                            // Simulated errors show their own message as the notification body.
                            errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                        }
                        // Handling des PathToLongException und verschiedene Attribut der Exception setzten: Pfad, Allgemeiner Pfad und Content
                        else if ((string)errorHandlingRule.MatchValue == "PTL-0001")
                        {
                            // Needs a LocalExceptionSynchronizationError, as above, but here a
                            // wrong type or a database failure is caught and logged so the drain
                            // goes on.
                            try
                            {
                                var localExceptionError = (LocalExceptionSynchronizationError)error;
                                // Removes the literal " (PTL - 0001)" from the exception message
                                // to form the notification body; ErrorData.Message itself is not
                                // changed before the Update.
                                errorHandlingRule.CustomErrorMessage =
                                    localExceptionError.LocalException.Message.Replace(" (PTL - 0001)", string.Empty);

                                Logger.Error(errorHandlingRule.CustomErrorMessage);

                                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                                {
                                    unitOfWork.CyleVelSynchronizationErrorRepository.Update(
                                        localExceptionError.ErrorData);
                                    unitOfWork.SaveChanges("HandleQueue");
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error("Error handling path to long exception ind error manager: " + e.Message);
                                Logger.Verbose(e.StackTrace);
                            }
                        }
                        // Synchronisation stoppen, wenn das Root Verzeichnis nicht mehr verfuegbar ist oder in den Papierkorb kommt
                        else if ((string)errorHandlingRule.MatchValue == "FLD-0003" || (string)errorHandlingRule.MatchValue == "FLD-0008")
                        {
                            // Needs the error's RootFolder, whose remote name fills the translated
                            // text; the text also replaces the stored message.
                            errorHandlingRule.CustomErrorMessage = string.Format(IocContainer.Get<ITranslationManager>().Translate("Error_Subscribed_Folder_Not_Availabe").ToString(), error.RootFolder.RemoteFolderName);

                            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                            {
                                error.ErrorData.Message = errorHandlingRule.CustomErrorMessage;
                                unitOfWork.CyleVelSynchronizationErrorRepository.Update(error.ErrorData);
                                unitOfWork.SaveChanges("HandleQueue");
                            }

                        }
                        // Prueft, ob der erkannte Fehler als Quarantaene Datei existiert, wenn ja wird die
                        // Hoch- oder Runterladen noch einmal angestossen.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0016")
                        {
                            // The dialog runs on the UI thread and Invoke waits for it, so the
                            // drain pauses until the user closes the window.
                            Application.Current.Dispatcher.Invoke(delegate()
                            {
                                var quotaWindow = new QuotaExceededWindow(error.Account);
                                var quotaResult = quotaWindow.ShowDialog();

                                // Only an explicit true result switches the rule to an instant
                                // retry and removes the quarantine item and stored error for the
                                // file's full path. The option step below reads the changed rule
                                // values for this same error, and delete failures are logged
                                // without undoing them.
                                if (quotaResult == true)
                                {
                                    errorHandlingRule.InstantRetryOnFirstAttempt = true;
                                    errorHandlingRule.Retry = true;

                                    try
                                    {
                                        using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                                        {
                                            var item = unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(error.ErrorData.FullPath);
                                            if (item != null)
                                                unitOfWork.CyleVelQuarantineItemRepository.Delete(item);

                                            var errorData = unitOfWork.CyleVelSynchronizationErrorRepository.FindByFullName(error.ErrorData.FullPath);
                                            if (errorData != null)
                                                unitOfWork.CyleVelSynchronizationErrorRepository.Delete(errorData);

                                            unitOfWork.SaveChanges("HandleQueue");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error("Error deleting quarantined item (error manager): {0}", e.Message);
                                        Logger.Verbose(e.StackTrace);
                                    }
                                }
                            });
                        }
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0044")
                        {
                            // Uses the root folder's remote name, so this rule expects an error
                            // with a RootFolder.
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0044").ToString(), error.RootFolder.RemoteFolderName);
                        }
                        // Fehlermeldung wenn der Downlad des Quarantaene Verzeichnis nicht funktionier.
                        // Es besteht also keine Verbindung zum Server oder ein Fehler ist aufgetreten.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0033")
                        {
                            // The text combines the root folder's remote name and the configured
                            // in-app application name, and is shown at once in an error box on the
                            // UI thread.
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0033").ToString(), error.RootFolder.RemoteFolderName, IocContainer.Get<IConfiguration>().ApplicationNameInApp);

                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                WindowHelper.ShowErrorMessageBoxNonTranslate(errorHandlingRule.CustomErrorMessage);

                                // With exactly one folder mapping, retries are turned off on the
                                // rule before the options are read, so this error schedules no
                                // retry; with more mappings the rule's own retry settings apply.
                                if (DirectoryManager.Instance.Folders.Count == 1) //only one
                                {
                                    errorHandlingRule.Retry = false;
                                    errorHandlingRule.InstantRetryOnFirstAttempt = false;
                                }
                            }, DispatcherPriority.Normal);

                        }
                        // Fehler Meldung beim Versuch eine Datei umzubennen, die auf dem Client gelöscht wurde.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0011")
                        {
                            // DRV-0011 to DRV-0015 use the System variants of the texts as the
                            // notification body, while ErrorData.Message already holds the
                            // Notification variant set earlier.
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0011_System").ToString(), error.ErrorData.FileName);
                        }
                        // Fehler Meldung beim Versuch eine Datei umzubennen, die auf dem Client geaendert wurde.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0012")
                        {
                            // The directory fills the first placeholder and the file name the
                            // second, as in the Notification variant.
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0012_System").ToString(), error.ErrorData.Directory, error.ErrorData.FileName);
                        }
                        // Fehler Meldung wenn eine doppelte Datei umbenennen soll.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0013")
                        {
                            // Unlike the Notification variant, only the corrected name is passed.
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0013_System").ToString(), CorrectFileName(error.ErrorData.FileName));
                        }
                        // Fehler Meldung wenn ein Ordner umbenannt wird und kein versucht neue Umbenennung ausgeführt werden konnte.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0014")
                        {
                            errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0014_System").ToString(), error.ErrorData.Directory);
                        }
                        // Fehler Meldung, wenn die Zieldatei auf dem Download nicht umbenannt werden konnte. Evtl geöffnet oder geloescht.
                        else if ((string)errorHandlingRule.MatchValue == "DRV-0015")
                        {
                            // Same parent lookup with the trailing backslash trimmed as in
                            // CheckForCustomErrorMessage.
                            errorHandlingRule.CustomErrorMessage =
                            string.Format(_translationManager.Translate("Error_DRV_0015_System").ToString(), 
                                Directory.GetParent(error.ErrorData.Directory.EndsWith("\\") ? error.ErrorData.Directory.TrimEnd('\\') : error.ErrorData.Directory)?.FullName, error.ErrorData.Directory);
                        }
                        // Fehlermeldung beim ungueltigem Mulit-Faktor-Token
                        else if ((string)errorHandlingRule.MatchValue == "MFA-0001")
                        {
                            // Synchronization is stopped before the prompt, so no cycle runs while
                            // the user is asked for a new token.
                            StartStopFacade.Stop();

                            // MessageBox.Show blocks the drain thread until the box is closed;
                            // only an OK result opens the token window.
                            if (System.Windows.MessageBox.Show(_translationManager.Translate("MFA_ReEnter_Description").ToString(), _translationManager.Translate("MFA_ErrorDialog_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK)
                            {
                                Application.Current.Dispatcher.Invoke(delegate()
                                {
                                    var mfaWindow = new MultiFactorWindow(error.Account);
                                    var reEnterToken = mfaWindow.ShowDialog();

                                    // Only a confirmed dialog passes this test. The rule is then
                                    // switched to an instant retry that does not stop
                                    // synchronization, and ClearErrors removes every stored error
                                    // and empties errorList, including the error just added.
                                    if (reEnterToken != null && reEnterToken.HasValue && reEnterToken.Value == true)
                                    {
                                        errorHandlingRule.Retry = true;
                                        errorHandlingRule.InstantRetryOnFirstAttempt = true;
                                        errorHandlingRule.StopSynchronization = StopOnError.No;
                                        ClearErrors();
                                    }
                                });
                            }
                        }
                        else if ((string)errorHandlingRule.MatchValue == "NameResolutionFailure")
                        {
                            // Name-resolution and connection failures show the error's own
                            // message.
                            errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                        }
                        else if ((string)errorHandlingRule.MatchValue == "ConnectFailure")
                        {
                            errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                        }

                        // read options
                        warnUser = errorHandlingRule.WarnUser;
                        // Options are read after the branches above, so any changes they made to
                        // Retry, InstantRetryOnFirstAttempt or StopSynchronization apply to this
                        // error.
                        retry = errorHandlingRule.Retry;
                        stopSync = errorHandlingRule.StopSynchronization;
                        // don't retry synchronization after some time...
                        maxRetry = errorHandlingRule.MaxRetry;
                        // use maybe already running retry count
                        currentRetry = errorHandlingRule.InstantRetryOnFirstAttempt ? 0 : 1;

                        // is there already an instant retry going on, then grab the retry count for the folder mapping / account
                        var retryCounter = retryCounters.Find(c => (c.RootFolder == null && error.RootFolder == null) || (c.RootFolder != null && error.RootFolder != null && c.RootFolder.Id == error.RootFolder.Id && c.ErrorHandlingRule == errorHandlingRule));
                        // An existing counter supplies the attempt number used by the MaxRetry
                        // check and the warning test. The lookup matches a counter without a root
                        // folder whenever the error has none, or one with the same folder id and
                        // the same rule instance.
                        if (retryCounter != null)
                            currentRetry = retryCounter.RetryCounter;
                        // check for optional error handling function
                        ruleSpecificAction = errorHandlingRule.MatchingExecuteFunction;
                    }

                    // Passed to subscribers as SynchronizationStopped and used by the
                    // OnlyIfStopped warning.
                    bool stoppedSync = false;

                    // DependsOnSource leaves the decision to the caller's stopSynchronization
                    // flag, which AddError defaults to true.
                    if (stopSync == StopOnError.Yes || (stopSync == StopOnError.DependsOnSource && stopSynchronization))
                    {
                        //Stop Notification
                        Logger.Error("Stopping synchronization due an error: " + error.ErrorData.Message);

                        //Stop Account
                        var account = error.Account;
                        // The pause is persisted through configuration; RetryTimerElapsed undoes
                        // it before retrying.
                        if (account != null)
                        {
                            account.IsPaused = true;
                            IocContainer.Get<IConfiguration>().UpdateAccounts(account);
                        }
                        StartStopFacade.Stop();
                        stoppedSync = true;
                        // Resets the initial-sync flag and empties MappingsInSync together with
                        // the stop.
                        Globals.IsInitialSyncAfterFolderSelection = false;
                        Globals.MappingsInSync.Clear();
                    }

                    // A retry is scheduled only when attempts remain. MaxRetry 0 means no limit;
                    // otherwise the attempt number must be below it, so MaxRetry 3 allows attempts
                    // 0 to 2 with an instant first retry, or 1 and 2 without.
                    if (retry)
                    {
                        // do we have a retry count? if not just retry any times
                        if (maxRetry == 0 || currentRetry < maxRetry)
                        {
                            // No timer is started while a cycle is running and not stopping; such
                            // an error only gets its warning and event.
                            if (!this.synchronizationManager.IsRunning || this.synchronizationManager.IsStopping)
                            {
                                // don't run retrying mechanism, when already retrying...
                                lock (this.locker)
                                {
                                    // Only the first error of a burst reaches the scheduling
                                    // below; it works out the attempt number again from the rule
                                    // and the stored counter.
                                    if (!this.isTimerRunning)
                                    {
                                        // should we instantly retry, when the retry counter is not aleady running?
                                        currentRetry = errorHandlingRule.InstantRetryOnFirstAttempt ? 0 : 1;


                                        // don't forget to take history data from already elapsed retries...
                                        Retry existingRetry = null;
                                        // The counter is looked up by folder id and rule when the
                                        // error has a root folder, otherwise by account id and
                                        // rule, which then needs error.Account.
                                        if (error.RootFolder != null)
                                        {
                                            existingRetry = this.retryCounters.Find(c => c.RootFolder != null && c.RootFolder.Id == error.RootFolder.Id && c.ErrorHandlingRule == errorHandlingRule);
                                        }
                                        else
                                        {
                                            existingRetry = this.retryCounters.Find(c => c.Account.Id == error.Account.Id && c.ErrorHandlingRule == errorHandlingRule);
                                        }
                                        // Remembered for RetryTimerElapsed, which resumes this
                                        // error's account.
                                        this.currentRetryError = error;

                                        if (existingRetry != null)
                                            currentRetry = existingRetry.RetryCounter;

                                        Logger.Error(string.Format("Getting retry interval for error {1} for retry attempt {0}...", currentRetry, errorHandlingRule.SynchronizationErrorClassTypeName));

                                        // Delay in milliseconds: 1 for an instant first attempt,
                                        // DelayTime when the factor is 0 or less, else DelayTime ×
                                        // factor^(attempt − 1). With DelayTime 5000 and factor 2,
                                        // attempts 1, 2 and 3 wait 5000, 10000 and 20000 ms.
                                        double retryTime = 0;
                                        // use instant retry for first attempt only
                                        if (currentRetry == 0 && errorHandlingRule.InstantRetryOnFirstAttempt)
                                        {
                                            retryTime = 1;
                                        }
                                        else if (errorHandlingRule.DelayTimeIncreaseFactor <= 0)
                                        {
                                            retryTime = errorHandlingRule.DelayTime;
                                        }
                                        else
                                        {
                                            retryTime = errorHandlingRule.DelayTime *
                                                        Math.Pow(errorHandlingRule.DelayTimeIncreaseFactor, (currentRetry - 1));
                                        }

                                        // remember our retry
                                        if (existingRetry != null)
                                        {
                                            // The counter advances when the retry is scheduled,
                                            // not when it succeeds, so each scheduling uses up one
                                            // attempt even if the later login fails.
                                            existingRetry.RetryCounter++;
                                        }
                                        else
                                        {
                                            // A new entry stores the following attempt number, so
                                            // the next error for this pairing continues the
                                            // backoff.
                                            this.retryCounters.Add(new Retry
                                            {
                                                ErrorHandlingRule = errorHandlingRule,
                                                RetryCounter = currentRetry + 1,
                                                RootFolder = error.RootFolder,
                                                Account = error.Account
                                            });
                                        }

                                        // System.Timers.Timer rejects an Interval of zero or less,
                                        // so a DelayTime of 0 becomes a 1 ms wait.
                                        if (retryTime <= 0) retryTime = 1;

                                        // retry after interval
                                        this.retryTimer.Interval = retryTime;
                                        Logger.Error(string.Format("DefaultErrorManager: Retrying synchronization in {0} milliseconds", retryTimer.Interval));
                                        // The flag is set and the timer started under the lock, so
                                        // RetryTimerElapsed, which clears the flag under the same
                                        // lock, cannot interleave with them.
                                        this.isTimerRunning = true;
                                        this.retryTimer.Start();
                                    }
                                    else Logger.Warning("Not retrying synchronization because we already waiting for a retry");
                                }
                            }
                        }
                    }

                    // currentRetry here is the attempt number before the counter was advanced.
                    // With OnMaxRetryExeeded and MaxRetry 3, attempt 3 warns; with MaxRetry 0 the
                    // test 0 >= 0 is true, so every such error warns.
                    var showNotification =
                        // when a warnign should be raised in terms of error handling...
                        warnUser == WarnOnError.Yes ||
                        // ...or we raise a warning on max retry exceeded...
                        (warnUser == WarnOnError.OnMaxRetryExeeded && currentRetry >= maxRetry) ||
                        // ...or we stopped the sync and raise an warning on synchronization stopped...
                        (warnUser == WarnOnError.OnlyIfStopped && stoppedSync);

                    // The body checked for repeats is the rule's custom text, or the default
                    // translated balloon text. An equal text still held in _expirableErrorList
                    // turns the warning off; otherwise the text is recorded.
                    var bodyText = string.IsNullOrEmpty(errorHandlingRule?.CustomErrorMessage) ? IocContainer.Get<ITranslationManager>().Translate("TrayIcon_Balloon_DefaultError").ToString() : errorHandlingRule.CustomErrorMessage;
                    if (_expirableErrorList.Contains(bodyText))
                    {
                        showNotification = false;
                    }
                    else
                    {
                        _expirableErrorList.Add(bodyText);
                    }

                    // Raised for every non-repeated error, even when no rule matched or the
                    // warning is suppressed.
                    OnNewError(
                        new SyncErrorEventArgs
                        {
                            Error = error,
                            ErrorRule = errorHandlingRule,
                            WarnUser = showNotification,
                            SynchronizationStopped = stoppedSync
                        });

                    // optional user-defined action
                    if (ruleSpecificAction != null)
                    {
                        try
                        {
                            // The rule action runs synchronously on the drain thread with the lock
                            // held; its exceptions are logged and do not end the drain.
                            ruleSpecificAction(error.Account, error.RootFolder);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error while executing error handling function \"MatchingExecuteFunction\":");
                            Logger.Error(ex.Message);
                            Logger.Verbose(ex.StackTrace);
                        }
                    }

                    // update shell icon
                    var notification = new ShellNotification();

                    // Refreshes the shell for the error's directory and, when a file name is
                    // present, for its full path.
                    if (!string.IsNullOrEmpty(error.ErrorData.Directory))
                        notification.UpdateShellDirectories(error.ErrorData.Directory);

                    if (!string.IsNullOrEmpty(error.ErrorData.FileName))
                        notification.UpdateShellDirectories(error.ErrorData.FullPath);
                }

                // we delete the duplicated entries
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    // Trims stored rows for each repeated message, ordered oldest first. A single
                    // row only gets the newest repeat's CreatedOn. With several rows, all but the
                    // last are deleted and the survivor is re-read and given that CreatedOn, so
                    // rows from t1 < t2 < t3 leave only the t3 row.
                    if (duplicateErrorList?.Count > 0)
                    {
                        // One unit of work serves all repeated messages, and each message's
                        // changes are saved before the next message is processed.
                        foreach(var error in duplicateErrorList)
                        {
                            var errorItems = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Where(x => x.Message == error.ErrorData.Message).OrderBy(x => x.CreatedOn).ToList();
                            if (errorItems != null && errorItems.Count > 0)
                            {
                                if (errorItems.Count == 1)
                                {
                                    foreach (var errorItem in errorItems)
                                    {
                                        errorItem.CreatedOn = error.ErrorData.CreatedOn;
                                        unitOfWork.CyleVelSynchronizationErrorRepository.Update(errorItem);
                                        unitOfWork.SaveChanges("HandleQueue");
                                    }
                                }
                                else
                                {
                                    // The loop bound Count − 1 keeps the last, newest row.
                                    for (var itemCount = 0; itemCount < (errorItems.Count - 1); itemCount++)
                                        unitOfWork.CyleVelSynchronizationErrorRepository.Delete(errorItems[itemCount]);

                                    unitOfWork.SaveChanges("HandleQueue");

                                    // Re-reads after the save so First() is the surviving row.
                                    errorItems = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Where(x => x.Message == error.ErrorData.Message).OrderBy(x => x.CreatedOn).ToList();
                                    errorItems.First().CreatedOn = error.ErrorData.CreatedOn;
                                    unitOfWork.CyleVelSynchronizationErrorRepository.Update(errorItems.First());
                                    unitOfWork.SaveChanges("HandleQueue");
                                }
                            }
                            continue;
                        }
                    }
                }

                System.Threading.Thread.Sleep(1);
                // Sent once per drain, after the trimming, so the stored rows are final when it
                // goes out.
                CommunicationAggregator.BroadCast("updateNotifications");
            }
        }

        /// <summary>
        /// Drains the queue with the same steps as HandleQueue, but without taking locker around
        /// the loop. Three things differ: the DRV-0016 branch ignores the dialog result, the
        /// MFA-0001 branch deletes only stored rows mentioning that code, and the rule action is
        /// awaited on a thread-pool task.
        /// </summary>
        private async void QueueTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Null items are skipped, repeats recorded and the rest handled as in HandleQueue's
            // loop.
            while (_errorQueue.TryDequeue(out var errorQueueItem))
            {
                if (errorQueueItem == null)
                    continue;

                if (errorList.Any(x => x.ErrorData.Message == errorQueueItem.Error.ErrorData.Message))
                {
                    var duplicateError = duplicateErrorList.FirstOrDefault(x => x.ErrorData.Message == errorQueueItem.Error.ErrorData.Message);
                    if (duplicateError == null)
                    {
                        duplicateErrorList.Add(errorQueueItem.Error);
                    }
                    else 
                    {
                        duplicateErrorList.Remove(duplicateError);
                        duplicateErrorList.Add(errorQueueItem.Error);
                    }
                    continue;
                }

                var error = errorQueueItem.Error;
                var savePersistent = errorQueueItem.SavePersistent;
                var stopSynchronization = errorQueueItem.StopSynchronization;

                ExecuteOnMatchDelegate ruleSpecificAction = null;

                // Both drains share this field, so the event is subscribed once, whichever drain
                // runs first.
                if (synchronizationManager == null)
                {
                    synchronizationManager = IocContainer.Get<ISynchronizationManager>();
                    synchronizationManager.FinishedCycle += this.synchronizationManager_FinishedCycle;
                }

                // find matching rule
                var errorHandlingRule = IocContainer.Get<IErrorHandlingRuleDefinitionSet>().FindMatchingRule(error);
                if (errorHandlingRule != null)
                {
                    error.ErrorData.Severity = errorHandlingRule.ErrorSeverity;
                    error.ContinueSync = errorHandlingRule.StopSynchronization == StopOnError.No;
                }

                // Handling des Fehlercode HTTPStatusError: to many requests
                if ((string)errorHandlingRule?.MatchValue == "429")
                {
                    // Same Retry-After conversion from seconds to milliseconds as in HandleQueue.
                    var retryAfterValue = (error as HttpProtocolSynchronizationError)?.webException.Response.Headers["Retry-After"];
                    if (retryAfterValue != null)
                        errorHandlingRule.DelayTime = Convert.ToInt32(retryAfterValue)*1000;
                }

                // set special error rules
                if ((string)errorHandlingRule?.MatchValue == "DRV-0011" ||
                    (string)errorHandlingRule?.MatchValue == "DRV-0012" ||
                    (string)errorHandlingRule?.MatchValue == "DRV-0013" ||
                    (string)errorHandlingRule?.MatchValue == "DRV-0014" ||
                    (string)errorHandlingRule?.MatchValue == "DRV-0015")
                {
                    // Same marking and message replacement for DRV-0011 to DRV-0015 as in
                    // HandleQueue.
                    error.ErrorData.AffectSyncState = false;
                    var customErrorMessage = CheckForCustomErrorMessage((string) errorHandlingRule?.MatchValue, error);
                    if (!String.IsNullOrEmpty(customErrorMessage))
                        error.ErrorData.Message = customErrorMessage;
                }

                // save the new error
                this.errorList.Add(error);

                // persist it in the index
                if (savePersistent && errorHandlingRule != null && errorHandlingRule.PersistError)
                {
                    // Persistence as in HandleQueue, with this method's name passed to
                    // SaveChanges.
                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                    {
                        error.ErrorData.ErrorClass = error.GetType().Name;
                        error.ErrorData.ErrorValue = errorHandlingRule?.MatchValue.ToString();
                        unitOfWork.CyleVelSynchronizationErrorRepository.Create(error.ErrorData);
                        unitOfWork.SaveChanges("QueueTimerElapsed");
                    }
                }

                IocContainer.Get<IStateMonitor>().RefreshState();

                // go with some defaults
                WarnOnError warnUser = WarnOnError.No;
                StopOnError stopSync = StopOnError.No;
                bool retry = false;
                int currentRetry = 0, maxRetry = 0;

                // should behaviour change?
                if (errorHandlingRule != null)
                {
                    // Handling des OxPathTooLongException Fehler
                    if ((string) errorHandlingRule.MatchValue == "PathTooLongException")
                    {
                        // Same cast-and-wrap handling of the path exception as in HandleQueue.
                        var localExceptionError = (LocalExceptionSynchronizationError) error;
                        OxPathTooLongException pathTooLongException = null;
                        try
                        {
                            pathTooLongException =
                                (OxPathTooLongException) localExceptionError.LocalException;
                        }
                        catch (Exception)
                        {
                            pathTooLongException = new OxPathTooLongException(
                                null, null, null, localExceptionError.LocalException as System.IO.PathTooLongException);
                        }

                        var path = string.Empty;

                        if (!string.IsNullOrEmpty(pathTooLongException.Directory) &&
                            !string.IsNullOrEmpty(pathTooLongException.File))
                        {
                            path = Path.Combine(pathTooLongException.Directory, pathTooLongException.File);
                        }
                        else if (string.IsNullOrEmpty(pathTooLongException.Directory) &&
                                 !string.IsNullOrEmpty(pathTooLongException.File))
                        {
                            path = pathTooLongException.File;
                        }
                        else if (!string.IsNullOrEmpty(pathTooLongException.Directory) &&
                                 string.IsNullOrEmpty(pathTooLongException.File))
                        {
                            path = pathTooLongException.Directory;
                        }

                        var localFolder = _translationManager.Translate("LinkFoldersControl_Local").ToString();
                        var remoteFolder = _translationManager.Translate("LinkFoldersControl_Remote").ToString();
                        var backendUnsupportedMessage = string.Format(
                            _translationManager.Translate("State_CyleVelNoAvailableOnBackend").ToString(), string.Empty);

                        errorHandlingRule.CustomErrorMessage = pathTooLongException.OriginaLongException.Message +
                                                               "\r\n\r\n" + localFolder + " " + path 
                                                               + "\r\n" +
                                                               remoteFolder + " " + (pathTooLongException.RemoteDirectory ?? backendUnsupportedMessage);

                        // Quarantines the item and stores the composed message in one save.
                        using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                        {
                            var item = new CyleVelQuarantineItem()
                            {
                                Directory = pathTooLongException.Directory,
                                FileName = pathTooLongException.File,
                                CreatedOn = DateTime.Now,
                                CreatedBy = "backend",
                                Description = pathTooLongException.Message
                            };

                            unitOfWork.CyleVelQuarantineItemRepository.Create(item);
                            error.ErrorData.Message = errorHandlingRule.CustomErrorMessage;
                            unitOfWork.CyleVelSynchronizationErrorRepository.Update(error.ErrorData);
                            unitOfWork.SaveChanges("QueueTimerElapsed");
                        }
                    }

                    // Handling des CyleVelSimulateException Fehlers
                    else if ((string)errorHandlingRule.MatchValue == "CyleVelSimulateException")
                    {
                        errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                    }
                    // Handling des PathToLongException und verschiedene Attribut der Exception setzten: Pfad, Allgemeiner Pfad und Content
                    else if ((string) errorHandlingRule.MatchValue == "PTL-0001")
                    {
                        try
                        {
                            var localExceptionError = (LocalExceptionSynchronizationError) error;
                            errorHandlingRule.CustomErrorMessage =
                                localExceptionError.LocalException.Message.Replace(" (PTL - 0001)", string.Empty);

                            Logger.Error(errorHandlingRule.CustomErrorMessage);

                            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                            {
                                unitOfWork.CyleVelSynchronizationErrorRepository.Update(
                                    localExceptionError.ErrorData);
                                unitOfWork.SaveChanges("QueueTimerElapsed");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error handling path to long exception ind error manager: " + e.Message);
                            Logger.Verbose(e.StackTrace);
                        }
                    }
                    // Synchronisation stoppen, wenn das Root Verzeichnis nicht mehr verfuegbar ist oder in den Papierkorb kommt
                    else if ((string) errorHandlingRule.MatchValue == "FLD-0003" ||
                             (string) errorHandlingRule.MatchValue == "FLD-0008")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(IocContainer.Get<ITranslationManager>()
                            .Translate("Error_Subscribed_Folder_Not_Availabe").ToString(), error.RootFolder.RemoteFolderName);

                        using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                        {
                            error.ErrorData.Message = errorHandlingRule.CustomErrorMessage;
                            unitOfWork.CyleVelSynchronizationErrorRepository.Update(error.ErrorData);
                            unitOfWork.SaveChanges("QueueTimerElapsed");
                        }
                    }
                    // Prueft, ob der erkannte Fehler als Quarantaene Datei existiert, wenn ja wird die
                    // Hoch- oder Runterladen noch einmal angestossen.
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0016")
                    {
                        // The dialog result is not checked here. After the window closes, any
                        // quarantine item for the full path is deleted, but the rule's retry
                        // settings stay as they were and the stored error row is kept.
                        Application.Current.Dispatcher.Invoke(delegate()
                        {
                            var quotaWindow = new QuotaExceededWindow(error.Account);
                            quotaWindow.ShowDialog();

                            try
                            {
                                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                                {
                                    var item = unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(error.ErrorData.FullPath);
                                    if (item != null)
                                    {
                                        unitOfWork.CyleVelQuarantineItemRepository.Delete(item);
                                        unitOfWork.SaveChanges("QueueTimerElapsed");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error("Error deleting quarantined item (error manager): {0}", e.Message);
                                Logger.Verbose(e.StackTrace);
                            }
                        });
                    }
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0044")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0044").ToString(), error.RootFolder.RemoteFolderName);
                    }
                    // Fehlermeldung wenn der Downlad des Quarantaene Verzeichnis nicht funktionier.
                    // Es besteht also keine Verbindung zum Server oder ein Fehler ist aufgetreten.
                    else if ((string)errorHandlingRule.MatchValue == "DRV-0033")
                    {
                       // Same text and message box as in HandleQueue, including disabling retries
                       // when only one folder mapping exists.
                       errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0033").ToString(), error.RootFolder.RemoteFolderName, IocContainer.Get<IConfiguration>().ApplicationNameInApp);

                       Application.Current.Dispatcher.Invoke(delegate
                       {
                           WindowHelper.ShowErrorMessageBoxNonTranslate(errorHandlingRule.CustomErrorMessage);

                           if (DirectoryManager.Instance.Folders.Count == 1) //only one
                           {
                               errorHandlingRule.Retry = false;
                               errorHandlingRule.InstantRetryOnFirstAttempt = false;
                           }
                       }, DispatcherPriority.Normal);

                    }
                    // Fehler Meldung beim Versuch eine Datei umzubennen, die auf dem Client gelöscht wurde.
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0011")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0011_System").ToString(), error.ErrorData.FileName);
                    }
                    // Fehler Meldung beim Versuch eine Datei umzubennen, die auf dem Client geaendert wurde.
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0012")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0012_System").ToString(), error.ErrorData.Directory, error.ErrorData.FileName);
                    }
                    // Fehler Meldung wenn eine doppelte Datei umbenennen soll.
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0013")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0013_System").ToString(), CorrectFileName(error.ErrorData.FileName));
                    }
                    // Fehler Meldung wenn ein Ordner umbenannt wird und kein versucht neue Umbenennung ausgeführt werden konnte.
                    else if ((string) errorHandlingRule.MatchValue == "DRV-0014")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0014_System").ToString(), error.ErrorData.Directory);
                    }
                    // Fehler Meldung, wenn die Zieldatei auf dem Download nicht umbenannt werden konnte. Evtl geöffnet oder geloescht.
                    else if ((string)errorHandlingRule.MatchValue == "DRV-0015")
                    {
                        errorHandlingRule.CustomErrorMessage = string.Format(_translationManager.Translate("Error_DRV_0015_System").ToString(),
                            Directory.GetParent(error.ErrorData.Directory.EndsWith("\\") ? error.ErrorData.Directory.TrimEnd('\\') : error.ErrorData.Directory)?.FullName, error.ErrorData.Directory);
                    }
                    // Fehlermeldung beim ungueltigem Mulit-Faktor-Token
                    else if ((string) errorHandlingRule.MatchValue == "MFA-0001")
                    {
                        // Same stop and prompt as in HandleQueue.
                        StartStopFacade.Stop();

                        if (System.Windows.MessageBox.Show(
                                _translationManager.Translate("MFA_ReEnter_Description").ToString(),
                                _translationManager.Translate("MFA_ErrorDialog_Title").ToString(), MessageBoxButton.OK,
                                MessageBoxImage.Information) == MessageBoxResult.OK)
                        {
                            Application.Current.Dispatcher.Invoke(delegate()
                            {
                                var mfaWindow = new MultiFactorWindow(error.Account);
                                var reEnterToken = mfaWindow.ShowDialog();

                                // On a confirmed token, only stored rows whose message contains
                                // MFA-0001 are deleted, not all errors, and errorList is left as
                                // is; the rule is then set to retry instantly without stopping.
                                if (reEnterToken != null && reEnterToken.HasValue && reEnterToken.Value == true)
                                {
                                    using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                                    {
                                        var mfaErrors = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Where(x => x.Message.Contains("MFA-0001")).ToList();
                                        foreach (var mfaError in mfaErrors)
                                            unitOfWork.CyleVelSynchronizationErrorRepository.Delete(mfaError);

                                        unitOfWork.SaveChanges("QueueTimerElapsed");
                                    }

                                    errorHandlingRule.Retry = true;
                                    errorHandlingRule.InstantRetryOnFirstAttempt = true;
                                    errorHandlingRule.StopSynchronization = StopOnError.No;
                                }
                            });
                        }
                    }
                    else if ((string) errorHandlingRule.MatchValue == "NameResolutionFailure")
                    {
                        errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                    }
                    else if ((string) errorHandlingRule.MatchValue == "ConnectFailure")
                    {
                        errorHandlingRule.CustomErrorMessage = error.ErrorData.Message;
                    }

                    // read options
                    warnUser = errorHandlingRule.WarnUser;
                    // Options are read after the branches, as in HandleQueue.
                    retry = errorHandlingRule.Retry;
                    stopSync = errorHandlingRule.StopSynchronization;
                    // don't retry synchronization after some time...
                    maxRetry = errorHandlingRule.MaxRetry;
                    // use maybe already running retry count
                    currentRetry = errorHandlingRule.InstantRetryOnFirstAttempt ? 0 : 1;

                    // is there already an instant retry going on, then grab the retry count for the folder mapping / account
                    var retryCounter = retryCounters.Find(c => (c.RootFolder == null && error.RootFolder == null) || (c.RootFolder != null && error.RootFolder != null && c.RootFolder.Id == error.RootFolder.Id && c.ErrorHandlingRule == errorHandlingRule));
                    if (retryCounter != null)
                        currentRetry = retryCounter.RetryCounter;

                    // check for optional error handling function
                    ruleSpecificAction = errorHandlingRule.MatchingExecuteFunction;
                }

                bool stoppedSync = false;

                // Same stop rule: Yes always stops, DependsOnSource follows the caller's flag.
                if (stopSync == StopOnError.Yes || (stopSync == StopOnError.DependsOnSource && stopSynchronization))
                {
                    //Stop Notification
                    Logger.Error("Stopping synchronization due an error: " + error.ErrorData.Message);

                    //Stop Account
                    var account = error.Account;
                    if (account != null)
                    {
                        account.IsPaused = true;
                        IocContainer.Get<IConfiguration>().UpdateAccounts(account);
                    }
                    StartStopFacade.Stop();
                    stoppedSync = true;
                    Globals.IsInitialSyncAfterFolderSelection = false;
                    Globals.MappingsInSync.Clear();
                }

                // Retry scheduling mirrors HandleQueue; locker is held only for this block here.
                if (retry)
                {
                    // do we have a retry count? if not just retry any times
                    if (maxRetry == 0 || currentRetry < maxRetry)
                    {
                        if (!this.synchronizationManager.IsRunning || this.synchronizationManager.IsStopping)
                        {
                            // don't run retrying mechanism, when already retrying...
                            lock (this.locker)
                            {
                                if (!this.isTimerRunning)
                                {
                                    // should we instantly retry, when the retry counter is not aleady running?
                                    currentRetry = errorHandlingRule.InstantRetryOnFirstAttempt ? 0 : 1;


                                    // don't forget to take history data from already elapsed retries...
                                    Retry existingRetry = null;
                                    if (error.RootFolder != null)
                                    {
                                        // Folder-or-account counter lookup as in HandleQueue.
                                        existingRetry = this.retryCounters.Find(c => c.RootFolder.Id == error.RootFolder.Id && c.ErrorHandlingRule == errorHandlingRule);
                                    }
                                    else
                                    {
                                        existingRetry = this.retryCounters.Find(c => c.Account.Id == error.Account.Id && c.ErrorHandlingRule == errorHandlingRule);
                                    }
                                    this.currentRetryError = error;

                                    if (existingRetry != null)
                                        currentRetry = existingRetry.RetryCounter;

                                    Logger.Error(string.Format("Getting retry interval for error {1} for retry attempt {0}...", currentRetry, errorHandlingRule.SynchronizationErrorClassTypeName));

                                    double retryTime = 0;
                                    // use instant retry for first attempt only
                                    if (currentRetry == 0 && errorHandlingRule.InstantRetryOnFirstAttempt)
                                    {
                                        retryTime = 1;
                                    }
                                    else if (errorHandlingRule.DelayTimeIncreaseFactor <= 0)
                                    {
                                        retryTime = errorHandlingRule.DelayTime;
                                    }
                                    else
                                    {
                                        // Same backoff formula, DelayTime × factor^(attempt − 1).
                                        retryTime = errorHandlingRule.DelayTime *
                                                    Math.Pow(errorHandlingRule.DelayTimeIncreaseFactor, (currentRetry - 1));
                                    }

                                    // remember our retry
                                    if (existingRetry != null)
                                    {
                                        existingRetry.RetryCounter++;
                                    }
                                    else
                                    {
                                        this.retryCounters.Add(new Retry
                                        {
                                            ErrorHandlingRule = errorHandlingRule,
                                            RetryCounter = currentRetry + 1,
                                            RootFolder = error.RootFolder,
                                            Account = error.Account
                                        });
                                    }

                                    // Clamped for the same Interval rule as in HandleQueue.
                                    if (retryTime <= 0) retryTime = 1;

                                    // retry after interval
                                    this.retryTimer.Interval = retryTime;
                                    Logger.Error(string.Format("DefaultErrorManager: Retrying synchronization in {0} milliseconds", retryTimer.Interval));
                                    this.isTimerRunning = true;
                                    this.retryTimer.Start();
                                }
                                else Logger.Warning("Not retrying synchronization because we already waiting for a retry");
                            }
                        }
                    }
                }

                // Same warning decision as in HandleQueue, using the attempt number before the
                // counter advanced.
                var showNotification =
                    // when a warnign should be raised in terms of error handling...
                    warnUser == WarnOnError.Yes ||
                    // ...or we raise a warning on max retry exceeded...
                    (warnUser == WarnOnError.OnMaxRetryExeeded && currentRetry >= maxRetry) ||
                    // ...or we stopped the sync and raise an warning on synchronization stopped...
                    (warnUser == WarnOnError.OnlyIfStopped && stoppedSync);

                    // Same repeat check of the notification body against _expirableErrorList.
                    var bodyText = string.IsNullOrEmpty(errorHandlingRule?.CustomErrorMessage) ? IocContainer.Get<ITranslationManager>().Translate("TrayIcon_Balloon_DefaultError").ToString() : errorHandlingRule.CustomErrorMessage;
                    if (_expirableErrorList.Contains(bodyText))
                    {
                        showNotification = false;
                    }
                    else
                    {
                        _expirableErrorList.Add(bodyText);
                    }

                    OnNewError(
                    new SyncErrorEventArgs
                    {
                        Error = error,
                        ErrorRule = errorHandlingRule,
                        WarnUser = showNotification,
                        SynchronizationStopped = stoppedSync
                    });

                // optional user-defined action
                if (ruleSpecificAction != null)
                {
                    try
                    {
                        // The action runs on a thread-pool task and is awaited, so the next queue
                        // item is handled only after it finishes, and the rest of the loop may
                        // resume on another thread; its exceptions surface at the await and are
                        // logged.
                        await Task.Run(() => { ruleSpecificAction(error.Account, error.RootFolder); });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error while executing error handling function \"MatchingExecuteFunction\":");
                        Logger.Error(ex.Message);
                        Logger.Verbose(ex.StackTrace);
                    }
                }

                // update shell icon
                var notification = new ShellNotification();

                // Shell refresh for the error's directory and full path, as in HandleQueue.
                if (!string.IsNullOrEmpty(error.ErrorData.Directory))
                    notification.UpdateShellDirectories(error.ErrorData.Directory);
                if (!string.IsNullOrEmpty(error.ErrorData.FileName))
                    notification.UpdateShellDirectories(error.ErrorData.FullPath);
            }

            // we delete the duplicated entries
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // Same trimming of stored rows per repeated message, keeping only the newest row.
                if (duplicateErrorList?.Count > 0)
                {
                    foreach(var error in duplicateErrorList)
                    {
                        var errorItems = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Where(x => x.Message == error.ErrorData.Message).OrderBy(x => x.CreatedOn).ToList();
                        if (errorItems != null && errorItems.Count > 0)
                        {
                            if (errorItems.Count == 1)
                            {
                                foreach (var errorItem in errorItems)
                                {
                                    errorItem.CreatedOn = error.ErrorData.CreatedOn;
                                    unitOfWork.CyleVelSynchronizationErrorRepository.Update(errorItem);
                                    unitOfWork.SaveChanges("QueueTimerElapsed");
                                }
                            }
                            else
                            {
                                for (var itemCount = 0; itemCount < (errorItems.Count - 1); itemCount++)
                                    unitOfWork.CyleVelSynchronizationErrorRepository.Delete(errorItems[itemCount]);

                                unitOfWork.SaveChanges("QueueTimerElapsed");

                                errorItems = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Where(x => x.Message == error.ErrorData.Message).OrderBy(x => x.CreatedOn).ToList();
                                errorItems.First().CreatedOn = error.ErrorData.CreatedOn;
                                unitOfWork.CyleVelSynchronizationErrorRepository.Update(errorItems.First());
                                unitOfWork.SaveChanges("QueueTimerElapsed");
                            }
                        }
                        continue;
                    }
                }
            }

            System.Threading.Thread.Sleep(1);
            // Broadcast once after trimming, as in HandleQueue.
            CommunicationAggregator.BroadCast("updateNotifications");
        }

        /// <summary>
        /// Entry point for new errors: enqueues the error with its persistence and stop flags and
        /// starts a drain. From the UI thread the drain runs on a thread-pool task and the call
        /// returns at once. From any other thread, or without a WPF application, the caller drains
        /// inline under locker and returns only after every queued error is handled.
        /// </summary>
        public void AddError(AbstractSynchronizationError error, bool savePersistent = true,
            bool stopSynchronization = true)
        {
            // At most one MFA-0001 error waits in the queue: a second one is dropped while another
            // is still queued, but errors already drained do not count.
            if (error.ErrorData.Message.Contains("MFA-0001"))
            {
                if (_errorQueue.Any(x => x.Error.ErrorData.Message.Contains("MFA-0001")))
                {
                    return;
                }
            }

            // CheckAccess is true only on the dispatcher's thread; draining on a task lets the
            // drain's Dispatcher.Invoke calls marshal their dialogs back to that thread.
            if (Application.Current != null && Application.Current.Dispatcher.CheckAccess())
            {
                _errorQueue.Enqueue(new ErrorQueueItem(error, savePersistent, stopSynchronization));
                // HandleQueue takes locker itself, so this task waits for any drain already
                // running.
                Task.Run(() => HandleQueue());
                return;
            }

            lock (locker)
            {
                Logger.Verbose("ErrorManager - AddError - Add error to queue: " + error.ErrorData.Message);
                ErrorQueueItem item = new ErrorQueueItem(error, savePersistent, stopSynchronization);
                _errorQueue.Enqueue(item);

                // The lock is already held; HandleQueue's own lock on the same object re-enters
                // it.
                HandleQueue();
            }
        }

        /// <summary>
        /// Stores errorData as a new row, with ErrorClass set to the type name of the data object
        /// itself and ErrorValue set to matchValue, then logs the row count, which loads every
        /// stored row.
        /// </summary>
        private void RemoveDuplicateAndSaveLatestError(CyleVelSynchronizationErrorData errorData, string matchValue)
        {
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                errorData.ErrorClass = errorData.GetType().Name;
                errorData.ErrorValue = matchValue;
                unitOfWork.CyleVelSynchronizationErrorRepository.Create(errorData);
                unitOfWork.SaveChanges("RemoveDuplicateAndSaveLatestError");

                Logger.Verbose(string.Format("ErrorManager - RemoveDuplicate - New error saved. Database count = {0}", unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().ToList().Count));
            }
        }

        /// <summary>
        /// Clears errors.
        /// </summary>
        /// <remarks>This method clears all errors stored in the database!</remarks>
        public void ClearErrors()
        {
            // Deletes every stored error row in one save and only then empties errorList, so a
            // failed save leaves the in-memory list intact; duplicateErrorList, retry counters and
            // quarantine items are not touched.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                foreach (var errorData in unitOfWork.CyleVelSynchronizationErrorRepository.GetAll())
                    unitOfWork.CyleVelSynchronizationErrorRepository.Delete(errorData);

                unitOfWork.SaveChanges("ClearErrors");
            }
            errorList.Clear();
        }

        /// <summary>
        /// Clears errors for folder mappings only.
        /// </summary>
        /// <param name="folderMappings">The folder mappings.</param>
        public void ClearErrors(params FolderMapping[] folderMappings)
        {
            // Loads all stored rows once. For each mapping it deletes the rows at the mapping's
            // folder or below it that have no quarantine item for the same path, refreshing the
            // shell for each. In memory, every error whose RootFolder equals the mapping is
            // removed, quarantined or not, and all deletions are saved together at the end; an
            // empty array still saves.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                var errors = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().ToList();

                foreach (FolderMapping folderMapping in folderMappings)
                {
                    // TrimEnd and one added backslash turn both "C:\Sync" and "C:\Sync\" into the
                    // prefix "C:\Sync\", which matches "C:\Sync\a.txt" but not "C:\Syncer\a.txt".
                    // The equality test catches a row for the folder itself when its path is
                    // written the same way.
                    var items = errors.FindAll(e => e.FullPath == folderMapping.LocalFolderPath || e.FullPath.StartsWith(folderMapping.LocalFolderPath.TrimEnd('\\') + "\\"));

                    // Collects only rows without a quarantine item; quarantined rows stay stored.
                    var quarantineEntries = new System.Collections.Generic.List<CyleVelSynchronizationErrorData>();
                    foreach (var item in items)
                    {
                        if(unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(item.FullPath) == null)
                        {
                            quarantineEntries.Add(item);
                        }
                    }

                    foreach (var item in quarantineEntries)
                    {
                        unitOfWork.CyleVelSynchronizationErrorRepository.Delete(item);
                        if (item != null && !string.IsNullOrEmpty(item.FullPath))
                        {
                            var shellNotification = new ShellNotification();
                            shellNotification.UpdateShellFiles(item.FullPath);
                        }
                    }
                    // Static Equals compares RootFolder with the mapping without throwing when
                    // RootFolder is null.
                    errorList.RemoveAll(e => Equals(e.RootFolder, folderMapping));
                }
                unitOfWork.SaveChanges("ClearErrors");
            }
        }

        /// <summary>
        /// Clears errors for path only.
        /// </summary>
        /// <param name="path">The path.</param>
        public void ClearErrors(string path)
        {
            // Works like the mapping overload but for one exact path: rows for files or folders
            // below it are not matched, and quarantined rows are kept.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                var errors = unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().ToList();
                var items = errors.FindAll(e => e.FullPath == path);

                var quarantineEntries = new System.Collections.Generic.List<CyleVelSynchronizationErrorData>();
                foreach (var item in items)
                {
                    if (unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(item.FullPath) == null)
                    {
                        quarantineEntries.Add(item);
                    }
                }

                foreach (var item in quarantineEntries)
                {
                    unitOfWork.CyleVelSynchronizationErrorRepository.Delete(item);
                    if (item != null && !string.IsNullOrEmpty(item.FullPath))
                    {
                        var shellNotification = new ShellNotification();
                        shellNotification.UpdateShellFiles(item.FullPath);
                    }
                }
                // In memory, errors whose full path equals path are removed regardless of
                // quarantine.
                errorList.RemoveAll(e => Equals(e.ErrorData.FullPath, path));
                unitOfWork.SaveChanges("ClearErrors");
            }
        }

        /// <summary>
        /// Clears errors for account only.
        /// </summary>
        /// <param name="accounts">The accounts.</param>
        public void ClearErrors(params Account[] accounts)
        {
            // Flattens the mappings of all accounts into one call, so the deletions are saved
            // together; an account with no mappings adds nothing.
            ClearErrors(accounts.SelectMany(account => account.FolderMappings).ToArray());
        }

        /// <summary>
        /// Removes from memory the account's errors of exactly errorType; subclasses do not match.
        /// </summary>
        public void RemoveErrorsOfLoginForAccount(Account account, Type errorType)
        {
            errorList.RemoveAll(x => x.GetType() == errorType && x.Account.Id == account.Id);

            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                // In the database, every row of the account whose message contains LGI-0006 is
                // deleted, whatever errorType was passed, and all deletions are saved together.
                var items = unitOfWork.CyleVelSynchronizationErrorRepository.FindByAccount(account.Id).ToList();
                foreach(var item in items)
                {
                    if(item.Message.Contains("LGI-0006"))
                    {
                        unitOfWork.CyleVelSynchronizationErrorRepository.Delete(item);
                    }
                }
                unitOfWork.SaveChanges("RemoveErrorsOfLoginForAccount");
            }
        }
    }
}
