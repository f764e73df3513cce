namespace Zenvelin.LogUpLoad.Utils
{
    /// <summary>
    /// Who asked for a log upload: the user's feedback (told when done), or the service.
    /// </summary>
    public enum LogUploadSendType
    {
        FEEDBACK = 1,
    }
}
