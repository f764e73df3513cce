/*
 * Holds a frame's payload decoded as UTF-8 text.
 */
namespace MateLuncher.Communication.Models
{
    public class XMLTypeData
    {
        public string XMLData { get; set; }
    }
}
