/*
 * Tracks network availability as a static flag and raises AvailabilityChanged only when a recheck
 * gives a different value. The system NetworkChange events are hooked on the first subscription
 * and unhooked when the last handler is removed. So the flag is refreshed only while someone is
 * subscribed, and otherwise keeps its value from the static constructor or the last change. A
 * recheck counts an adapter only if WMI lists it as a physical one and it has actually carried
 * traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace ZenneNor.CyleVel.Core.Requests 
{
    public static class NetworkStatus 
    {
        private static bool isAvailable;
        private static NetworkStatusChangedHandler handler;

        static NetworkStatus() 
        {
            isAvailable = IsNetworkAvailable();
        }

        public static event NetworkStatusChangedHandler AvailabilityChanged 
        {
            // Synchronized accessors serialize concurrent subscribe and unsubscribe calls, so the
            // null check and the hook or unhook happen together with the handler change.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            {
                if (handler == null) 
                {
                    //registering the handler on first subscription
                    NetworkChange.NetworkAvailabilityChanged += DoNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged += DoNetworkAddressChanged;
                }

                handler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            {
                handler -= value;
                if (handler == null) 
                {
                    NetworkChange.NetworkAvailabilityChanged -= DoNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged -= DoNetworkAddressChanged;
                }
            }
        }

        public static bool IsAvailable 
        {
            get { return isAvailable; }
        }

        //base on http://stackoverflow.com/questions/3624875/is-network-available-property-misleading for correct network adapter detetction
        private static Boolean IsNetworkAvailable() 
        {
            // Kept outside the try so the finally block can dispose every WMI object, whether the
            // check returned or threw.
            List<ManagementObject> physicalNetworkInterfaces = null;
            try 
            {
                physicalNetworkInterfaces = GetPhysicalNetworkInterfaces();
                if (NetworkInterface.GetIsNetworkAvailable()) 
                {
                    var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    for (int i = 0; i < interfaces.Length; i++) 
                    {
                        var item = interfaces[i];
                        // Pairs each .NET interface with the WMI adapter whose GUID equals the
                        // interface Id; interfaces without a WMI match are skipped. If the WMI
                        // query failed and returned an empty list, no interface matches and the
                        // result is false.
                        var pni = physicalNetworkInterfaces.Find(x => x["GUID"].ToString() == item.Id);
                        if (pni != null && item.OperationalStatus == OperationalStatus.Up &&
                            item.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                            item.NetworkInterfaceType != NetworkInterfaceType.Loopback) 
                        {
                            // A missing NetEnabled value converts to false, so such adapters are
                            // skipped.
                            if (!Convert.ToBoolean(pni["NetEnabled"])) continue;
                            var ipStatistics = item.GetIPv4Statistics();
                            // Requires traffic in both directions. Example: an adapter that is up
                            // with 5000 bytes received but 0 sent is not counted.
                            if (ipStatistics.BytesReceived > 0 && ipStatistics.BytesSent > 0)
                                return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex) 
            {
                // Any failure during the check is logged and reported as unavailable rather than
                // thrown to the event source.
                Logger.Error("Error checking IsNetworkAvailable: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                return false;
            }
            finally
            {
                if (physicalNetworkInterfaces != null) physicalNetworkInterfaces.ForEach(x => x.Dispose());
            }
        }

        /// <summary>
        /// Queries Win32_NetworkAdapter for adapters whose manufacturer is not Microsoft and whose
        /// PNPDeviceID does not start with ROOT\, sorted by adapter Index. On any error it logs and
        /// returns an empty list, so callers never get null.
        /// </summary>
        private static List<ManagementObject> GetPhysicalNetworkInterfaces() 
        {
            try 
            {
                //base on http://stackoverflow.com/questions/3624875/is-network-available-property-misleading for correct network adapter detetction and http://stackoverflow.com/questions/7031956/are-network-interfaces-always-arranged-in-correct-order-based-on-selecteditemind
                var nicquery = new ManagementObjectSearcher(@"SELECT * 
                                     FROM   Win32_NetworkAdapter 
                                     WHERE  Manufacturer != 'Microsoft' 
                                            AND NOT PNPDeviceID LIKE 'ROOT\\%'");
                using (nicquery)
                using (var results = nicquery.Get())
                    return results
                        .Cast<ManagementObject>()
                        .OrderBy(p => Convert.ToUInt32(p.Properties["Index"].Value))
                        .ToList();
            }
            catch (Exception ex) 
            {
                Logger.Error("Error GetPhysicalNetworkInterfaces: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                return new List<ManagementObject>();
            }
        }

        private static void DoNetworkAddressChanged(object sender, EventArgs e) 
        {
            SignalAvailabilityChange(sender);
        }

        private static void DoNetworkAvailabilityChanged(Object sender, NetworkAvailabilityEventArgs e) 
        {
            SignalAvailabilityChange(sender);
        }

        private static void SignalAvailabilityChange(Object sender) 
        {
            Boolean isNetAvailable = IsNetworkAvailable();
            // Raises only on a real change: two address-change events in a row with the same
            // outcome produce one notification at most. The handler is copied to a local so an
            // unsubscribe racing with the call cannot null it between check and invoke.
            if (isNetAvailable != isAvailable) 
            {
                isAvailable = isNetAvailable;
                var currentHandler = handler;
                if (currentHandler != null) currentHandler(sender, new NetworkStatusChangedArgs(isAvailable));
            }
        }
    }

    /// <summary>
    /// Immutable event data with the availability value computed when the change was detected.
    /// </summary>
    public class NetworkStatusChangedArgs : EventArgs 
    {
        private readonly Boolean isAvailable;

        public NetworkStatusChangedArgs(Boolean isAvailable) 
        {
            this.isAvailable = isAvailable;
        }

        public Boolean IsAvailable 
        {
            get { return isAvailable; }
        }
    }
}
