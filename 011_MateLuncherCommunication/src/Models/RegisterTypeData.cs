/*
 * Holds a registration payload; ToRegisterTypeData replaces the 16-byte default.
 */
namespace MateLuncher.Communication.Models
{
    public class RegisterTypeData
    {
        public byte[] Datas { get; set; } = new byte[16];
    }
}
