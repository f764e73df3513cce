using System;

namespace Com.Zenvelin.Utils.NativeBean
{
    /// <summary>
    /// The window SetWindowPos places a window after (HWND_TOPMOST, HWND_NOTOPMOST).
    /// </summary>
    public enum SetWindowPosAfter
    {
        TOPMOST = -1,
        NOTOPMOST = -2,
    }

    /// <summary>
    /// SetWindowPos flags (SWP_NOSIZE, SWP_NOMOVE).
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
        IgnoreResize = 0x0001,
        IgnoreMove = 0x0002,
        SWP_NOSIZE = IgnoreResize,
        SWP_NOMOVE = IgnoreMove,
    }
}
