namespace RG.WPF.Toolkit
{
    /// <summary>
    /// What a notification shows: an optional title over the message.
    /// </summary>
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
