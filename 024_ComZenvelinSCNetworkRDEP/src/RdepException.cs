/*
 * Protocol error raised by this library, for instance for a negative body length or a misaligned
 * encrypted length.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP {
    /// <summary>
    /// 协议错误
    /// </summary>
    public class RdepException : ApplicationException {

        public RdepException() : base() {
        }

        public RdepException(string message) : base(message) { }

        public RdepException(string message, Exception innerException) : base(message, innerException) { }
    }

}
