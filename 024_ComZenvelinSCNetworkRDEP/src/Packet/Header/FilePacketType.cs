using System;
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// Bits combine. For example, the first fragment of a series is Fragment | FragmentFirst, which
    /// is 0x3.
    /// </summary>
    [Flags]
    public enum FilePacketType
    {
        None = 0x0,

        /// <summary>
        /// 是碎片包吗？
        /// </summary>
        Fragment = 0x1,

        /// <summary>
        /// 是第一个碎片包吗？
        /// </summary>
        FragmentFirst = 0x2,

        /// <summary>
        /// 是最后一个碎片包吗？
        /// </summary>
        FragmentLast = 0x4,

        /// <summary>
        /// 是取消包吗？
        /// </summary>
        Cancel = 0x8

    }
}
