/*
 * Which side of the handshake a processor plays: initiator or receiver.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public enum HandshakeRole
    {
        Initiator,
        Receiver
    }
}
