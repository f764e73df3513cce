namespace Com.Zenvelin.OpenFile
{
    public static class FileConstants
    {
        /// <summary>
        /// Window class of Word's main window.
        /// </summary>
        public const string OfficeWordWindowClassName = "OpusApp";
    }
}
