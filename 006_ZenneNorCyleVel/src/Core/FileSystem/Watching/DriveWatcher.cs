/*
 * Polls for paused accounts whose drive went missing and raises an event for those whose drive
 * root is present again. A one-shot timer pulses a shared monitor. A background thread started by
 * StartWork checks the accounts, then waits for the next pulse. StopWork clears the run flag,
 * disposes the timer and wakes the thread so it can leave its loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZenneNor.CyleVel.Core.FileSystem.Watching {
    public class DriveWatcher {
        public delegate void DriveWatcherEventHandler(object sender, DriveWatcherEventArgs e);

        private readonly int _interval;
        private readonly Timer _timer;
        private readonly object _statusLock = new object();
        private bool _run = true;

        public DriveWatcher(int interval) {
            _interval = interval;
            // A period of -1 makes the timer fire once; Callback re-arms it, so ticks never
            // overlap.
            _timer = new Timer(Callback, null, _interval, -1);
        }

        public event DriveWatcherEventHandler AccountsAvailableAgain;

        protected virtual void OnAccountsAvailableAgain(DriveWatcherEventArgs args) {
            AccountsAvailableAgain?.Invoke(this, args);
        }

        private void Callback(object state) {
            // pulse main thread
            lock (_statusLock) {
                Monitor.Pulse(_statusLock);
                // Once StopWork has cleared _run, the timer is not re-armed.
                if (_run) {
                    _timer.Change(_interval, -1);
                }
            }
        }

        /// <summary>
        /// Each call starts another worker thread sharing the same lock.
        /// </summary>
        public void StartWork() {
            lock (_statusLock) {
                var thread = new Thread(DoWork) {IsBackground = true};
                thread.Start();
            }
        }

        public void StopWork() {
            lock (_statusLock) {
                _run = false;
                _timer.Dispose();
                Monitor.Pulse(_statusLock);
            }
        }

        /// <summary>
        /// The first check runs at once, not after the first tick. A pulse sent while the worker is
        /// checking is not queued, so the worker then waits for the following tick.
        /// </summary>
        private void DoWork() {
            while (_run) {
                lock (_statusLock) {
                    // check which disconnected accounts should be checked
                    List<Account> possiblyAvailableAccounts = DirectoryManager.Instance.Accounts.FindAll(x => x.IsPaused && x.PausedMissingDrive);
                    if (possiblyAvailableAccounts.Count > 0) {
                        List<Account> accountsAgainAvailable = new List<Account>();
                        foreach (var account in possiblyAvailableAccounts) {
                            // check if connection is available again
                            string drive = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(account.MainFolderPath);
                            // Matching is by the drive root string: an account under "E:\Sync"
                            // gives "E:\", which must equal a listed drive's Name.
                            var found = Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives().Any(x => x.Name == drive);
                            if (found) {
                                accountsAgainAvailable.Add(account);
                            }
                        }
                        // send event if available again
                        if (accountsAgainAvailable.Count > 0) {
                            // Handlers run on the worker thread while _statusLock is held.
                            OnAccountsAvailableAgain(new DriveWatcherEventArgs(){AccountsAgainAvailable = accountsAgainAvailable});
                        }
                    }

                    // wait for timer event
                    Monitor.Wait(_statusLock);
                }
            }
            
        }
    }
}
