using System;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// A pipe handler: sender is the peer's Communicator, type the message type (0x1000 may be
    /// set), msgParams the whole JSON message. A non-empty result is sent back to the peer.
    /// </summary>
    public delegate string NamePipeHandler(object sender, int type, string msgParams);

    /// <summary>
    /// A peer connected or went away.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
    }
}
