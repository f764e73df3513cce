/*
 * Holds a frame's payload bytes as ToHexadecimalTypeData passes them.
 */
namespace MateLuncher.Communication.Models
{
    public class HexadecimalTypeData
    {
        public byte[] Datas { get; set; }
    }
}
