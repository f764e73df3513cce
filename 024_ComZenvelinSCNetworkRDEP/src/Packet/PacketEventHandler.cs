/*
 * Signature for handlers receiving packet events with PacketEventArgs.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public delegate void PacketEventHandler(object sender, PacketEventArgs e);
}
