/*
 * Packet body: serializable, and loadable from count bytes of a stream.
 */
using System.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public interface IPacketBody : IMessage
    {
        void LoadFrom(Stream stream, int count);
    }

}
