/*
 * Describes a machine as a list of Network entries plus version, serial, model, CPU, memory and
 * disk strings, all kept as text.
 */
using System.Collections.Generic;

namespace MateLuncher.Data.Ewit
{
    public class OPSInfo
    {
        /// <summary>
        /// Stays null until a caller assigns a list, because no constructor or initializer creates
        /// one.
        /// </summary>
        public List<Network> network { get; set; }
        public string ver { get; set; }
        public string serial_numb { get; set; }
        public string model { get; set; }
        public string cpu_hz { get; set; }
        public string memory_size { get; set; }
        public string disk_size { get; set; }
        public string disk_use_size { get; set; }
    }
}
