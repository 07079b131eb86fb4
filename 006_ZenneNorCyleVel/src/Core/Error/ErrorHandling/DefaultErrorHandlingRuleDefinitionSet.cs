/*
 * Defines the built-in table of error handling rules as one array of ErrorHandlingRule objects,
 * exposed through a read/write property. Each rule pairs a synchronization error type name and a
 * match value (a code, an HTTP status, an exception name or "*") with settings for warning the
 * user, stopping synchronization, retrying and the delay between attempts. A field initializer
 * builds the array once per instance, so every translated CustomErrorMessage is fetched from the
 * IoC container during construction. The nine attached delegates resolve their services only when
 * invoked. They call UpdateAccess.UpdateAsync, signal the synchronization manager, or unlink a
 * folder mapping on the dispatcher thread and clear stored update ids; two of those also delete
 * the local folder.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Update;
using ZenneNor.CyleVel.Update.Check;
using System;

namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    /// <summary>
    /// Has no logic of its own: it meets the interface by handing out the rule array and letting
    /// callers replace it, so the translation manager must already be registered in the container
    /// before an instance is created, or construction fails.
    /// </summary>
    public class DefaultErrorHandlingRuleDefinitionSet : IErrorHandlingRuleDefinitionSet
    {
        /// <summary>
        /// Get and set both use the same field and make no copy. A caller that changes an element
        /// of the returned array changes the rules every other caller of this instance sees. The
        /// setter takes any array, including null, without a check.
        /// </summary>
        public ErrorHandlingRule[] ErrorHandlingRules
        {
            get
            {
                return defaultRules;
            }
            set
            {
                // Replacing the array drops all 45 defaults for this instance only; a new instance
                // builds a fresh array from the initializer, with messages translated again at
                // that moment.
                defaultRules = value;
            }
        }

        /// <summary>
        /// Holds 45 rules: 15 for RemoteSynchronizationError, 14 for
        /// LocalExceptionSynchronizationError, 8 for HttpProtocolSynchronizationError, 3 each for
        /// HttpProtocolSynchronizationWithoutResponseError and
        /// LongPollingErrorSynchronizationError, and 2 for LoginError. Each pair of type name and
        /// match value appears once, but a value can recur under different types: IFO-0415 under
        /// Remote and Local, 408 under Http and Local, SVL-0016 under Local and LongPolling. Every
        /// type except the without-response type has a "*" rule, and that rule has the highest
        /// priority number within its type (999, or 3 for long polling). Priority numbers repeat
        /// freely; for example, DRV-0014 and DRV-0015 both use 2.
        /// </summary>
        private ErrorHandlingRule[] defaultRules =
            {
                // Force client update
                // too many items
                new ErrorHandlingRule
                {
                    // The first two rules share the same delay and the same update delegate but
                    // differ in code, priority, severity and warning setting. Their DelayTime of 4
                    // * 3600 * 1000 = 14,400,000 is 240 times the 60 * 1000 = 60,000 used by most
                    // retrying rules. Only DRV-0029 sets ErrorSeverity (200), and only DRV-0014
                    // and DRV-0011 set PersistError. A property a rule leaves out, such as Retry
                    // on DRV-0016 or on the two connection-failure rules, takes whatever default
                    // ErrorHandlingRule gives it.
                    Priority = 0,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0028",
                    WarnUser = WarnOnError.OnlyIfStopped,
                    StopSynchronization = StopOnError.DependsOnSource,
                    Retry = true,
                    DelayTime = 4 * 3600 * 1000,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Runs only when this rule is applied. The update strategy is resolved
                        // from the container at that moment rather than when the array is built,
                        // and the call passes the root folder mapping before the account, the
                        // reverse of the delegate's own parameter order, with checkForAutoUpdate
                        // set to false.
                        UpdateAccess.UpdateAsync(IocContainer.Get<IUpdateStrategy>(), rootFolderMapping, account, checkForAutoUpdate: false);
                    }
                },
                // file too big
                new ErrorHandlingRule
                {
                    Priority = 1,
                    ErrorSeverity = 200,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0029",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.DependsOnSource,
                    Retry = true,
                    DelayTime = 4 * 3600 * 1000,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Same call as the DRV-0028 delegate, but written as a separate anonymous
                        // method, so editing one leaves the other unchanged.
                        UpdateAccess.UpdateAsync(IocContainer.Get<IUpdateStrategy>(), rootFolderMapping, account, checkForAutoUpdate: false);
                    }
                },

                // Remote
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0014",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Deleting_Directory").ToString(),
                    PersistError = false
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0015",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Creating_Directory").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0012",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Creating_File").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 4,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0011",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Deleting_File").ToString(),
                    PersistError = false
                },
                new ErrorHandlingRule
                {
                    Priority = 4,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0013",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Modifying_File").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0006",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.No,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },

                // Stop Sync
                new ErrorHandlingRule
                {
                    Priority = 6,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0016",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.Yes
                },

                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0044", // Folder is bound to another backend - SOS stops sync
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = true,
                    CustomErrorMessage = string.Empty,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFoldermapping)
                    {
                        // Dispatcher.Invoke runs the lambda on the application's dispatcher thread
                        // and blocks the caller until it finishes, so the unlink and the
                        // configuration clean-up are complete before the delegate returns.
                        // App.Current is dereferenced without a check, so this needs a running
                        // application object.
                        App.Current.Dispatcher.Invoke(
                            () =>
                            {
                                // The steps in the try form one ordered chain. The first step that
                                // throws skips every later step, and the catch logs and swallows
                                // the exception, so nothing propagates out of Invoke back to
                                // whoever ran the rule.
                                try
                                {
                                    // For DRV-0044 the lock is released before the unlink; the
                                    // DRV-0033 delegate below makes the same two calls in the
                                    // opposite order. If Unlock throws here, the mapping is
                                    // neither unlinked nor cleaned up.
                                    DirectoryManager.Instance.Unlock(rootFoldermapping);
                                    // The unlinker is fetched from the container on each run, so
                                    // it reflects whatever registration is current when the error
                                    // occurs.
                                    IocContainer.Get<IUnlinker>().Unlink(rootFoldermapping);
                                    // Fetching the configuration inside the try means a missing
                                    // registration is logged like any other failure instead of
                                    // escaping the dispatcher call.
                                    var configuration = IocContainer.Get<IConfiguration>();
                                    // The first two keys are removed for the folder mapping's Id
                                    // and the remaining five for the account's Id. The keys are
                                    // literal strings, so they only take effect if they match
                                    // exactly what the configuration stores.
                                    configuration.DeleteIdFromUpdates("2.0.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.2.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.6.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.8.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.9.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.10.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.12.0", account.Id);
                                }
                                catch (Exception e)
                                {
                                    // Only the exception message goes to the error log and the
                                    // stack trace goes to the verbose level. The code text is
                                    // hard-coded, so a copy of this block for another rule needs
                                    // its own text.
                                    Logger.Error("Error handling DRV-0044: " + e.Message);
                                    Logger.Verbose(e.StackTrace);
                                }
                            }
                        );
                    }
                },
                new ErrorHandlingRule
                {
                    Priority = 6,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0033", // FolderCopyInsideModifyRights - SOS stops sync
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = true,
                    CustomErrorMessage = string.Empty,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Same pattern as DRV-0044: a blocking run on the dispatcher thread, with
                        // every failure logged and swallowed inside the lambda.
                        App.Current.Dispatcher.Invoke(
                            () =>
                            {
                                try
                                {
                                    // Here the unlink comes first. If Unlink throws, the mapping
                                    // stays locked and none of the update ids are cleared.
                                    IocContainer.Get<IUnlinker>().Unlink(rootFolderMapping);
                                    // Reached only after a successful unlink. A failure here
                                    // leaves the mapping unlinked but still locked, with the
                                    // configuration untouched.
                                    DirectoryManager.Instance.Unlock(rootFolderMapping);
                                    var configuration = IocContainer.Get<IConfiguration>();
                                    // The seven removals repeat the DRV-0044 list key for key,
                                    // using the folder mapping's Id for the first two keys and the
                                    // account's Id for the rest.
                                    configuration.DeleteIdFromUpdates("2.0.0", rootFolderMapping.Id);
                                    configuration.DeleteIdFromUpdates("2.2.0", rootFolderMapping.Id);
                                    configuration.DeleteIdFromUpdates("2.6.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.8.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.9.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.10.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.12.0", account.Id);
                                }
                                catch (Exception e)
                                {
                                    // The rule's own code in the text is what tells the log
                                    // entries of this handler apart from the near-identical
                                    // DRV-0044 handler.
                                    Logger.Error("Error handling DRV-0033: " + e.Message);
                                    Logger.Verbose(e.StackTrace);
                                }
                            }
                        );
                    }
                },

                // Local
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "DRV-0023",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    MaxRetry = 10,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_DRV0023").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 4,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0024",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.No,
                    Retry = false
                },
                new ErrorHandlingRule
                {
                    Priority = 4,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "DRV-0025",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.No,
                    Retry = false
                },
                new ErrorHandlingRule()
                {
                    Priority = 6,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "IFO-0415",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_IFO_0415").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 999,
                    SynchronizationErrorClassTypeName = typeof(RemoteSynchronizationError).FullName,
                    MatchValue = "*",
                    StopSynchronization = StopOnError.DependsOnSource,
                    WarnUser = WarnOnError.OnlyIfStopped
                },

                // HTTP general
                new ErrorHandlingRule // Proxy authentification required
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "407",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes,
                    Retry = false
                },
                new ErrorHandlingRule // Request Timeout
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "408",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },
                new ErrorHandlingRule // Too Many Requests
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "429",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "500",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    MaxRetry = 10,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "502",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    MaxRetry = 10,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },
                new ErrorHandlingRule
                {
                    Priority = 4,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "503",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 5 * 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Service_Unavailable").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "504",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    MaxRetry = 10,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },

                // HTTP connection errors
                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationWithoutResponseError).FullName,
                    MatchValue = "NameResolutionFailure",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes
                },
                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationWithoutResponseError).FullName,
                    MatchValue = "ConnectFailure",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes
                },
                new ErrorHandlingRule
                {
                    Priority = 5,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationWithoutResponseError).FullName,
                    MatchValue = "Timeout",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.No,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },

                // The rest, i.e. all other HTTP errors
                new ErrorHandlingRule
                {
                    Priority = 999,
                    SynchronizationErrorClassTypeName = typeof(HttpProtocolSynchronizationError).FullName,
                    MatchValue = "*",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    MaxRetry = 10,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },

                // Local Exception
                new ErrorHandlingRule
                {
                    Priority = 0,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "SES-0203",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    MaxRetry = 3,
                    DelayTime = 60 * 1000,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Resolves the synchronization manager each time the rule is applied and
                        // signals an expired session for this account and folder mapping. The rule
                        // allows at most 3 retries (MaxRetry = 3), with DelayTime 60 * 1000 =
                        // 60,000, no instant first retry, and no DelayTimeIncreaseFactor.
                        IocContainer.Get<ISynchronizationManager>().SignalSessionExpired(account, rootFolderMapping);
                    }
                },
                new ErrorHandlingRule
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "SES-0206",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    MaxRetry = 3,
                    DelayTime = 60 * 1000,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Same signal as SES-0203; the two rules differ only in match value and in
                        // priority (1 instead of 0).
                        IocContainer.Get<ISynchronizationManager>().SignalSessionExpired(account, rootFolderMapping);
                    }
                },

                new ErrorHandlingRule
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "IFO-0415",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_IFO_0415").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "SVL-0016",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_No_Drive_Description").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 0,
                    SynchronizationErrorClassTypeName = typeof(LoginError).FullName,
                    MatchValue = "LGI-0006",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    MaxRetry = 3,
                    DelayTime = 60 * 1000,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFolderMapping)
                    {
                        // Unlike the session signals, this one takes only the account, so the
                        // folder mapping handed to the delegate is not used. The LoginError "*"
                        // rule that follows retries up to 10 times and has no delegate, so only
                        // LGI-0006 triggers this signal.
                        IocContainer.Get<ISynchronizationManager>().SignalWrongCredentials(account);
                    }
                },
                new ErrorHandlingRule
                {
                    Priority = 999,
                    SynchronizationErrorClassTypeName = typeof(LoginError).FullName,
                    MatchValue = "*",
                    WarnUser = WarnOnError.OnMaxRetryExeeded,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    MaxRetry = 10,
                    DelayTime = 60 * 1000
                },

                // Longpolling
                new ErrorHandlingRule
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(LongPollingErrorSynchronizationError).FullName,
                    MatchValue = "MFA-0001",
                    StopSynchronization = StopOnError.Yes,
                    Retry = false,
                    InstantRetryOnFirstAttempt = false
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(LongPollingErrorSynchronizationError).FullName,
                    MatchValue = "SVL-0016",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Wizard_Error_No_Drive_Description").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(LongPollingErrorSynchronizationError).FullName,
                    MatchValue = "*",
                    StopSynchronization = StopOnError.Yes,
                    WarnUser = WarnOnError.No,
                    InstantRetryOnFirstAttempt = false,
                    Retry = true,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },



                // IO Error in general
                new ErrorHandlingRule
                {
                    Priority = 0,
                    MatchValue = "CyleVelVirtualFileItemException",
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.Yes
                },
                new ErrorHandlingRule
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "UnauthorizedAccessException",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = IocContainer.Get<ITranslationManager>().Translate("Error_Local_File_Access").ToString()
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "PathTooLongException",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false
                },
                new ErrorHandlingRule
                {
                    Priority = 2,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "CyleVelSimulateException",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "FLD-0003",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = string.Empty,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFoldermapping)
                    {
                        // Same dispatcher pattern as the remote unlink rules, with one extra step
                        // that deletes the mapping's local folder from disk. The rule itself sets
                        // StopSynchronization to No and Retry to false.
                        App.Current.Dispatcher.Invoke(
                            () =>
                            {
                                // If Unlink, Unlock or the deletion throws, the configuration
                                // entries stay in place and the exception is only logged.
                                try
                                {
                                    // Unlink then Unlock, the same order as the DRV-0033 delegate,
                                    // and both finish before anything is removed from disk.
                                    IocContainer.Get<IUnlinker>().Unlink(rootFoldermapping);
                                    DirectoryManager.Instance.Unlock(rootFoldermapping);
                                    // AlphaFS Directory.Delete with recursive set to true removes
                                    // LocalFolderPath together with every file and subfolder
                                    // inside it. Nothing goes to a recycle bin, so the local copy
                                    // is gone once the call returns.
                                    Alphaleonis.Win32.Filesystem.Directory.Delete(
                                        rootFoldermapping.LocalFolderPath,
                                        true
                                    );
                                    // Runs only after a successful delete, so a folder that cannot
                                    // be removed leaves all seven update entries untouched.
                                    var configuration = IocContainer.Get<IConfiguration>();
                                    configuration.DeleteIdFromUpdates("2.0.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.2.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.6.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.8.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.9.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.10.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.12.0", account.Id);
                                }
                                catch (Exception e)
                                {
                                    // The rule's code in the text distinguishes this log entry
                                    // from the otherwise identical FLD-0008 handler.
                                    Logger.Error("Error handling FLD-0003: " + e.Message);
                                    Logger.Verbose(e.StackTrace);
                                }
                            }
                        );
                    }
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "FLD-0008",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = string.Empty,
                    MatchingExecuteFunction = delegate (Account account, FolderMapping rootFoldermapping)
                    {
                        // FLD-0008 repeats FLD-0003 step for step in a separate anonymous method,
                        // so a change to one has to be copied to the other to keep the two alike.
                        App.Current.Dispatcher.Invoke(
                            () =>
                            {
                                try
                                {
                                    // Unlink and unlock again come before the delete, in the same
                                    // order as FLD-0003.
                                    IocContainer.Get<IUnlinker>().Unlink(rootFoldermapping);
                                    DirectoryManager.Instance.Unlock(rootFoldermapping);
                                    // Same recursive delete of the mapping's local folder. If the
                                    // call throws, for instance because a file inside is in use,
                                    // the configuration clean-up below is skipped.
                                    Alphaleonis.Win32.Filesystem.Directory.Delete(
                                        rootFoldermapping.LocalFolderPath,
                                        true
                                    );
                                    // The key list matches FLD-0003 exactly: folder mapping Id for
                                    // the first two keys, account Id for the other five.
                                    var configuration = IocContainer.Get<IConfiguration>();
                                    configuration.DeleteIdFromUpdates("2.0.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.2.0", rootFoldermapping.Id);
                                    configuration.DeleteIdFromUpdates("2.6.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.8.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.9.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.10.0", account.Id);
                                    configuration.DeleteIdFromUpdates("2.12.0", account.Id);
                                }
                                catch (Exception e)
                                {
                                    // This is the last delegate in the array. PTL-0001, the local
                                    // 408 rule and the local "*" rule after it carry no
                                    // MatchingExecuteFunction. The "*" rule relies on
                                    // WarnOnError.OnlyIfStopped and StopOnError.DependsOnSource,
                                    // and it sets no retry or delay of its own.
                                    Logger.Error("Error handling FLD-0008: " + e.Message);
                                    Logger.Verbose(e.StackTrace);
                                }
                            }
                        );
                    }
                },
                new ErrorHandlingRule
                {
                    Priority = 3,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "PTL-0001",
                    WarnUser = WarnOnError.Yes,
                    StopSynchronization = StopOnError.No,
                    Retry = false,
                    CustomErrorMessage = string.Empty
                },

                // Timeout while uploading big file
                new ErrorHandlingRule
                {
                    Priority = 1,
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    MatchValue = "408",
                    WarnUser = WarnOnError.No,
                    StopSynchronization = StopOnError.Yes,
                    Retry = true,
                    InstantRetryOnFirstAttempt = false,
                    DelayTime = 60 * 1000,
                    DelayTimeIncreaseFactor = 1.1f
                },

                // The rest, i.e. all other IO errors
                new ErrorHandlingRule
                {
                    Priority = 999,
                    MatchValue = "*",
                    SynchronizationErrorClassTypeName = typeof(LocalExceptionSynchronizationError).FullName,
                    WarnUser = WarnOnError.OnlyIfStopped,
                    StopSynchronization = StopOnError.DependsOnSource
                }
            };
    }
}
