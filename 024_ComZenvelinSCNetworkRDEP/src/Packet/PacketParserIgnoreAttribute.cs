/*
 * Marks packet classes that RdepPacketParser leaves out of its type table; subclasses inherit the
 * mark.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    [Serializable, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PacketParserIgnoreAttribute : Attribute {
        public PacketParserIgnoreAttribute() { }
    }
}
