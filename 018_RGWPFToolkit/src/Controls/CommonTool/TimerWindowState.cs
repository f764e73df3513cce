namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// The timer window's view: countdown or count-up, each normal, small (mini) or full screen.
    /// </summary>
    public enum TimerWindowState
    {
        DownNormal,
        DownMin,
        DownMax,
        UpNormal,
        UpMin,
        UpMax
    }
}
