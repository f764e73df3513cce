namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// The whiteboard toolbar of the document-camera view (001): its thumbnail popup holds the photo
    /// strip (PhotoThums), which closes it through ShowPopup(false). The board blocks paste under it.
    /// </summary>
    public class AltimeterWhiteBoardControl : WhiteBoardControl
    {
        /// <summary>
        /// Opens or closes the thumbnail popup.
        /// </summary>
        public void ShowPopup(bool isShow)
        {
            thumbsPopup.IsOpen = isShow;
        }
    }
}
