/*
 * Lists the machine's IPv4 addresses that belong to physical network adapters. GetIP() resolves
 * the local host name, keeps its IPv4 addresses, and matches them against adapters whose registry
 * Connection key marks them as PCI, USB or wireless. Each match is returned with its type label.
 * Results follow the order from NetworkInterface.GetAllNetworkInterfaces; no sorting is applied.
 */
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Com.Zenvelin.Login.Interaction.Net.Helpers
{
    public class NetUtils
    {
        /// <summary>
        /// 获取可用Ip（无线在前）
        /// </summary>
        /// <returns></returns>
        public static List<IpInfo> GetIP()
        {
            List<IpInfo> physicalIp = new List<IpInfo>();
            // An adapter address is kept only if the host-name resolution also reports it.
            // Matching uses IndexOf, which is an exact string comparison.
            IList<String> enableIp = GetIP(0);
            foreach (IpInfo ipInfo in GetPhysicsNetworkCardIP())
            {
                if (enableIp.IndexOf(ipInfo.Ip) >= 0)
                {
                    physicalIp.Add(ipInfo);
                }
            }
            return physicalIp;
        }

        /// <summary>
        /// 获取所有可用的IP
        /// </summary>
        /// <returns></returns>
        private static IList<String> GetIP(int type)
        {
            IList<String> lst = new List<string>();
            // Only InterNetwork (IPv4) entries are collected, and IPv6 results are skipped.
            foreach (IPAddress ipa in System.Net.Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    lst.Add(ipa.ToString());
            }
            return lst;
        }

        /// <summary>
        /// 获取物理网卡IP 返回有序的IP清单-WIFI、USB、ETHERNET、其他、虚拟机
        /// </summary>
        /// <returns></returns>
        private static IList<IpInfo> GetPhysicsNetworkCardIP()
        {
            List<IpInfo> lst = new List<IpInfo>();
            NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in NICs)
            {
                // Each adapter's Connection subkey is looked up by the adapter's Id. If that key
                // cannot be opened, the adapter is skipped entirely.
                string rootPath = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + ni.Id + "\\Connection";
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(rootPath, false);
                string type = "";
                if (rk != null)
                {
                    // Missing values default to an empty PnpInstanceID and a MediaSubType of -1,
                    // and such an adapter ends up with no type.
                    string pnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                    int mediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", -1));
                    // The checks run in order, and later ones overwrite earlier ones. The PCI
                    // prefix match is case-sensitive and the USB match is not. MediaSubType 2
                    // overrides both, so a USB adapter reporting 2 is labelled WIFI.
                    if (pnpInstanceID.Length > 3 &&
                        pnpInstanceID.Substring(0, 3) == "PCI")
                    {
                        type = "PCI";
                    }
                    if (pnpInstanceID.Length > 3 &&
                        pnpInstanceID.Substring(0, 3).ToUpper() == "USB")
                    {
                        type = "USB";
                    }
                    if (mediaSubType == 2)
                    {
                        type = "WIFI";
                    }
                    // Adapters left without a type contribute no addresses.
                    if (!String.IsNullOrEmpty(type))
                    {
                        foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                        {
                            // Adds one IpInfo per IPv4 unicast address, so an adapter with two
                            // IPv4 addresses yields two entries with the same type.
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                            lst.Add(new IpInfo()
                            {
                                Ip = ip.Address.ToString(),
                                Type = type
                            });
                        }
                        }
                    }
                    else
                    {
                        type = "其他网卡";
                    }
                }
            }
            return lst;
        }
    }
}
