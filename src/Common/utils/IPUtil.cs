/*
 * Tells whether an IP string is absent from every local network interface, by comparing each
 * unicast address's text form with the given string.
 */
using System.Net.NetworkInformation;

namespace Common.utils
{
    public static class IPUtil
    {
        /// <summary>
        /// 本机所有网卡都没有该IP时返回true（只读取本机网卡，不发送任何数据）
        /// </summary>
        public static bool checkIP(string ip)
        {
            // The match is on exact text, so a differently written form of the same address counts
            // as absent.
            return !NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(item => item.GetIPProperties().UnicastAddresses)
                .Any(address => address.Address.ToString() == ip);
        }
    }
}
