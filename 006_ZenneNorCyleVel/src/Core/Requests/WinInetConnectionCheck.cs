/*
 * Tracks whether the remote server of the standard account is reachable and raises
 * AvailabilityChanged when that changes. The constructor takes an initial reading and starts a
 * repeating timer. On each tick the state is read again and compared with the previous one, so
 * listeners are called only on transitions. Changing PollInterval replaces the timer.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using log4net;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using Timer = System.Timers.Timer;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class WinInetConnectionCheck : IConnectionCheck
    {
        private readonly IConfiguration configuration;
        private bool connected;
        private int pollInterval;
        private Timer pollTimer;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetCheckConnection(
            string lpszUrl,
            int dwFlags,
            int dwReserved);

        public WinInetConnectionCheck(IConfiguration configuration)
        {
            this.configuration = configuration;
            this.pollInterval = DefaultPollIntervall;
            // Reading before the timer starts gives the first tick a real value to compare
            // against.
            this.connected = IsConnected();
            this.CreateTimer();
        }

        public int PollInterval
        {
            get
            {
                return this.pollInterval;
            }
            set
            {
                this.pollInterval = value;
                this.CreateTimer();
            }
        }

        /// <summary>
        /// Stops an enabled earlier timer and starts a new repeating one with the current interval
        /// in milliseconds.
        /// </summary>
        private void CreateTimer()
        {
            if (this.pollTimer != null && this.pollTimer.Enabled)
            {
                this.pollTimer.Stop();
            }
            this.pollTimer = new Timer(this.PollInterval);
            this.pollTimer.Elapsed += this.Elapsed;
            this.pollTimer.AutoReset = true;
            this.pollTimer.Start();
        }

        /// <summary>
        /// Runs on the timer's thread. For example, a change from false to true raises one event
        /// carrying true, while repeated true readings raise nothing.
        /// </summary>
        private void Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var wasConnected = this.connected;
            this.connected = this.IsConnected();
            if (this.connected != wasConnected)
            {
                this.OnAvailabilityChanged(new InternetAvailabilityChangedEventHandlerArgs(this.connected));
            }
        }

        private void OnAvailabilityChanged(InternetAvailabilityChangedEventHandlerArgs e)
        {
            // The handler is copied first so that an unsubscribe after the null check cannot turn
            // the call into a call on null.
            var handler = AvailabilityChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event InternetAvailabilityChangedEventHandler AvailabilityChanged;

        public bool IsConnected()
        {
            // Asks the WinINet InternetCheckConnection function about the standard account's
            // remote server address.
            return InternetCheckConnection(DirectoryManager.Instance.StandardAccount.RemoteServer, 1, 0);
        }

        /// <summary>
        /// In milliseconds, so the default is 30 seconds.
        /// </summary>
        public const int DefaultPollIntervall = 30000;
    }
}
