namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// The bus ids of the whiteboard's setting notices that MateAddin's whiteboard window follows.
    /// </summary>
    public enum ModuleEventTypes
    {
        /// <summary>
        /// A gesture setting: "oneStroke", "smartCircle" or "smartCircleOff" (the whiteboard control
        /// and DataLayer raise it as id 18).
        /// </summary>
        ConfigurationChange = 18,
        /// <summary>
        /// One-stroke shapes switched on or off in the pen settings (006 PenSettingEventType.Checked).
        /// </summary>
        OneStroke = 130
    }
}
