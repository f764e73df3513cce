/*
 * Records a port name, a device id byte and a last-update time kept as a string. The device id
 * defaults to 0x20, the same number as DevIdType.Screen.
 */
using MateLuncher.Data.SCC;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MateLuncher.Data.SCH
{
    public class COMState
    {
        public string Com { get; set; } //端口

        public byte DEVID { get; set; } = 0x20;//控制端

        public string DateTime { get; set; }//最近更新时间
    }
}
