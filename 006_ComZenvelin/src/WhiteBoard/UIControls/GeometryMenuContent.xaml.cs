/*
 * Drives a geometry-shape menu that is hosted either inside a Popup or inside a standalone window,
 * as chosen by Mode. In Popup mode, pressing the title captures the mouse, and moving shifts the
 * popup's offsets. Releasing after a move hands the menu off to a shared GeometryPopup window
 * placed over the popup's screen rectangle; btnZhiDing does the same without a drag. The isDrag,
 * showZhiDing and showingWindow flags carry that gesture across the mouse handlers, and Refresh
 * clears the first two and releases capture at the end of each path. Shape buttons switch the
 * canvas to the pointer tool and add a shape.
 */
using Com.Zenvelin.Dot;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// GeometryMenuContent.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryMenuContent : UserControl
    {
        public GeometryMenuContent()
        {
            InitializeComponent();
            Loaded += GeometryMenuContent_Loaded;
            IsVisibleChanged += GeometryMenuContent_IsVisibleChanged;
        }

        private void GeometryMenuContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshPopupPosition((bool)e.NewValue);
        }

        #region Property

        /// <summary>
        ///                                         ,ͼ   Menu Mode Dependency
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(GeometryMenuType), typeof(GeometryMenuContent),
            new PropertyMetadata(GeometryMenuType.Popup, OnModeChanged));

        /// <summary>
        /// Defaults to Popup through the property metadata. OnModeChanged runs only when the value
        /// actually changes, so it does not run at that default, and the button visibilities it
        /// sets are not applied until Mode is first set to Window.
        /// </summary>
        public GeometryMenuType Mode
        {
            get { return (GeometryMenuType)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// ͼ                        Mode                Button         Visibility
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeometryMenuContent geometryMenu = d as GeometryMenuContent;
            if (geometryMenu != null)
            {
                var newValue = e.NewValue;
                // The type check skips any value that is not a GeometryMenuType; an enum value
                // other than the two cases falls to default and leaves the buttons as they are.
                if (newValue is GeometryMenuType)
                {
                    switch ((GeometryMenuType)newValue)
                    {
                        // Window mode shows only btnClose, while Popup mode shows btnReturn and
                        // btnZhiDing, the latter detaching the menu into a window.
                        case GeometryMenuType.Window:
                            geometryMenu.btnClose.Visibility = Visibility.Visible;
                            geometryMenu.btnReturn.Visibility = Visibility.Collapsed;
                            geometryMenu.btnZhiDing.Visibility = Visibility.Collapsed;
                            break;
                        case GeometryMenuType.Popup:
                            geometryMenu.btnClose.Visibility = Visibility.Collapsed;
                            geometryMenu.btnReturn.Visibility = Visibility.Visible;
                            geometryMenu.btnZhiDing.Visibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// isDrag is set by a title press in Popup mode, and showZhiDing by the first move of that
        /// drag, which decides whether release detaches the menu. showingWindow stays true from
        /// ShowPopupWindow until the shared window has loaded, and blocks a new drag meanwhile.
        /// </summary>
        private bool isDrag = false, showZhiDing = false;
        private bool showingWindow = false;
        private Point startPoint = new Point();
        private FrameworkElement geometryMenuParent = null;

        /// <summary>
        /// Goes through GetGeometryPopupWindow, so reading this creates the shared window when none
        /// exists for the main window and WhiteBoardCanvas is set; it is null only when neither
        /// holds.
        /// </summary>
        private Window popupWindow
        {
            get { return GeometryPopup.GetGeometryPopupWindow(WhiteBoardCanvas); }
        }

        public FrameworkElement GeometryMenuParent
        {
            get
            {
                // The parent is cached once found, so a later Mode change keeps the earlier
                // parent; a null lookup is retried on the next read.
                if (geometryMenuParent == null)
                {
                    switch (Mode)
                    {
                        case GeometryMenuType.Window:
                            geometryMenuParent = TreeHelper.TryFindParent<Window>(this);
                            break;
                        case GeometryMenuType.Popup:
                            geometryMenuParent = TreeHelper.TryFindParent<Popup>(this);
                            break;
                        default:
                            break;
                    }
                }
                return geometryMenuParent;
            }
        }

        private ContentControl parentContentControl = null;
        /// <summary>
        /// 返回此控件父容器 所属的ContentControl
        /// </summary>
        public ContentControl ParentContentControl
        {
            get
            {
                // Cached the same way: the nearest ContentControl ancestor found on the first
                // successful read is reused after that.
                if (parentContentControl == null)
                {
                    parentContentControl = TreeHelper.TryFindParent<ContentControl>(this);
                }
                return parentContentControl;
            }
        }


        /// <summary>
        /// 画衣模块的WhiteBoardCanvas属性
        /// </summary>
        public static readonly DependencyProperty WhiteBoardCanvasProperty = DependencyProperty.Register("WhiteBoardCanvas", typeof(WhiteBoardCanvas), typeof(GeometryMenuContent));
        public WhiteBoardCanvas WhiteBoardCanvas
        {
            get { return (WhiteBoardCanvas)GetValue(WhiteBoardCanvasProperty); }
            set { SetValue(WhiteBoardCanvasProperty, value); }
        }



        #endregion



        private void GeometryMenuContent_Loaded(object sender, RoutedEventArgs e)
        {
            showZhiDing = false;
            isDrag = false;
            geometryTitle.ReleaseMouseCapture();
        }

        private void Refresh()
        {
            isDrag = false;
            showZhiDing = false;
            geometryTitle.ReleaseMouseCapture();
        }

        /// <summary>
        /// 当可见性发生变化时，刷新弹出窗口
        /// </summary>
        /// <param name="isVisibility"></param>
        private void RefreshPopupPosition(bool isVisibility)
        {
            // Only Popup mode repositions anything; in every mode the drag state is reset at the
            // end by Refresh.
            if (Mode == GeometryMenuType.Popup)
            {
                if (isVisibility)
                {
                    // When the in-popup menu becomes visible again, the detached window is closed
                    // if one is returned for the main window.
                    if (popupWindow != null)
                    {
                        popupWindow.Close();
                    }
                    Popup popup = GeometryMenuParent as Popup;
                    if (popup != null)
                    {
                        // Restores the full opacity that a drag lowered to 0.5, then puts the
                        // popup back at fixed offsets of -5 down and -129 across; the hidden
                        // branch below uses -144 across instead.
                        ParentContenControDrag(false);
                        popup.VerticalOffset = -5;
                        popup.HorizontalOffset = -129;

                        //添加 设置父容器  ContenContronl 的角度 显示按钮
                        if (ParentContentControl != null)
                        {
                            ControlsHelper.SetContenControlAngleVisibility(ParentContentControl, Visibility.Visible);
                        }
                    }
                }
                else
                {
                    Popup popup = GeometryMenuParent as Popup;
                    if (popup != null)
                    {
                        popup.VerticalOffset = -5;
                        popup.HorizontalOffset = -144;

                        //添加 设置父容器  ContenContronl 的角度 显示按钮
                        if (ParentContentControl != null)
                        {
                            ControlsHelper.SetContenControlAngleVisibility(ParentContentControl, Visibility.Visible);
                        }
                    }
                }
            }
            Refresh();
        }


        /// <summary>
        /// 拖动显示父容器的边框
        /// </summary>
        /// <param name="isDrag"></param>
        private void ParentContenControDrag(bool isDrag)
        {
            // Dims only when the parent is a Popup, and then relies on a ContentControl ancestor
            // being present, since ParentContentControl is used without a null check.
            if (GeometryMenuParent is Popup)
            {
                ParentContentControl.Opacity = isDrag ? 0.5 : 1;
            }
        }


        #region tilte的操作事件



        /// <summary>
        /// 弹转除窗口
        /// </summary>
        private void ShowPopupWindow()
        {
            try
            {
                showZhiDing = false;
                Window mainWindow = Window.GetWindow(this);
                LRect rect = new LRect();
                Popup popup = GeometryMenuParent as Popup;
                if (popup != null)
                {
                    // While this is true the title mouse-down handler refuses to start a new drag;
                    // the window's Loaded handler below sets it back to false.
                    showingWindow = true;
                    // The popup child's native window rectangle is read through GetWindowRect, and
                    // each side is multiplied by the scaling factor from DpiUtil. For example,
                    // Left 200 and Right 500 with an X factor of 0.8 give Width 240 and Left 160.
                    NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(popup.Child)).Handle, out rect);
                    Point point = DpiUtil.GetScalingFactor(mainWindow);

                    GeometryPopup g = GeometryPopup.GetGeometryPopupWindow(WhiteBoardCanvas);
                    // Each call adds another Loaded handler to the shared window; on load it
                    // clears showingWindow and releases the title's mouse capture.
                    g.Loaded += (sender, e) =>
                    {
                        showingWindow = false;
                        geometryTitle.ReleaseMouseCapture();
                    };
                    // Owning the window by the main window keeps the detached menu above it.
                    g.Owner = mainWindow;
                    g.Width = (rect.Right - rect.Left) * point.X;
                    g.Height = (rect.Bottom - rect.Top) * point.Y;
                    g.WindowStartupLocation = WindowStartupLocation.Manual;
                    g.Top = rect.Top * point.Y;
                    g.Left = rect.Left * point.X;
                    g.Show();
                }
            }
            catch (Exception)
            {
                Refresh();
            }
            finally
            {
                // Refresh runs whether or not showing the window succeeded, clearing the drag
                // flags and the capture.
                Refresh();
            }
        }

        private void geometryTitle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            showZhiDing = false;
            // startPoint is taken in this control's coordinates and serves as the reference for
            // every move until the next press.
            startPoint = e.GetPosition(this);

            switch (Mode)
            {
                case GeometryMenuType.Window:
                    break;
                case GeometryMenuType.Popup:
                    // A press while already dragging, or while a window is still being shown, is
                    // ignored; in Window mode nothing is captured.
                    if (!isDrag && !showingWindow)
                    {
                        isDrag = true;
                        // Capturing the title keeps move and up events coming to it even when the
                        // pointer leaves the popup.
                        geometryTitle.CaptureMouse();
                        Console.WriteLine("CaptureMouse");
                    }
                    break;
                default:
                    break;
            }
        }

        private void geometryTitle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDrag)
            {
                Point endPoint = e.GetPosition(this);



                // The first move of a drag dims the parent and hides the ContentControl's angle
                // display. It also sets showZhiDing, so the later release detaches the menu.
                if (Mode == GeometryMenuType.Popup && !showZhiDing)
                {
                    ParentContenControDrag(true);
                    showZhiDing = true;

                    //添加 设置父容器  ContenContronl 的角度 显示按钮
                    ControlsHelper.SetContenControlAngleVisibility(TreeHelper.TryFindParent<ContentControl>(this), Visibility.Hidden);
                }

                // The delta is measured from the press point, which is not updated here; for
                // example, a press at (10,10) and a move to (15,8) add 5 to HorizontalOffset and
                // -2 to VerticalOffset.
                double x = endPoint.X - startPoint.X;
                double y = endPoint.Y - startPoint.Y;

                switch (Mode)
                {
                    case GeometryMenuType.Window:
                        break;
                    case GeometryMenuType.Popup:
                        Popup popup = GeometryMenuParent as Popup;
                        if (popup != null)
                        {
                            popup.VerticalOffset = popup.VerticalOffset + y;
                            popup.HorizontalOffset = popup.HorizontalOffset + x;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void geometryTitle_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode == GeometryMenuType.Popup)
            {
                // A release without any move in between leaves showZhiDing false, so a plain click
                // on the title does not detach. Marking the event handled stops the rest of this
                // mouse-up routing.
                if (showZhiDing)
                {
                    e.Handled = true;
                    ShowPopupWindow();
                }
            }
            // Called after ShowPopupWindow, so the flags and capture are cleared whether or not a
            // window was shown.
            Refresh();
        }

        #endregion


        #region GeometryMenu的按钮点击事件

        /// <summary>
        /// Closes the host only when the cached parent is a Window; in Popup mode the cast yields
        /// null and nothing closes.
        /// </summary>
        private void btnClose_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Refresh();
            Window window = GeometryMenuParent as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        private void btnZhiDing_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Detaches the menu without a drag; Refresh first clears any half-started drag state.
            e.Handled = true;
            Refresh();
            ShowPopupWindow();
        }

        /// <summary>
        /// 返回按钮的点击事件
        /// </summary>
        public delegate void ReturnClickHandler();
        /// <summary>
        /// 返回按钮的点击事件
        /// </summary>
        public event ReturnClickHandler ReturnClickEvent;

        private void btnReturn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reapplies the popup offsets for the current visibility, then raises ReturnClickEvent
            // if it has subscribers.
            showZhiDing = false;
            RefreshPopupPosition(Visibility == System.Windows.Visibility.Visible);
            Refresh();
            if (ReturnClickEvent != null)
                ReturnClickEvent();
        }









        /// <summary>
        /// Each shape button switches the canvas to the pointer tool before adding its shape, and
        /// skips both canvas calls when WhiteBoardCanvas is null; the dot model is sent either way.
        /// </summary>
        private void btnLine_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddLineSegment();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphLine, 0);
        }

        private void btnTriangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddTriangle();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphTriangle, 0);
        }

        private void btnRightTriangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddRightTriangle();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphRightTriangle, 0);
        }

        private void btnRectangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddRectangle();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphRectangle, 0);
        }

        private void btnPentagon_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddPentagon();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphPentagon, 0);
        }

        private void btnHexagon_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddHexagon();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphHexagon, 0);
        }

        private void btnCircle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCircle();
            GernerMethod.SendDotModel(DotOperaType.ToolGraphCircle, 0);
        }

        /// <summary>
        /// The cube, cylinder and cone buttons send no dot model, unlike the flat shapes above.
        /// </summary>
        private void btnCube_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCube();
        }

        private void btnCylinder_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCylinder();
        }

        private void btnCone_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCone();
        }

        #endregion
    }

    /// <summary>
    /// GeometryMenuContent 模式
    /// </summary>
    public enum GeometryMenuType
    {
        /// <summary>
        /// 弹出窗口 弹窗
        /// </summary>
        Popup = 1,
        /// <summary>
        /// 窗口 独立的窗口
        /// </summary>
        Window = 0,
    }
}
