/*
 * Handshake fields: an ops ip and mac next to a second ip and mac, plus an sn.
 */
namespace MateLuncher.Data.Screen
{
    /// <summary>
    ///握手模块
    /// </summary>
    public class ShakehandModel
    {
        public string opsip { get; set; }
        public string opsmac { get; set; }
        public string ip { get; set; }
        public string mac { get; set; }
        public string sn { get; set; }
    }
}
