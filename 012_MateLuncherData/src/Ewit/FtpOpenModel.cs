/*
 * Pairs an integer open value with an FTP URL string as plain fields.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Ewit
{
    public class FtpOpenModel
    {
        public int open { get; set; }

        public string ftpurl { get; set; }
    }
}
