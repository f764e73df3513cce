/*
 * One IPv4 address with its adapter type label, serialized as "ip" and "type". NetUtils fills Type
 * with PCI, USB or WIFI.
 */
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    [Serializable]
    public class IpInfo
    {
        [JsonProperty("ip")]
        public string Ip
        {
            set;
            get;
        }

        [JsonProperty("type")]
        public string Type
        {
            set;
            get;
        }
    }
}
