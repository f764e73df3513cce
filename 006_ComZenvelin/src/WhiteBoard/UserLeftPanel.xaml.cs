using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using EventCore;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// The signed-in user's head at the board's lower left (a popup with the name and phone),
    /// and the buttons that show the desktop (minimise the board's window) and close the board
    /// (close its window; the slide show's window ends the show when it closes). The board's
    /// module event (17) says "open" when the panel is shown and "close" when the board closes.
    /// </summary>
    public partial class UserLeftPanel : UserControl
    {
        public UserLeftPanel()
        {
            InitializeComponent();
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible)
                {
                    EventBus.GetInstance().AsycTriggerId(new ModuleEventData((long)ModuleEvents.OpenMate, "open"));
                }
            };
        }

        /// <summary>
        /// Closes the resource window when one is open (VelriVan's ResourceWindow registers itself
        /// under "ResourceWindow" while it is shown), before the board takes the press.
        /// </summary>
        public static void OnBeforeCloseAndCloseMyResourceWindow()
        {
            (GlobalConfig.GetParams("ResourceWindow") as Window)?.Close();
        }

        private void BtnDesktop_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            EventBus.GetInstance().AsycTriggerId(new ModuleEventData((long)ModuleEvents.OpenMate, "close"));
            Window.GetWindow(this)?.Close();
        }
    }
}
