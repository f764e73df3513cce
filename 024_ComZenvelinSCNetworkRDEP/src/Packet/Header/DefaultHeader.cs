/*
 * Header with caller-chosen major byte and optional minor byte.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    public class DefaultHeader : PacketHeader {

        public DefaultHeader(byte majorType) : base(majorType) { }

        public DefaultHeader(byte majorType, byte minorType) : base(majorType, minorType) { }
    }
}
