namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// The class tools: SHOW_CLASS_TOOL_* are the ribbon's buttons (the window to open), the
    /// others what a window gives back to insert.
    /// </summary>
    public enum ShowClassToolTypes
    {
        SHOW_CLASS_TOOL_CHINESE_TABLE,
        SHOW_CLASS_TOOL_GEOMETRY,
        SHOW_CLASS_TOOL_ENGLISH_DICTIONARY,
        SHOW_CLASS_TOOL_FOUR_LINES,
        HanziDict,
        ECDict,
        Letter,
        InsertCone,
        InsertCube,
        InsertCylinder,
    }

    /// <summary>
    /// Asks MateAddin to open a class tool window. ClassToolKey comes back with the insert or
    /// cancel of that window.
    /// </summary>
    public class ShowClassToolWindowModel
    {
        public ShowClassToolTypes ShowClassToolType { get; set; }

        public string ClassToolKey { get; set; }
    }
}
