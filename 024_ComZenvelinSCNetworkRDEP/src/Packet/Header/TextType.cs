/*
 * Format of a text payload: plain text, JSON, XML or HTML.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    public enum TextType
    {
        Text,
        Json,
        Xml,
        Html
    }
}
