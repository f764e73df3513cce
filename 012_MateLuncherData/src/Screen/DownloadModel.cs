/*
 * Describes a file to download by its type, link, integer size and MD5.
 */
namespace MateLuncher.Data.Screen
{
    public class DownloadModel
    {
        public string filetype { get; set; }
        public string href { get; set; }
        public int filesize { get; set; }
        public string md5 { get; set; }
    }
}
