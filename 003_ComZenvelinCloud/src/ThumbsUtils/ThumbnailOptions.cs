namespace Com.Zenvelin.Cloud.ThumbsUtils
{
    /// <summary>
    /// Each value but None is a single bit, so options can be combined with OR.
    /// </summary>
    public enum ThumbnailOptions
    {
        None = 0, // No flags = get either
        BiggerSizeOk = 0x00000001, // Stretch to requested size if smaller
        InMemoryOnly = 0x00000002, // Only access memory cache do not access disk
        IconOnly = 0x00000004, // Return the thumbnail or small icon
        ThumbnailOnly = 0x00000008, // Only return thumbnails
        InCacheOnly = 0x00000010, //只从缓存中去取
    }

}
