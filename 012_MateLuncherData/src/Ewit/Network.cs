/*
 * Holds one network address, mask and gateway as plain strings.
 */
namespace MateLuncher.Data.Ewit
{
    public class Network
    {
        public string ip { get; set; }
        public string mask { get; set; }
        public string gateway { get; set; }
    }
}
