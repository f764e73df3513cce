using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Cloud.WebInteraction
{
    /// <summary>
    /// The answer to a rename: Content is the file's new name.
    /// </summary>
    public class UrlResult : ResultBase<string>
    {
    }
}
