namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// The kind of program or device in the messages of the sign-in service and the phone app.
    /// </summary>
    public enum AppType
    {
        /// <summary>the classroom client (the sign-in program's own kind)</summary>
        Class,
        /// <summary>the sign-in program, as the log upload names it</summary>
        Login,
        APP_SCREEN,
        APP_MOBILE,
        /// <summary>a large screen, in the PowerPoint state messages</summary>
        CLIENT,
        /// <summary>a computer, in the PowerPoint state messages</summary>
        PAD,
    }
}
