/*
 * Checks whether a host is reachable with a single ICMP echo, waiting up to 3000 ms.
 */
using System.Net.NetworkInformation;

namespace Common.utils
{
    public static class NetUtil
    {
        /// <summary>
        /// ping 通返回true，失败或出错返回false
        /// </summary>
        public static bool Ping(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Exceptions, such as a host name that cannot be resolved, are caught and
                    // reported as false.
                    return ping.Send(host, 3000).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
