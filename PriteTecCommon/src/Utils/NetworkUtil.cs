/*
 * Resolves a host name through DNS and returns the first address as text, or null when none come
 * back; an unresolvable name throws from Dns.
 */
using System.Linq;
using System.Net;

namespace PriteTec.Common.Utils
{
    public class NetworkUtil
    {
        public string GetHostToIp(string hostName)
        {
            var ips = Dns.GetHostAddresses(hostName);
            if (ips == null || ips.Count() == 0)
            {
                return null;
            }
            return ips[0].ToString();
        }
    }
}
