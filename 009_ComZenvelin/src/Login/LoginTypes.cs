namespace Com.Zenvelin.Login
{
    /// <summary>
    /// The pages of the main window (MainViewModel.CurControl) that other windows open.
    /// </summary>
    public enum ViewControlMenu
    {
        LoginByPassword = 4,
    }

    /// <summary>
    /// The pages MiniMized opens once the start-up sign-in has ended.
    /// </summary>
    public static class Operate
    {
        /// <summary>
        /// The sign-in page.
        /// </summary>
        public const int OnlineSelect = (int)ViewControlMenu.LoginByPassword;

        /// <summary>
        /// The signed-in page.
        /// </summary>
        public const int ScreencastAndDotInit = 1;
    }

    /// <summary>
    /// The whiteboard windows; each running one holds the named mutex "Mateluncher_" + its name.
    /// </summary>
    public enum WhiteboardType
    {
        None,
        BOARD_SHOTS,
        Single_Screen_Real_Time,
        Single_Screen_Fixed_Time_Point,
        ImgToWhiteBoard,
        HandWriting,
        IndependentCloud,
        CourseCloud,
    }

    /// <summary>
    /// Event-bus ids of the sign-in state.
    /// </summary>
    public enum LoginInfo4Dll
    {
        /// <summary>
        /// The service refused the token (code 2401).
        /// </summary>
        AccountRemoved = 201,
    }

    /// <summary>
    /// The altimeter (document camera) whiteboard mode on the pipe: Source 0 from this program,
    /// 1 from the whiteboard; WBRequestType 0 asks for the mode.
    /// </summary>
    public class InfoOnAlimeterWhiteBoard
    {
        public int Mode { get; set; }

        public int Source { get; set; }

        public int WBRequestType { get; set; }
    }
}
