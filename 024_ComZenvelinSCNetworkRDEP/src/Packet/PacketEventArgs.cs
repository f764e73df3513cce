/*
 * Event data carrying one packet, fixed at construction; null is stored as given.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet {

    /// <summary>
    /// 携带数据包的事件参数
    /// </summary>
    public class PacketEventArgs : EventArgs {
        private readonly IPacket packet;

        public PacketEventArgs(IPacket packet) {
            this.packet = packet;
        }

        public IPacket Packet {
            get { return packet; }
        }
    }

}
