using Com.Zenvelin.Component.TipWindows;

namespace RG.WPF.Toolkit
{
    /// <summary>
    /// Shows short notifications as a tip (Common's TipWindow) that closes by itself after a few
    /// seconds.
    /// </summary>
    public static class NotificationManager
    {
        /// <summary>
        /// Shows the content's title and message; areaName (a host area) is not used: the tip is
        /// shown over the screen.
        /// </summary>
        public static void Show(NotificationContent content, string areaName)
        {
            if (content == null)
            {
                return;
            }
            TipWindow.Show(string.IsNullOrEmpty(content.Title) ? content.Message ?? "" : content.Title + "\n" + content.Message, null, 3);
        }
    }
}
