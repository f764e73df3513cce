/*
 * Drives a pen settings panel for the whiteboard canvas held in its DataContext: color radio
 * buttons, pen-type radio buttons and a size slider write into that canvas and redraw a preview
 * path. Choosing a new pen type loads the size and color stored for that type under a per-user
 * key, with IsGettingPenSizeAndColor set so the color and size handlers skip SavePenKindMode
 * meanwhile. If the canvas is not in pen mode, a type, size or color action switches it back,
 * through the toolbar's pen button when a toolbar is found. The pin button opens a separate
 * PenSettingWindow at the popup's screen position, bound to the same canvas.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools;
using EventCore;
using RG.WPF.Toolkit.Controls;
using UserModel = Com.Zenvelin.DataModel.UserModel;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    ///     PenSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class PenSettingControl : UserControl
    {
        public PenSettingControl()
        {
            InitializeComponent();
            this.Loaded += PenSettingControl_Loaded;
        }

        /// <summary>
        /// Every handler reads and writes pen state through this canvas, so the control expects a
        /// WhiteBoardCanvas as its DataContext.
        /// </summary>
        public WhiteBoardCanvas OwnerCanvas => DataContext as WhiteBoardCanvas;

        /// <summary>
        /// 获取画板工具栏
        /// </summary>
        public WhiteBoardControl OwnerControl =>
            ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(OwnerCanvas), false);

        /// <summary>
        /// 获取画面人名和头像组合控件
        /// </summary>
        public UserLeftPanel UserHead => OwnerControl?.userHead;

        /// <summary>
        /// 关闭Popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosePenPopup(object sender, RoutedEventArgs e)
        {
            // Only the pinned copy hosted in a PenSettingWindow closes; inside the popup this does
            // nothing. The pin button is shown again and the close button hidden before the window
            // closes.
            var window = Window.GetWindow(this);
            if (window is PenSettingWindow)
            {
                BtnZhiDing.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                window.Close();
            }
        }

        /// <summary>
        /// 修改画笔颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_PenColorChecked(object sender, RoutedEventArgs e)
        {
            // The clicked button's Background brush string is parsed back into a Color, so each
            // color button's background is the pen color it selects.
            OwnerCanvas.PenColor = (Color)ColorConverter.ConvertFromString(((Control)e.Source).Background.ToString());
            // White ink is previewed in light gray #DBDBDB so it stays visible on the panel; here
            // white is detected by button name, elsewhere by color value.
            pathPenType.Stroke = (sender as RadioButton).Name != "rbtnWhite"
                ? new SolidColorBrush(OwnerCanvas.PenColor)
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
            pathPenType.Fill = pathPenType.Stroke;
            UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
            //记录笔类型配置
            if (!OwnerCanvas.IsGettingPenSizeAndColor)
            {
                // Skipped while PenTypeChecked is applying stored settings, so restoring a type's
                // settings does not write them straight back.
                OwnerCanvas.SavePenKindMode();
            }
        }

        /// <summary>
        /// 修改画笔颜色选中状态
        /// </summary>
        /// <param name="color"></param>
        private void UpdateCheckerColor(string color)
        {
            // Buttons are matched by brush string, which has the #AARRGGBB form that
            // Color.ToString gives, e.g. #FFFF0000 for opaque red. The loop stops at the first
            // match; when nothing matches, the current selection stays.
            foreach (var radioBtn in WrapColor.Children.OfType<RadioButton>())
            {
                if (radioBtn.Background.ToString() == color)
                {
                    // The Checked handler is detached while the button is checked from code, so
                    // this sync does not set the canvas color again or save.
                    radioBtn.Checked -= RadioButton_PenColorChecked;
                    radioBtn.IsChecked = true;
                    radioBtn.Checked += RadioButton_PenColorChecked;
                    return;
                }
            }
        }

        /// <summary>
        /// 修改画笔类型
        /// </summary>
        /// <param name="tag"></param>
        private void UpdatePenType(string tag = "1")
        {
            // Each type button's Tag holds its PenType number as text. Unlike the color sync,
            // Checked stays attached here, so checking a button can run PenTypeChecked.
            foreach (var radioBtn in StkPenType.Children.OfType<RadioButton>())
            {
                if ((radioBtn.Tag.ToString() ?? "") == tag)
                {
                    radioBtn.IsChecked = true;
                    return;
                }
            }
        }

        private void UpdatePathGeometry()
        {
            if (InkConstants.PenType == PenType.HighlighterPen)
            {
                // Opacity is queued on the application dispatcher, so it is applied after the
                // current handler returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pathPenStyle.Opacity = InkConstants.Opacity;
                }));
                pathPenType.Data = TryFindResource("icon_yingguangpen_style") as PathGeometry;
                pathPenStyle.Width = 192.02;
                // Highlighter width is fixed and height grows with size: size 3 gives 10 + 2 * 4 =
                // 18.
                pathPenStyle.Height = 10 + 2 * (penSize.Value + 1);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pathPenStyle.Opacity = 1;
                }));
                var styleKey = "icon_otherpen_style_";
                // The resource key carries the rounded size, e.g. size 3 gives
                // icon_otherpen_style_3; TryFindResource gives null for an unknown key, which
                // leaves the path without geometry.
                styleKey += Convert.ToInt32(penSize.Value);
                pathPenType.Data = TryFindResource(styleKey) as PathGeometry;
                // Size 3 gives 179 by 20; size 1 would give 175 by 16 and is raised to 177 by 18
                // below.
                pathPenStyle.Width = 173 + 2 * penSize.Value;
                pathPenStyle.Height = 14 + 2 * penSize.Value;
                if (penSize.Value == 1)
                {
                    pathPenStyle.Width = 177;
                    pathPenStyle.Height = 18;
                }
            }

        }

        /// <summary>
        /// 修改画笔类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenTypeChecked(object sender, RoutedEventArgs e)
        {
            // The pen type is the Tag of the radio button that raised Checked, read as its PenType
            // number.
            int penType = int.Parse((e.OriginalSource as FrameworkElement).Tag?.ToString() ?? "");
            // Read before SetPenType, so the switch below can compare the old type with the new
            // one.
            PenType oldType = InkConstants.PenType;
            //保存当前笔类型
            OwnerCanvas.SetPenType(penType);
            PenType currentType = (PenType)penType;
            // The one-stroke panel shows only for stylus and highlighter; the color wrap's margins
            // change to take up the space when it is hidden.
            if (currentType == PenType.STYLUS || currentType == PenType.HighlighterPen)
            {
                //一笔成型
                oneStrokePanel.Visibility = Visibility.Visible;
                WrapColor.Margin = new Thickness(8, 15, 8, 3);
            }
            else
            {
                oneStrokePanel.Visibility = Visibility.Collapsed;
                WrapColor.Margin = new Thickness(8, 27, 8, 43);
            }


            // Only the false case exists, so choosing the type that is already active keeps the
            // current size and color.
            switch (oldType == currentType)
            {
                case false:

                    //提取这种笔之前记录的粗细颜色
                    // The key is the one SavePenKindMode writes: the user's id, else "UserId", else -1.
                    string userId = (UserHead?.DataContext as UserModel)?.Id.ToString() ?? GlobalConfig.GetParams("UserId")?.ToString();
                    // For example, user 42 choosing type 2 reads the key made of SavePenMode,
                    // "42", "_" and "2".
                    string saveKey = $"{Constants.SavePenMode}{(string.IsNullOrEmpty(userId) ? "-1" : userId)}" + "_" + penType;
                    // The flag stays set while stored values are applied, so
                    // RadioButton_PenColorChecked and PenSizeChanged skip SavePenKindMode if they
                    // run in the meantime.
                    OwnerCanvas.IsGettingPenSizeAndColor = true;
                    OwnerCanvas.SetPenSizeAndColorWithConfig(DataLayer.Instance.GetConfig(saveKey));
                    UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
                    // Here white is detected by comparing the Color value rather than the button
                    // name.
                    pathPenType.Stroke = OwnerCanvas.PenColor != Colors.White
                        ? new SolidColorBrush(OwnerCanvas.PenColor)
                        : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
                    pathPenType.Fill = pathPenType.Stroke;
                    OwnerCanvas.IsGettingPenSizeAndColor = false;
                    break;
            }


            // Checking a type also returns the canvas to pen mode, but only after the canvas has
            // loaded.
            if (!OwnerCanvas.IsPen)
            {
                if (OwnerCanvas.IsLoaded)
                {
                    SetToPenMode(OwnerCanvas);
                }
            }
            //画笔类型预览图，目前是路径
            UpdatePathGeometry();

            if (currentType == PenType.HighlighterPen)
            {
                // The one-stroke init event is skipped only when a user model exists and is empty;
                // when no user model is stored, it still fires.
                var userModel = GlobalConfig.GetParams("UserInfo", null) as UserModel;
                if (userModel != null && userModel.IsEmpty())
                {
                    return;
                }
                // Raised on the event bus without waiting for its handlers.
                var moduleEventData = new ModuleEventData((int)SysEventType.RockerInit, "oneStroke");
                EventBus.GetInstance().AsycTriggerId(moduleEventData);
            }
        }

        private void SetToPenMode(WhiteBoardCanvas data)
        {
            // With no toolbar found, the canvas tool is set directly; otherwise the toolbar's own
            // click handler runs with its pen button as sender, so the toolbar shows pen state as
            // well.
            if (OwnerControl==null)
            {
                data.SetActiveTool(InkType.pen.ToString());
                return;
            }
            
            OwnerControl.SetToolsClick(OwnerControl.btnPen, null);
        }

        /// <summary>
        /// 修改画笔大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The preview is refreshed first, whatever tool is active.
            UpdatePathGeometry();

            if (!OwnerCanvas.IsPen)
            {
                // Unlike PenTypeChecked, this also requires the panel to be visible, so size
                // changes while it is hidden leave the active tool alone.
                if (OwnerCanvas.IsLoaded && IsVisible)
                {
                    SetToPenMode(OwnerCanvas);
                }
            }

            //记录笔类型配置
            if (!OwnerCanvas.IsGettingPenSizeAndColor)
            {
                OwnerCanvas.SavePenKindMode();
            }
        }

        /// <summary>
        /// 置顶添加到临时窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnZhiDing_Click(object sender, RoutedEventArgs e)
        {
            var ownerWindow = Window.GetWindow(this);
            // Pinning applies only to the popup copy; the pinned window's own panel logs and
            // ignores it.
            if (ownerWindow is PenSettingWindow)
            {
                LogUtil.Log.Info("PenSettingControl主窗体是PenSettingWindow，置顶按钮不应该被点击。");
                return;
            }
            if ( ownerWindow == null)
            {
                ownerWindow = Application.Current.MainWindow;
                LogUtil.Log.Info("PenSettingControl未找到主窗体，设置Application.Current.MainWindow为主窗体");
            }
      
            // The control must sit inside a Popup; the native rectangle of its child's window
            // gives the screen position in device pixels.
            var item = TreeHelper.TryFindParent<Popup>(this).Child;
            
            NativeMethods.GetWindowRect(((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(item)).Handle,out  var deletePinRect);
            //获取窗口之间的缩放比例
            var scaling = DpiUtil.GetScalingFactor(ownerWindow);

            // The window shares this DataContext, so its panel drives the same canvas. Its
            // position is the rectangle scaled by the DPI factor, e.g. Left 400 at scaling 1.25
            // gives 400 * 1.25 - 2.5 * 1.25 = 496.875.
            var penSettingWindow = new PenSettingWindow
            {
                Owner = ownerWindow,
                DataContext = DataContext,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = deletePinRect.Left * scaling.X - (2.5*scaling.X),
                Top = deletePinRect.Top * scaling.Y
            };

            LogUtil.Log.Info($"PenSettingWindow StartupLocation Left：{penSettingWindow.Left}：Top： {penSettingWindow.Top} ,  scaling ：{scaling}  DpiUtil.ScalSize.Width ：{DpiUtil.ScalSize.Width}    OwnerWindow :　{ownerWindow?.GetType().FullName}　  ");
            // Shown modeless, so the popup and the rest of the owner window remain usable.
            penSettingWindow.Show();

        }

        /// <summary>
        /// 修改笔类型和粗细鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenSize_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressing the size slider while another tool is active reselects the current type
            // button, switches to pen and saves the pen settings.
            if (!OwnerCanvas.IsPen)
            {
                if (OwnerCanvas.IsLoaded)
                {
                    UpdatePenType(((int)InkConstants.PenType).ToString());

                    SetToPenMode(OwnerCanvas);
                    OwnerCanvas.SavePenKindMode();
                }
            }
        }

        /// <summary>
        /// 获取配置文件，刷新窗体显示
        /// </summary>
        public void ReLoadPenMode()
        {        
            // Syncs the color buttons, type button, preview geometry and preview brush to the
            // canvas's current pen state.
            UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
            UpdatePenType(((int)InkConstants.PenType).ToString());
            UpdatePathGeometry();
            // "#FFFFFFFF" is the string that opaque white gives, so white is again previewed in
            // #DBDBDB.
            pathPenType.Stroke = (OwnerCanvas.PenColor.ToString() != "#FFFFFFFF"
                ? new SolidColorBrush(OwnerCanvas.PenColor)
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB")));
            pathPenType.Fill = pathPenType.Stroke;
        }

        /// <summary>
        /// 加载完成的时候
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PenSettingControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                //设置笔颜色
                Color color = OwnerCanvas.PenColor;
                // Color and type buttons are selected before the color and type handlers are
                // attached below.
                UpdateCheckerColor(color.ToString());
                //设置笔类型
                var value = (int)InkConstants.PenType;
                UpdatePenType(value.ToString());
                OwnerCanvas.ChangeTurboStylusType((int)InkConstants.PenType);
                //绑定笔颜色事件
                foreach (var radioBtn in WrapColor.Children.OfType<RadioButton>())
                {
                    // Handlers are detached before being attached, so each Loaded, which fires
                    // again whenever the control re-enters the tree, leaves exactly one
                    // subscription.
                    radioBtn.Checked -= RadioButton_PenColorChecked;
                    radioBtn.Checked += RadioButton_PenColorChecked;
                    radioBtn.Click -= ColorButton_Click;
                    radioBtn.Click += ColorButton_Click;
                }


                //绑定类型切换事件
                foreach (var radioBtn in StkPenType.Children.OfType<RadioButton>())
                {
                    radioBtn.Checked -= PenTypeChecked;
                    radioBtn.Checked += PenTypeChecked;
                }

                //绑定粗细改变事件
                penSize.ValueChanged -= PenSizeChanged;
                penSize.ValueChanged += PenSizeChanged;
                //画笔类型预览图，目前是路径
                UpdatePathGeometry();

                //预览粗细颜色
                pathPenType.Stroke = (OwnerCanvas.PenColor.ToString() != "#FFFFFFFF"
                    ? new SolidColorBrush(OwnerCanvas.PenColor)
                    : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB")));
                pathPenType.Fill = pathPenType.Stroke;
            }
            catch (Exception exception)
            {
                LogUtil.Log.Error("PenSettingControl Loaded", exception);
            }

        }

        /// <summary>
        /// Click also fires when the color is already checked, when Checked does not, so clicking
        /// the current color still restores pen mode.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (!OwnerCanvas.IsPen)
            {
                if (OwnerCanvas.IsLoaded)
                {
                    UpdatePenType(((int)InkConstants.PenType).ToString());

                    if (!OwnerCanvas.IsPen)
                    {
                        if (OwnerCanvas.IsLoaded)
                        {
                            SetToPenMode(OwnerCanvas);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 一笔成型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OneStroke_Checked(object sender, RoutedEventArgs e)
        {
            // The checked event is raised only when a stored user model exists and is not empty.
            var userInfo = GlobalConfig.GetParams("UserInfo", null);
            if (userInfo == null)
            {
                return;
            }
            var userModel = userInfo as UserModel;
            if (userModel == null || userModel.IsEmpty())
            {
                return;
            }
            var moduleEventData = new ModuleEventData((int)PenSettingEventType.Checked, "Checked");
            EventBus.GetInstance().AsycTriggerId(moduleEventData);
        }
    }
}
