/*
 * Reports internet connectivity for the connection check interface. It re-raises NetworkStatus
 * availability changes as AvailabilityChanged events with this instance as sender. IsConnected
 * asks the Windows wininet InternetGetConnectedState function, and the connection-description
 * flags it returns are discarded.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.Core.Requests 
{
    public class NetworkInformationConnectionCheck : IConnectionCheck 
    {
        public NetworkInformationConnectionCheck() 
        {
            // Subscribing here makes NetworkStatus hook the system network-change events if this
            // is its first subscriber.
            NetworkStatus.AvailabilityChanged += NetworkStatus_AvailabilityChanged;
        }

        private void NetworkStatus_AvailabilityChanged(object sender, NetworkStatusChangedArgs e) 
        {
            OnAvailabilityChanged(new InternetAvailabilityChangedEventHandlerArgs(e.IsAvailable));
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) 
        {
            OnAvailabilityChanged(new InternetAvailabilityChangedEventHandlerArgs(e.IsAvailable));
        }

        protected virtual void OnAvailabilityChanged(InternetAvailabilityChangedEventHandlerArgs args) 
        {
            InternetAvailabilityChangedEventHandler handler = AvailabilityChanged;
            handler?.Invoke(this, args);
        }

        public event InternetAvailabilityChangedEventHandler AvailabilityChanged;

        public bool IsConnected() 
        {
            return IsConnectedToInternet();
        }

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsConnectedToInternet() 
        {
            int Description = 0;
            return InternetGetConnectedState(out Description, 0);
        }

        /// <summary>
        /// Returns true at the first interface that is up, neither loopback nor tunnel, at least
        /// minimumSpeed in bits per second, and without "virtual" in its name or description in any
        /// letter case. Example: with minimumSpeed 10000000 a 100 Mbps wired adapter passes, while
        /// a 1 Mbps one is skipped.
        /// </summary>
        private Boolean IsNetworkAvailable(Int64 minimumSpeed) 
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) 
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)  continue;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;
                if (networkInterface.Speed < minimumSpeed) continue;
                if (networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0)  continue;
                if (networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                // discard because of standard reasons
                if (string.Compare(networkInterface.Description, "Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase) == 0)
                    continue;

                return true;
            }

            return false;
        }
    }
}
