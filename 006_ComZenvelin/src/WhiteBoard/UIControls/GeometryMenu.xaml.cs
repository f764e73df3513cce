/*
 * Two ways to host the geometry menu: a window or a popup.
 */
namespace Com.Zenvelin.WhiteBoard.UIControls
{
    public enum GeometryMenuType
    {
        Window,
        Popup
    }
}
