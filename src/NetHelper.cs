/*
 * Collects, as dotted strings, the IPv4 unicast addresses of every network interface on this
 * machine, interface by interface.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utility
{
    public static class NetHelper
    {
        /// <summary>
        /// 得到本机所有 IPv4 地址，包括回环地址 127.0.0.1。不发送任何数据
        /// </summary>
        public static void GetIpv4Address(out string[] ips)
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in ni.GetIPProperties().UnicastAddresses)
                {
                    // InterNetwork means IPv4, so IPv6 addresses are skipped; an address bound to
                    // several interfaces is added once for each.
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        list.Add(info.Address.ToString());
                    }
                }
            }
            ips = list.ToArray();
        }
    }
}
