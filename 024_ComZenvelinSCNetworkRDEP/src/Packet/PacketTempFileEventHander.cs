/*
 * Signature for handlers receiving PacketTempFileEventArgs for packet temporary-file events.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public delegate void PacketTempFileEventHandle(object sender, PacketTempFileEventArgs e);
}
