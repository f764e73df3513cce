using Microsoft.Office.Interop.PowerPoint;

namespace SollaRo.Models
{
    /// <summary>
    /// The PowerPoint window a presentation is edited in, sized by WPF's window states; setting a
    /// state also brings the window to the front.
    /// </summary>
    public class PPTContainerWindow
    {
        private readonly Presentation presentation;

        public PPTContainerWindow(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public System.Windows.WindowState WindowState
        {
            set
            {
                DocumentWindow window = presentation.Windows[1];
                window.WindowState = value == System.Windows.WindowState.Maximized ? PpWindowState.ppWindowMaximized
                    : value == System.Windows.WindowState.Minimized ? PpWindowState.ppWindowMinimized : PpWindowState.ppWindowNormal;
                window.Activate();
            }
        }
    }
}
