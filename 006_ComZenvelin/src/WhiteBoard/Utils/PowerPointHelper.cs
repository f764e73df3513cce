/*
 * Brings the main window of another running process with the same process name as this one to the
 * foreground and maximizes it. Any exception is swallowed.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Utils.NativeBean;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    public class PowerPointHelper
    {
        public static int ActivedPowerPointHandle { get; set; }

        public static void ActivedCurrentWindow()
		{
			try
			{
				Process currentProcess = Process.GetCurrentProcess();
				Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
				// Only a process other than this one counts; if there is no second instance,
				// nothing happens.
				Process process2 = processesByName.FirstOrDefault((Process x) => x.Id != currentProcess.Id);
				bool flag = process2 != null;
				if (flag)
				{
					IntPtr MainWindowHandle = process2.MainWindowHandle;
					NativeMethods.SetForegroundWindow(MainWindowHandle);

					// This thread's input is attached to the thread that owns the current
					// foreground window so the later SetForegroundWindow calls take effect; the
					// attachment is released at the end.
					IntPtr currentHanle = NativeMethods.GetForegroundWindow();
					IntPtr myId = NativeMethods.GetCurrentThreadId();  //获取当前活动线程
					IntPtr curId = NativeMethods.GetWindowThreadProcessId(currentHanle, IntPtr.Zero);//与正在活动的线程发送连接 
					NativeMethods.AttachThreadInput(myId, curId, 1);//允许输入
					NativeMethods.ShowWindow(MainWindowHandle, WindowState.WIN_MAXIMIZE);
					NativeMethods.ShowWindowAsync(MainWindowHandle, NativeMethods.SW_SHOWMAXIMIZED);
					// Making the window topmost and then clearing that raises it above the others
					// without leaving it pinned on top; size and position are kept.
					NativeMethods.SetWindowPos(MainWindowHandle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
					NativeMethods.SetWindowPos(MainWindowHandle, NativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
					NativeMethods.SetForegroundWindow(MainWindowHandle);
					NativeMethods.AttachThreadInput(myId, curId, 0);//结束输入
				}
			}
			catch(Exception)
            {
				}
		}
	}
}
