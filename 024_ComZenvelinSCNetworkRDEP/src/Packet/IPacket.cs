/*
 * A message with a header, a body, and a flag permitting encryption.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public interface IPacket : IMessage
    {
        PacketHeader Header { get; }

        IPacketBody Body { get; }

        bool AllowEncrypt { get; }
    }
}
