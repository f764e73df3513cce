/*
 * Handshake processor contract: Handle consumes incoming packets, and Completed tells whether the
 * handshake finished.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet;
namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public interface IHandshakeProcessor
    {
        /// <summary>
        /// 处理握手协议
        /// </summary>
        void Handle(IPacket packet);

        bool Completed { get; }
    }
}
