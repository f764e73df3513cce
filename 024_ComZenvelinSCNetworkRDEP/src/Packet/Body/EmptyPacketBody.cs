/*
 * Shared, single-instance body with no content: it reads and writes nothing and reports zero
 * bytes.
 */
using System;
using System.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    public class EmptyPacketBody : IPacketBody {

        private static EmptyPacketBody instance = new EmptyPacketBody();
        public static EmptyPacketBody Instance {
            get { return instance; }
        }

        private EmptyPacketBody() { }

        #region IPacketBody 成员

        /// <summary>
        /// Accepts only a length of 0. Any other length throws ArgumentOutOfRangeException, and no
        /// bytes are read.
        /// </summary>
        public void LoadFrom(Stream stream, int count) {
            if (count != 0)
                throw new ArgumentOutOfRangeException("count");
        }

        public void WriteTo(Stream stream) { }

        #endregion

        #region IMessage 成员

        public int ByteCount {
            get { return 0; }
        }

        #endregion
    }

}
