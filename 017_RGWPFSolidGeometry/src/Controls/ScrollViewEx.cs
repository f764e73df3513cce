/*
 * A ScrollViewer that looks up its own theme style and swallows left-button presses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.SolidGeometry.Controls
{
    public class ScrollViewEx : ScrollViewer
    {
        static ScrollViewEx()
        {
            // Without this override, the ScrollViewer theme style would be used instead of one
            // keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollViewEx), new FrameworkPropertyMetadata(typeof(ScrollViewEx)));      
        }

        public ScrollViewEx() : base()
        {
            
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Base is not called, so ScrollViewer's own handling is skipped, and marking the event
            // handled stops it from bubbling to ancestors.
            e.Handled = true;
        }
    }
}
