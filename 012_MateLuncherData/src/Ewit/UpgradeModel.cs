/*
 * Carries an upgrade file name and its MD5 text, together with a numeric code and a message.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Ewit
{
    public class UpgradeModel
    {
        public string FileName { get; set; }

        public string Md5 { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
    }
}
