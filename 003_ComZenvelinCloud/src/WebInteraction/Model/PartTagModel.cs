/*
 * One part's number, size and MD5, with lower-case property names.
 */
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    public class PartTagModel
    {
        public int partNumber { get; set; }
        public long partSize { get; set; }
        public string md5 { get; set; }
    }
}
