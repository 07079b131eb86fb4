/*
 * Emulates tracert by sending pings whose time-to-live starts at 1 and rises by one per hop,
 * yielding one TracertEntry per probe. Each entry records the responding address, a reverse-DNS
 * name when one resolves, the measured time and the ping status. The sequence stops at the first
 * Success or after maxHops probes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZenneNor.CyleVel.Logging
{
    public class Tracert
    {
        public class TracertEntry
        {
            public int HopID { get; set; }

            public string Address { get; set; }

            public string Hostname { get; set; }

            public long ReplyTime { get; set; }

            public IPStatus ReplyStatus { get; set; }

            public override string ToString()
            {
                // Example: hop 3 from host h at address A answering in 12 ms prints "3 | h[A] | 12
                // ms"; a timed-out probe shows "Request Timed Out." in place of the time.
                string info = string.Format(
                    "{0} | {1} | {2}",
                    HopID,
                    string.IsNullOrEmpty(Hostname)
                        ? Address
                        : Hostname + "[" + Address + "]",
                    ReplyStatus == IPStatus.TimedOut ? "Request Timed Out." : ReplyTime + " ms");

                return info;
            }
        }

        /// <summary>
        /// Emulate the tracert command
        /// </summary>
        /// <returns>
        /// List of information about the route
        /// </returns>
        public static IEnumerable<TracertEntry> TraceRoute(IPAddress ipAddress, int maxHops, int timeout)
        {
            // The method is an iterator, so these argument exceptions are thrown only when
            // enumeration starts, not at the call itself.
            if (maxHops < 1)
            {
                throw new System.ArgumentException("Max hops can't be lower than 1.");
            }

            if (timeout < 1)
            {
                throw new System.ArgumentException("Timeout value must be higher than 0.");
            }

            using (var ping = new Ping())
            {

            const int TTL = 1;
            const bool DoNotFragment = true;
            // DoNotFragment with a one-byte payload keeps each probe a single small packet.
            PingOptions pingOptions = new PingOptions(TTL, DoNotFragment);

            var pingReplyTime = new Stopwatch();
            PingReply reply;

            do
            {
                // ReplyTime is the wall time around Send, so it includes the full timeout when
                // nothing answers.
                pingReplyTime.Start();
                reply = ping.Send(ipAddress, timeout, new byte[1], pingOptions);
                pingReplyTime.Stop();

                string hostname = string.Empty;

                // Address is null when nothing answered; a failed reverse lookup leaves the
                // hostname empty, so ToString shows the address alone.
                if (reply.Address != null)
                {
                    try
                    {
                        IPHostEntry host = Dns.GetHostByAddress(reply.Address);
                        hostname = host.HostName;
                    }

                    catch (SocketException)
                    {
                    } // no host name available do nothing
                }

                yield return
                    new TracertEntry
                    {
                        HopID = pingOptions.Ttl,
                        Address = reply.Address == null ? "N/A" : reply.Address.ToString(),
                        Hostname = hostname,
                        ReplyTime = pingReplyTime.ElapsedMilliseconds,
                        ReplyStatus = reply.Status
                    };

                // Example: maxHops 30 allows TTL 1 to 30; after the 30th probe Ttl becomes 31 and
                // the loop ends even without Success.
                pingOptions.Ttl++;
                // Reset before the next Start so times do not accumulate across hops.
                pingReplyTime.Reset();
            }
            while (reply.Status != IPStatus.Success && pingOptions.Ttl <= maxHops);
            }
        }
    }
}
