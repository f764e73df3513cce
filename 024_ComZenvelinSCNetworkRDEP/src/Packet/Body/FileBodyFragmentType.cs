/*
 * Fragment kinds a file body carries: data, type, name metadata.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    public enum FileBodyFragmentType
    {
        FileData = 0x0,
        FileType = 0x1,
        FileNameAndDate = 0x2,
        FileNameAndHash = 0x3
    }
}
