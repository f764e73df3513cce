using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Utils.NativeBean;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A Popup whose window can be kept above other windows (Topmost, the default, as a plain
    /// Popup) or only above its owner. Setting Topmost true and then false brings it to the
    /// front once.
    /// </summary>
    public class PopupEx : Popup
    {
        private const SetWindowPosFlags SWP_NOACTIVATE = (SetWindowPosFlags)0x0010;

        public static readonly DependencyProperty TopmostProperty =
            DependencyProperty.Register(nameof(Topmost), typeof(bool), typeof(PopupEx), new PropertyMetadata(true, OnTopmostChanged));

        public bool Topmost
        {
            get { return (bool)GetValue(TopmostProperty); }
            set { SetValue(TopmostProperty, value); }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            ApplyTopmost();
        }

        private static void OnTopmostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PopupEx)?.ApplyTopmost();
        }

        private void ApplyTopmost()
        {
            if (Child == null || !IsOpen)
            {
                return;
            }
            HwndSource source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source == null)
            {
                return;
            }
            NativeMethods.SetWindowPos(source.Handle, Topmost ? SetWindowPosAfter.TOPMOST : SetWindowPosAfter.NOTOPMOST, 0, 0, 0, 0,
                SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}
