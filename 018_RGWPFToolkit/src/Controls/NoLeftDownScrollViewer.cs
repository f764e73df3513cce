/*
 * Lets left mouse and touch presses bubble on to ancestors when the viewer has no vertical range
 * to scroll; once content overflows vertically, the base viewer's handling of them stands.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    public class NoLeftDownScrollViewer : ScrollViewer
    {
        static NoLeftDownScrollViewer()
        {
            // Makes the theme style lookup use this type as its key instead of ScrollViewer's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NoLeftDownScrollViewer),
                new FrameworkPropertyMetadata(typeof(NoLeftDownScrollViewer)));

        }


        public NoLeftDownScrollViewer() : base()
        {

        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Handled is cleared only after the base call, so the press keeps bubbling when
            // ScrollableHeight is 0; horizontal overflow is not checked.
            if (this.ScrollableHeight == 0)
            {
                e.Handled = false;
            }
        }

        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            base.OnPreviewStylusDown(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // Same rule as the mouse handler, applied to touch presses.
            if (this.ScrollableHeight == 0)
            {
                e.Handled = false;
            }
        }

    }
}
