/*
 * Signature for handlers receiving handshake events with HandshakeEventArgs.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public delegate void HandshakeEventHandler(object sender, HandshakeEventArgs e);
}
