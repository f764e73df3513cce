namespace Com.Zenvelin.VelriVan.MessageCenter
{
    /// <summary>
    /// Where a PPT play-mutex request ("From") comes from; LoginMain passes a request that does
    /// not say on as 0.
    /// </summary>
    public enum CloseWindowType
    {
        /// <summary>the whiteboard itself: its window stays open</summary>
        Mate = 1,
    }
}
