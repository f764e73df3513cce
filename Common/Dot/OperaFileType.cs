namespace Com.Zenvelin.Dot
{
    /// <summary>
    /// What was done with a file, recorded with DotOperaType.CoursewareFileOpera and the cloud's
    /// operations.
    /// </summary>
    public enum OperaFileType
    {
        DOCUMENT,
        PasteFile,
        PreviewFile,
        PreviewFileOpenFile,
        SaveToMyFile,
    }
}
