/*
 * A plain struct pairing a window handle with two strings: its name and its class name.
 */
using System;
using System.Windows.Forms;
using System.Windows;
namespace Com.Zenvelin.Cloud
{
 public struct WindowInfo
    {
        public IntPtr HWnd;
        public string SzWindowName;
        public string SzClassName;
    }
}
