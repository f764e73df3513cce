using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace RG.WPF.Toolkit.MouseHook
{
    /// <summary>
    /// A system-wide mouse hook: while set, every mouse button press anywhere on the desktop is
    /// reported through MouseDown (screen pixels), e.g. to close a panel when the user clicks
    /// outside the program.
    /// </summary>
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;

        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct MouseLowLevelInfo
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        private readonly HookProc proc;
        private IntPtr hook = IntPtr.Zero;

        public event Action<Point> MouseDown;

        public MouseHook()
        {
            proc = HookCallback;
        }

        public void SetHook()
        {
            if (hook != IntPtr.Zero)
            {
                return;
            }
            using (ProcessModule module = Process.GetCurrentProcess().MainModule)
            {
                hook = SetWindowsHookEx(WH_MOUSE_LL, proc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        public void UnHook()
        {
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            if (code >= 0 && (wParam == (IntPtr)WM_LBUTTONDOWN || wParam == (IntPtr)WM_RBUTTONDOWN))
            {
                MouseLowLevelInfo info = Marshal.PtrToStructure<MouseLowLevelInfo>(lParam);
                MouseDown?.Invoke(new Point(info.X, info.Y));
            }
            return CallNextHookEx(hook, code, wParam, lParam);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
