namespace Zenvelin.LogUpLoad.Utils
{
    /// <summary>
    /// Who asked for a log upload: the user's feedback (told when done), or the service.
    /// </summary>
    public enum LogUploadSendType
    {
        FEEDBACK = 1,
    }

    /// <summary>
    /// The upload type LogUpLoadTask.UploadLogFile sends: a login-program issue is the user's own
    /// (manual) upload, which tells when done.
    /// </summary>
    public enum LogUploadIssueType
    {
        LoginIssue = 1,
    }
}
