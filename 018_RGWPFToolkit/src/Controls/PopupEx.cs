using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A Popup whose window can be kept above other windows (Topmost, the default, as a plain
    /// Popup) or only above its owner. Setting Topmost true and then false brings it to the
    /// front once.
    /// </summary>
    public class PopupEx : Popup
    {
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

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
            SetWindowPos(source.Handle, Topmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
