namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// How a resource is previewed: as pages (documents and pictures) or in the player (audio,
    /// video). CoursewareModel names the kinds in Chinese and the preview by what it plays, so
    /// each Chinese name is the same value as its preview.
    /// </summary>
    public enum SourceType
    {
        NotAV = 0,
        Audio = 1,
        Video = 2,
        文档 = NotAV,
        图片 = NotAV,
        音频 = Audio,
        视频 = Video,
    }
}
