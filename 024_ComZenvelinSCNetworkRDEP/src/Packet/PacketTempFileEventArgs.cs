/*
 * Carries an incoming file body's length to RequestTempFile handlers and returns their chosen
 * FilePath; null keeps the default.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    public class PacketTempFileEventArgs : EventArgs {
        private int length;
        
        public PacketTempFileEventArgs(int length) {
            this.length = length;
        }

        public int Length {
            get { return length; }
        }

        public string FilePath { get; set; }
    }

}
