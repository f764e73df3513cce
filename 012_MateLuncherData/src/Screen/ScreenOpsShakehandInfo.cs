/*
 * Carries an ip, a mac and an sn string as plain fields.
 */
namespace MateLuncher.Data.Screen
{
    public class ScreenOpsShakehandInfo
    {
        public string ip { get; set; }
        public string mac { get; set; }
        public string sn { get; set; }
    }
}
