namespace Com.Zenvelin.Login.FileModel
{
    /// <summary>
    /// How a presentation plays: full screen or in a window.
    /// </summary>
    public enum PPTMode
    {
        FullScreen,
        Window,
    }

    /// <summary>
    /// Where a cloud presentation is played from (as the cloud module's DownloadMode).
    /// </summary>
    public enum PlayWay
    {
        TCP,
        Cloud,
    }
}
