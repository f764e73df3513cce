/*
 * Keeps one GeometryPopup window per main-window handle in a static dictionary. The window is
 * created on demand for a given canvas and removed from the dictionary when it closes, so the next
 * request builds a fresh one. The window can be dragged by any left press routed to its handler.
 */
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// GeometryPopup.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryPopup : Window
    {
        private static readonly object lockObj = new object();

        private static Dictionary<IntPtr, GeometryPopup> instanceDict = new Dictionary<IntPtr, GeometryPopup>();
        /// <summary>
        /// 获取GeometryPopup Window
        /// </summary>
        /// <returns></returns>
        public static GeometryPopup GetGeometryPopupWindow(WhiteBoardCanvas whiteBoardCanvas)
        {
            // The key is Application.Current.MainWindow's handle, so every caller gets the same
            // window while it stays open. The canvas argument is used only when creating one, and
            // null comes back when no window exists and the canvas is null.
            var myWindowMainHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            lock (lockObj)
            {
                if (instanceDict == null)
                {
                    instanceDict = new Dictionary<IntPtr, GeometryPopup>();
                }
                if (!instanceDict.ContainsKey(myWindowMainHandle))
                {
                    if (whiteBoardCanvas != null)
                    {
                        instanceDict[myWindowMainHandle] = new GeometryPopup(whiteBoardCanvas);
                    }
                }
            }
            if (instanceDict.ContainsKey(myWindowMainHandle))
            {
                return instanceDict[myWindowMainHandle];
            }

            return null;
        }

        public GeometryPopup(WhiteBoardCanvas whiteBoardCanvas)
        {
            InitializeComponent();
            DpiUtil.UpdateWindowSize(this);
            Tools_GeometryTools.WhiteBoardCanvas = whiteBoardCanvas;
            this.Closed += GeometryPopup_Closed;
        }

        private void GeometryPopup_Closed(object sender, EventArgs e)
        {
            // This removes the entry that holds this instance, whatever key it was stored under.
            lock (lockObj)
            {
                foreach (var pair in instanceDict)
                {
                    if (pair.Value == this)
                    {
                        instanceDict.Remove(pair.Key);
                        // Leaving the loop right after Remove stops the enumeration over a
                        // dictionary that was just changed, which would otherwise throw.
                        break;
                    }
                }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            base.DragMove();
        }
    }
}
