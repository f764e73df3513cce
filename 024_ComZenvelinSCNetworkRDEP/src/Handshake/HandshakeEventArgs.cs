/*
 * Carries a handshake outcome to event handlers: Error holds the failure exception, and it is null
 * for Empty or a parameterless instance.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public class HandshakeEventArgs : EventArgs
    {
        private Exception error;

        public HandshakeEventArgs() { }

        public HandshakeEventArgs(Exception error) : this() {
            this.error = error;
        }

        public Exception Error {
            get { return error; }
        }

        public static HandshakeEventArgs Empty = new HandshakeEventArgs();
    }
}
