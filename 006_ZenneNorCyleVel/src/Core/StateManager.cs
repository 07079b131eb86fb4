/*
 * Turns events about synchronization, connectivity, cache contents, client updates and language
 * changes into one SyncState, with a long and a short status text. The constructor subscribes to
 * each of these sources, and each handler ends in UpdateState. UpdateState evaluates the
 * conditions in a fixed priority order and then raises StateChanged. Translated strings are cached
 * in fields and reloaded when the language changes. UpdateState and the backend availability check
 * share _updateLock, so a state update is skipped while that check holds the lock.
 */
#region Using directives

using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core.Cache;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Util.String;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Update;

#endregion

namespace ZenneNor.CyleVel.Core
{
	/// <summary>
	/// Carries the state that is passed to StateChanged and SyncError handlers.
	/// </summary>
	public class StateManagerEventArgs : EventArgs
	{
		#region Public Properties

		public SyncState CurrentState { get; set; }

		#endregion
	}

	public class StateMonitor : IStateMonitor, IWeakEventListener
	{
		#region Fields

		private readonly IDownloadManager _downloadManager;

		private readonly IItemCache _stateCache;

		private readonly ISynchronizationManager _synchronizationManager;

		private readonly ITranslationManager _translationManager;

		/// <summary>
		/// Reset when the sync manager starts and whenever UpdateState finds the client offline or
		/// stopped, so the backend is queried again after those. It is set once a check has run,
		/// whether the check succeeded or failed.
		/// </summary>
		private bool _checkedCyleVelAvailability;

		private string _connectingString;

		private string _downloadString;

		private string _offlineString;

		private bool _isConnected;

		/// <summary>
		/// Starts as true, so the backend counts as available until a check says otherwise.
		/// </summary>
		private bool _isCyleVelAvailableOnBackend = true;

		/// <summary>
		/// Item count at the last state change. A different count makes UpdateState rewrite the
		/// texts, even when the state and text are unchanged.
		/// </summary>
		private int _itemsSyncing;

		private string _notConfiguredString;

		private string _cyleVelNotAvailableOnBackendString;

		private string _synchronizationStoppedString;

		private string _synchronizedString;

		private string _synchronizingString;

		private readonly IUploadManager _uploadManager;

		private string _uploadString;

		/// <summary>
		/// Guards UpdateState and the availability check. UpdateState only tries to take the lock,
		/// so concurrent updates are dropped rather than queued.
		/// </summary>
		private readonly object _updateLock = new object();

		#endregion

		#region Constructors and Destructors

		public StateMonitor(ISynchronizationManager synchronizationManager, IItemCache stateCache,
			IDownloadManager downloadManager, IUploadManager uploadManager, ITranslationManager translationManager)
		{
			try
			{
				// Initial state

				State = SyncState.Stopped;
				TextForState = _synchronizedString;

				// Save service referenced
				_stateCache = stateCache;
				_downloadManager = downloadManager;
				_uploadManager = uploadManager;

				// Receive sync queue events
				_synchronizationManager = synchronizationManager;
				_translationManager = translationManager;
				// Registered through a weak event manager, so ReceiveWeakEvent is the callback for
				// language changes.
				LanguageChangedEventManager.AddListener(translationManager, this);

				// Check if we are connected to internet

				_isConnected = IocContainer.Get<IConnectionCheck>().IsConnected();

				// Loads the translations without updating the state. UpdateState runs once at the
				// end, after every subscription is in place.
				TranslateStateTexts(false);

				synchronizationManager.Started += SyncManagerStarted;
				synchronizationManager.Stopped += SyncManagerStopped;
				synchronizationManager.RequestExecuted += QueueRequestExecuted;

				// Receive cache events
				stateCache.CacheChanged += CacheStateChanged;

				// Receive availability events
				IocContainer.Get<IConnectionCheck>().AvailabilityChanged += StateMonitor_AvailabilityChanged;

				// Receive updating events
				UpdateAccess.IsUpdatingChanged += UpdateAccessIsUpdatingChanged;

				UpdateState();
			}
			catch (Exception exception)
			{
				Logger.Error(exception.Message);
				Logger.Verbose(exception.StackTrace);
				// Construction failures are logged and then rethrown, so the caller never receives
				// a partly wired monitor.
				throw;
			}
		}

		#endregion

		#region Public Events

		public event StateManagerEventHandler StateChanged;

		public event StateManagerEventHandler SyncError;

		#endregion
		
		#region Public Properties

		public SyncState State { get; private set; }

		public string TextForState { get; private set; }

		public string ShortTextForState { get; private set; }

		#endregion

		#region Public Methods and Operators

		public void RefreshState()
		{
			UpdateState();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Caches each translated text in its field. Passing true also recomputes the state, so the
		/// new language shows at once.
		/// </summary>
		private void TranslateStateTexts(bool updateState)
		{
			_notConfiguredString = (string)_translationManager.Translate("Warning_No_Account_Configured");
			_connectingString = (string)_translationManager.Translate("State_Connecting");
			_synchronizedString = (string)_translationManager.Translate("State_Synchronized");
			_synchronizationStoppedString = (string)_translationManager.Translate("State_Stopped");
			_synchronizingString = (string)_translationManager.Translate("State_Synchronizing");
			_uploadString = (string)_translationManager.Translate("State_Upload");
			_downloadString = (string)_translationManager.Translate("State_Download");
			_offlineString = (string)_translationManager.Translate("State_Offline");
			_cyleVelNotAvailableOnBackendString = (string)_translationManager.Translate("State_CyleVelNoAvailableOnBackend", IocContainer.Get<IConfiguration>().ApplicationNameInApp);

			if (updateState)
				UpdateState();
		}

        ~StateMonitor()
        {
            LanguageChangedEventManager.RemoveListener(_translationManager, this);
        }

		private void SyncManagerStarted(object sender, RequestEventArgs e)
		{
			_checkedCyleVelAvailability = false;
		}

		private void UpdateAccessIsUpdatingChanged(UpdateAccessEventArgs e)
		{
			UpdateState();
		}

		private void SyncManagerStopped(object sender, RequestEventArgs e)
		{
			UpdateState();
		}

		private void QueueRequestExecuted(object sender, RequestEventArgs e)
		{
			UpdateState();
		}

		#region Availability

		/// <summary>
		/// Queries the mapping's account at most once until _checkedCyleVelAvailability is reset,
		/// and stops synchronization if the backend reports it unavailable. An exception also
		/// counts as unavailable and becomes an error. A web exception with an HTTP response
		/// becomes an HTTP protocol error, and any other exception becomes a local exception error.
		/// A failed name resolution is passed on as a missing internet connection.
		/// </summary>
		private void CheckCyleVelAvailability(FolderMapping rootFolder)
		{
			AbstractSynchronizationError synchronizationError = null;
			var noInternetConnection = false;
			if (_checkedCyleVelAvailability == false)
			{
				try
				{
					// Update backed availability
					lock (_updateLock)
					{
						_isCyleVelAvailableOnBackend = IocContainer.Get<ICyleVelAvailability>().IsCyleVelAvailable(rootFolder.Account);
						if (!_isCyleVelAvailableOnBackend)
						{
							// Stop sync if not available on backend
							StartStopFacade.Stop();
						}
					}
				}
				catch (Exception exception)
				{
					Logger.Error(exception.Message);
					Logger.Info(exception.StackTrace);
					// Not available on backend

					_isCyleVelAvailableOnBackend = false;
					synchronizationError =
						new LocalExceptionSynchronizationError(rootFolder, exception, @"\", string.Empty, "client");
					var webException = exception as WebException;
					if (webException != null)
					{
						var exWebResponse = webException.Response as HttpWebResponse;
						if (exWebResponse != null)
						{
							Logger.Error(string.Format("Http protocol error status code {0}", (int)exWebResponse.StatusCode));
							synchronizationError =
								new HttpProtocolSynchronizationError(rootFolder, webException, "/", string.Empty, "client");
						}
						else
						{
							noInternetConnection = webException.Status == WebExceptionStatus.NameResolutionFailure;
						}
					}
				}
				finally
				{
					// Mark backend availablity check as done.
					_checkedCyleVelAvailability = true;
				}

				// An error exists only when the query threw. It is added after the lock has been
				// released.
				if (synchronizationError != null)
					IocContainer.Get<IErrorManager>().AddError(synchronizationError, true, noInternetConnection);
			}
		}

		private void StateMonitor_AvailabilityChanged(object sender, InternetAvailabilityChangedEventHandlerArgs e)
		{
			try
			{
				// The stored flag decides the offline branch on this and every later
				// recomputation.
				_isConnected = e.IsConnected;
				UpdateState();
			}
			catch (Exception exception)
			{
				Logger.Error(exception.Message);
				Logger.Verbose(exception.StackTrace);
			}
		}

		#endregion
        
		#region Cache

		private void CacheStateChanged(object sender, ItemCacheEventArgs e)
		{
			UpdateState();
		}

		#endregion

		#region UpdateState

		/// <summary>
		/// Picks the state in priority order: offline, not configured, backend unavailable while
		/// stopped, then, if running, updating, synchronizing, or synchronized depending on errors,
		/// and otherwise stopped. If another thread holds _updateLock, the call returns without
		/// raising StateChanged.
		/// </summary>
		private void UpdateState()
		{
			string shortText = string.Empty;
			if (Monitor.TryEnter(_updateLock))
			{
				// Kept if an exception is thrown before any branch assigns a state, and reported
				// to StateChanged in that case.
				var newState = SyncState.NotAvailableOnBackend;
				try
				{
					var newText = string.Empty;
					int itemCount = _stateCache.Items.Count;

					if (!_isConnected)
					{
						newState = SyncState.NotConnected;
						newText = _offlineString;
						// Going offline forces a fresh backend availability check once the
						// connection returns.
						_checkedCyleVelAvailability = false;
					}
					else if (!ConfigurationCheck.BasicsConfigured())
					{
						newState = SyncState.NotConfigured;
						newText = _notConfiguredString;
					}
					else if (!_isCyleVelAvailableOnBackend && !_synchronizationManager.IsRunning)
					{
						newState = SyncState.NotAvailableOnBackend;
						newText = _cyleVelNotAvailableOnBackendString;
					}
					else if (_synchronizationManager.IsRunning)
					{
						if (UpdateAccess.IsUpdating)
						{
							newState = SyncState.UpdatingClient;
							newText = "Updating ...";
						}
						else if (_stateCache.IsSynchronizing)
						{
							newState = SyncState.Synchronizing;

							// With no items in the cache, the state is Synchronizing but newText
							// stays empty.
							if (itemCount > 0)
							{
								var remainingTimeText = "-";
								var directories = 0;
								if (_stateCache.SynchronizingFolders.Count > 0)
								{
									// Gives the position of the folder in progress, counted from
									// 1. With 10 folders in the cycle and 3 still synchronizing,
									// the result is 8, shown as 8/10. With no folders
									// synchronizing it stays 0.
									directories = _stateCache.InitialCycleFolderCount - _stateCache.SynchronizingFolders.Count + 1;
								}
								var bytesPerSecondText = string.Empty;
								if (_stateCache.CurrentItem != null)
								{
									var remainingTime = IocContainer.Get<IRemainingTimeMeasurement>();
									// Shown only when more than one second remains. Otherwise it
									// stays "-" and the remaining-time line below is left out.
									if (remainingTime.TimeRemaining.TotalSeconds > 1)
										remainingTimeText = remainingTime.AppropriatedString;

									var s = (string)_translationManager.Translate("State_FileAmount", _stateCache.SynchronizingFiles.Count, remainingTimeText);
                                    // A speed of zero or less is shown as "-" instead of a rate.
                                    string downloadSpeedText = _downloadManager.AverageBytesPerSecond > 0 ?
										BytePrettyPinter.ToAppropriated((long)_downloadManager.AverageBytesPerSecond) + "/s" : 
										"-";
                                    string uploadSpeedText = _uploadManager.AverageBytesPerSecond > 0 ? 
										BytePrettyPinter.ToAppropriated((long)_uploadManager.AverageBytesPerSecond) + "/s" : 
										"-";

                                    bytesPerSecondText = _downloadString + " " + downloadSpeedText + " " + _uploadString + " " + uploadSpeedText;
                                }
								newText = (string)_translationManager.Translate("State_Info") + " " +  (string)_translationManager.Translate("State_Synchronizing");
								newText += Environment.NewLine;
								newText += $"{(string)_translationManager.Translate("State_Directory")} {directories}/{_stateCache.InitialCycleFolderCount}";
								newText += Environment.NewLine;
								newText += $"{(string)_translationManager.Translate("State_File")} {_stateCache.SyncedFilesCount}/{_stateCache.InitialFolderFileCount}";
								newText += Environment.NewLine;
								newText += bytesPerSecondText;

								if(remainingTimeText != "-")
								{
									newText += Environment.NewLine;
									newText += (string)_translationManager.Translate("State_Remaining") + " " + remainingTimeText;
								}
							}
						}
						else
						{
							var errorManager = IocContainer.Get<IErrorManager>();
							// An empty error list, or errors that all allow sync to continue,
							// count as synchronized.
							if (errorManager.Errors.Count == 0 ||
							    errorManager.Errors.Where(x => x.ContinueSync).ToList().Count == errorManager.Errors.Count)
							{
								newState = SyncState.Synchronized;
								newText = _synchronizedString;
							}
							else
							{
								var errorSeverityHandling = IocContainer.Get<IErrorSeverityHandling>();
								// The severity check picks the error to show. If it returns none,
								// the state falls back to Synchronized. The short text passes the
								// message through Shorten(40).
								var max = errorSeverityHandling.CheckSeverity(errorManager.Errors.ToArray());
								if (max != null)
								{
									newState = SyncState.Synchronizing;
									var text = _synchronizingString;
									var shortIntermediateText = _synchronizingString;
									text += Environment.NewLine + max.ErrorData.Message;
									shortIntermediateText += Environment.NewLine + max.ErrorData.Message.Shorten(40);
									newText = text;
									shortText = shortIntermediateText;
								}
								else
								{
									newState = SyncState.Synchronized;
									newText = _synchronizedString;
								}
							}
						}
					}
					else
					{
						// Stopped (but connected, configured, available and state not faulted)
						newState = SyncState.Stopped;
						newText = _synchronizationStoppedString;
						_checkedCyleVelAvailability = false;
					}
					// The properties are written only when the state, item count or text changed.
					// The short text falls back to the long one when no separate short text was
					// built.
					if (State != newState || _itemsSyncing != itemCount || TextForState != newText)
					{
						TextForState = newText;
						ShortTextForState = string.IsNullOrEmpty(shortText) ? newText : shortText;
						State = newState;
						_itemsSyncing = itemCount;
					}

					//fix problem: when there isn't any active account, the state icon should be "no account"
					if (DirectoryManager.Instance.Accounts.Count == 0)
						TextForState = ShortTextForState = (string)_translationManager.Translate("Warning_No_Account_Configured");
					else if (DirectoryManager.Instance.StandardAccount == null)
						TextForState = ShortTextForState = (string)_translationManager.Translate("Warning_No_Account_Activated");
				}
				catch (Exception exception)
				{
					Logger.Error("Error State Manager: " + exception.Message);
					Logger.Verbose(exception.StackTrace);
				}
				finally
				{
					Monitor.Exit(_updateLock);
				}
				// Raised after the lock is released, once per successful entry, even when nothing
				// changed.
				OnStateChanged(newState);
			}
		}

		#endregion

		#endregion

		protected virtual void OnStateChanged(SyncState state)
		{
			var handler = StateChanged;
			if (handler != null)
				handler(this, new StateManagerEventArgs { CurrentState = state });
		}

		protected virtual void OnSyncError(SyncState state)
		{
			var handler = SyncError;
			if (handler != null)
				handler(this, new StateManagerEventArgs { CurrentState = state });
		}

        /// <summary>
        /// Handles only LanguageChangedEventManager, retranslating the texts and recomputing the
        /// state. Returning false tells WPF's weak event system that this listener did not handle
        /// the event.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) 
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                TranslateStateTexts(true);
                return true;	
            }
            return false;
        }
    }
}
