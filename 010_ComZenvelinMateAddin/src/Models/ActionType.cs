namespace Com.Zenvelin.MateAddin.Models
{
    /// <summary>
    /// What a DataMsg asks of the phone app, or answers: whether it is signed in, or a picture from
    /// its album, a photo, a scan, or the text recognised in a photo. Written as its name.
    /// </summary>
    public enum ActionType
    {
        isLogin,
        album,
        takePhoto,
        scan,
        recognizeWords
    }
}
