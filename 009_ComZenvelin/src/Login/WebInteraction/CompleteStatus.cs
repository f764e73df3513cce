namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// The user state of a finished download (DownLoadInterface.DownloadFileCompleted).
    /// </summary>
    public enum CompleteStatus
    {
        DownLoadComplete,
    }
}
