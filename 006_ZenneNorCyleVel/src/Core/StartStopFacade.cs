/*
 * Drives the synchronization manager through start, continue, resume, stop and toggle, and first
 * logs in standard accounts where needed. Every call gets its services from IocContainer, so the
 * class keeps no state of its own. Start and StartAsync follow the same sequence. They log in and,
 * only when DirectoryManager has active folders, call Lock. They then start work, polling and long
 * polling where each is not already active, and they cache remote settings for each logged-in
 * account. Resume chains an account update, a login, Continue and, as a fallback, Start.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Core
{
    internal static class StartStopFacade
	{
		#region Public Methods and Operators

		/// <summary>
		/// Returns true only when the manager was already running and not stopping, after calling
		/// ContinueWork. Otherwise nothing is resumed and the caller decides what to do, as Resume
		/// does by calling Start. The login and folder consolidation run first whatever the result,
		/// and the value returned by LoginIfRequired is not checked here.
		/// </summary>
		public static bool Continue()
		{
			LoginIfRequired();
			DirectoryManager.Instance.ConsolidateFolders();
			var synchronizationManager = IocContainer.Get<ISynchronizationManager>();

			// Resume sync and polling operations.
			if (synchronizationManager.IsRunning && !synchronizationManager.IsStopping)
			{
				synchronizationManager.ContinueWork();
				return true;
			}

			return false;
		}

        /// <summary>
        /// Reports which operations this call started. A flag stays false when the login failed,
        /// when the operation was already active, or when nothing was started.
        /// </summary>
        public class StartResult
        {
            public bool SynchronizationStarted { get; set; }
            public bool PollingStarted { get; set; }
            public bool LongPollingStarted { get; set; }
        }

        /// <summary>
        /// Each operation starts only if it is not already active, so a second call to Start
        /// returns all flags false. With no active folders, nothing is locked or started, but
        /// remote settings are still kept.
        /// </summary>
        public static StartResult Start()
		{
			var configuration = IocContainer.Get<IConfiguration>();
			var synchronizationManager = IocContainer.Get<ISynchronizationManager>();
            var startResult = new StartResult();

            if (!LoginIfRequired())
			{
                Logger.Error("At least one login failed during startup.");
                startResult.SynchronizationStarted = false;
                startResult.LongPollingStarted = false;
                startResult.PollingStarted = false;
            }
			else
			{
				if (DirectoryManager.Instance.ActiveFolders.Count > 0)
				{
                    synchronizationManager.Lock();

                    // Start sync operation.
                    if (!synchronizationManager.IsRunning)
					{
						synchronizationManager.StartWork();
                        startResult.SynchronizationStarted = true;
                    }

                    // Start polling operation
                    if (!synchronizationManager.IsPolling)
					{
						var pollingInterval = configuration.PollingInterval;
						// A zero or negative interval turns polling off. With PollingInterval 0
						// this branch is skipped and PollingStarted stays false, while work and
						// long polling still start.
						if (pollingInterval > 0)
						{
							synchronizationManager.StartPolling(pollingInterval);
							startResult.PollingStarted = true;
						}
					}

                    // Start long polling operation
                    if (!synchronizationManager.IsLongPolling)
					{
						synchronizationManager.StartLongPolling();
                        startResult.LongPollingStarted = true;
                    }
                }
			}

            // Runs after both branches, so remote settings are refreshed even after a failed
            // login, for whichever accounts are logged in.
            KeepRemoteSettings();
            return startResult;
        }

        /// <summary>
        /// Follows the same steps as Start, but the logins are awaited and the remote settings
        /// lookup runs on the thread pool.
        /// </summary>
        public static async Task<StartResult> StartAsync()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            var synchronizationManager = IocContainer.Get<ISynchronizationManager>();
            var startResult = new StartResult();

            if (!await LoginIfRequiredAsync())
            {
                Logger.Error("At least one login failed during startup.");
                startResult.SynchronizationStarted = false;
                startResult.LongPollingStarted = false;
                startResult.PollingStarted = false;
            }
            else
            {
                if (DirectoryManager.Instance.ActiveFolders.Count > 0)
                {
                    synchronizationManager.Lock();

                    // Start sync operation.
                    if (!synchronizationManager.IsRunning)
                    {
                        synchronizationManager.StartWork();
                        startResult.SynchronizationStarted = true;
                    }

                    // Start polling operation
                    if (!synchronizationManager.IsPolling)
                    {
                        var pollingInterval = configuration.PollingInterval;
                        if (pollingInterval > 0)
                        {
                            synchronizationManager.StartPolling(pollingInterval);
                            startResult.PollingStarted = true;
                        }
                    }

                    // Start long polling operation
                    if (!synchronizationManager.IsLongPolling)
                    {
                        synchronizationManager.StartLongPolling();
                        startResult.LongPollingStarted = true;
                    }
                }
            }

            await Task.Run(() => KeepRemoteSettings());
            return startResult;
        }

        /// <summary>
        /// Keeps the remote settings (help link, sharing capabilities) of the accounts logged in, as the
        /// setup wizard does when it finishes.
        /// </summary>
        private static void KeepRemoteSettings()
        {
            var loginManager = IocContainer.Get<Authentication.ILoginManager>();
            // Queries only the accounts that the login manager reports as logged in. Each result
            // overwrites any earlier entry for the same account Id.
            foreach (var account in IocContainer.Get<IConfiguration>().GetAllAccounts(true).Where(loginManager.IsLoggedIn))
            {
                Globals.RemoteCapabilities[account.Id] = RemoteSettings.RemoteSettingsCache.GetSettings(account);
            }
        }

        /// <summary>
        /// Resumes an account saved paused with its password entered again: unpaused and saved, logged
        /// in with the new password, and its mappings synchronized, as the error rule's retry does.
        /// </summary>
        public static void Resume(Account account)
        {
            // The account is saved before the login, so it stays unpaused in the configuration
            // even if the login below fails.
            account.IsPaused = false;
            IocContainer.Get<IConfiguration>().UpdateAccounts(account);

            // Short-circuit order: when Login fails, neither Continue nor Start runs. When it
            // succeeds, Continue resumes a running manager, and Start is the fallback for a
            // stopped one.
            if (IocContainer.Get<Authentication.ILoginManager>().Login(account) && !Continue())
            {
                Start();
            }
        }

        /// <summary>
        /// Stops work, polling and long polling in that order, without checking whether each one
        /// was running. StopAsync does the same on the thread pool.
        /// </summary>
        public static void Stop()
		{
			var synchronizationManager = IocContainer.Get<ISynchronizationManager>();

			// Stop work, polling and long polling
			synchronizationManager.StopWork();
			synchronizationManager.StopPolling();
			synchronizationManager.StopLongPolling();
		}

		public static async Task StopAsync()
        {
			await Task.Run(() =>
			{
				// Stop work, polling and long polling
				var synchronizationManager = IocContainer.Get<ISynchronizationManager>();
				synchronizationManager.StopWork();
				synchronizationManager.StopPolling();
				synchronizationManager.StopLongPolling();
			});
		}

		/// <summary>
		/// Switches on IsRunning alone. Unlike Start, the start path checks for no active folders,
		/// does not call Lock and calls StartWork every time.
		/// </summary>
		public static void Toggle()
		{
			var synchronizationManager = IocContainer.Get<ISynchronizationManager>();
			var configuration = IocContainer.Get<IConfiguration>();

			if (synchronizationManager.IsRunning)
			{
				// Stop work, polling and long polling
				synchronizationManager.StopWork();
				synchronizationManager.StopPolling();
				synchronizationManager.StopLongPolling();
				return;
			}

			if (LoginIfRequired())
			{
                synchronizationManager.StartWork();
                if (!synchronizationManager.IsPolling && configuration.PollingInterval > 0)
                    synchronizationManager.StartPolling(configuration.PollingInterval);
                if (!synchronizationManager.IsLongPolling)
	                synchronizationManager.StartLongPolling();
            }
			else
			{
				Logger.Error("At least one login failed while resuming synchronization.");
                Logger.Error("Synchronization was not started.");
            }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Logs in only the standard accounts from GetAllAccounts(true) that are not logged in yet.
		/// It returns false at the first failed login and leaves later accounts untried. With no
		/// accounts, or with all of them already logged in, it returns true.
		/// </summary>
		private static bool LoginIfRequired()
		{
			var configuration = IocContainer.Get<IConfiguration>();
			var loginManager = IocContainer.Get<Authentication.ILoginManager>();

			foreach (var account in configuration.GetAllAccounts(true))
			{
				if (!loginManager.IsLoggedIn(account) && 
				    account.StandardAccount &&
				    !loginManager.Login(account, null))
				{
					return false;
				}
			}

			return true;
		}

        /// <summary>
        /// Uses the same rules as LoginIfRequired, and awaits each login before trying the next
        /// account.
        /// </summary>
        private static async Task<bool> LoginIfRequiredAsync()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            var loginManager = IocContainer.Get<Authentication.ILoginManager>();

            foreach (var account in configuration.GetAllAccounts(true))
            {
                if (!loginManager.IsLoggedIn(account) && 
				    account.StandardAccount &&
				    !await loginManager.LoginAsync(account, null))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
