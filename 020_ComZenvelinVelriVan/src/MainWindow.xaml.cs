/*
 * Hosts the main shell window: a left module list whose selected IContentModule's Content fills
 * the right pane, custom title-bar commands, a user popup with name editing and cloud storage
 * info, and buttons that forward settings, about, update and logout requests through
 * PipeInterfaces. On Loaded the view model is initialized, a starting module is picked from
 * Constants.IsCloudEmpty, and the window is registered in GlobalConfig under its class name.
 * OnClosed releases the view model and clears that registration. While the window is dragged or
 * touched, several handlers reach into the selected module's content to hide or reshow its popup.
 * A name edit is sent when the textbox loses focus or Enter is pressed.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.Properties;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.VelriVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 构造一个MainWindow对象
        /// </summary>
        public MainWindow()
        {
            // InitEvents must run after InitializeComponent because it subscribes to showHead, a
            // XAML-named element that exists only once the component is loaded.
            InitializeComponent();
            InitEvents();
            // Limits the window to the desktop work area, so maximizing fills the screen minus the
            // taskbar area instead of the full screen.
            this.MaxWidth = SystemParameters.WorkArea.Width;
            this.MaxHeight = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            SizeChanged += MainWindow_SizeChanged;
            Loaded += MainWindow_Loaded;
            IsVisibleChanged += MainWindow_IsVisibleChanged;
            KeyDown += MainWindow_KeyDown;
            this.Activated += new System.EventHandler(this.MainWindow_Activated);
            showHead.MouseLeftButtonUp += ShowHead_MouseLeftButtonUp;
        }

        /// <summary>
        /// 点击用户头像，打开用户菜单
        /// </summary>
        private void ShowHead_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mainPopup.IsOpen = true;
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, but only when GlobalConfig.IsScreen is false and
            // Constants.IsBoardOpend is true; it then publishes event id 13 with a fixed payload
            // string asynchronously on the event bus.
            if (GlobalConfig.IsScreen == false && Constants.IsBoardOpend)
            {
                ModuleEventData eventData = new ModuleEventData(13L, "{ Handle:{ value:0},Type:1}");
                EventCore.EventBus.GetInstance().AsycTriggerId(eventData);
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses are forwarded only when the selected module's content is a
            // MyFileListControl; other modules get nothing from this handler.
            if (this.mudulesView.SelectedItem is IContentModule module)
            {
                if (module.Content is MyFileListControl control)
                {
                    control.UserControl_PreviewKeyDown(sender,e);
                }
            }
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            String.Format("MainWindow_IsVisibleChanged:{0}", e.NewValue).WriteToConsoleLine();
        }
        protected override void OnStateChanged(EventArgs e)
        {
            // Calling base first raises StateChanged; the chrome below then switches between
            // maximized (no margin, square corners) and any other state (5 px margin, 8 px corner
            // radius).
            e.WriteToConsoleLine();
            base.OnStateChanged(e);
            this.mainPanel.Margin = WindowState == WindowState.Maximized ? new Thickness(0) : new Thickness(5);
            this.mainBorder.CornerRadius = WindowState == WindowState.Maximized ? new CornerRadius(0) : new CornerRadius(8);
        }

        /// <summary>
        /// 窗口关闭监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 窗口最大化监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles between Maximized and Normal; from Minimized this command goes to Maximized.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                return;
            }
            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// 窗口最小化监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗口拖动监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only when the press landed directly on a Panel, so buttons and
                // other controls inside the title area keep their own mouse handling.
                if (!(e.OriginalSource is Panel))
                {
                    return;
                }
                // 隐藏我的文件popup
                var selIcp = this.mudulesView.SelectedItem as IContentModule;
                // The file list popup is hidden with argument 0 before DragMove, because a Popup
                // does not move with its owner window.
                if (selIcp?.Content is MyFileListControl control1)
                {
                    control1.SetPopupHide(0);
                }


                // The same hide step for a content type from another assembly, matched by its full
                // type name and called through reflection without a compile-time type.
                var tempModule = this.mudulesView.SelectedItem as IContentModule;
                if (tempModule != null)
                {
                    if (tempModule.Content.GetType().FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                    {
                        tempModule.Content.GetType().GetMethod("SetPopupHide").Invoke(tempModule.Content, new object[] { 0 });
                    }
                }

                // DragMove returns only after the left button is released.
                DragMove();
            }
            // Whenever the left button is up during a move over the panel, both popup kinds are
            // told to show again with argument 1; this runs on every such move.
            if(e.LeftButton == MouseButtonState.Released)
            {
                // 显示我的文件popup
                var selIcp = this.mudulesView.SelectedItem as IContentModule;
                if (selIcp?.Content is MyFileListControl control1)
                {
                    control1.SetPopupHide(1);
                }


                var tempModule = this.mudulesView.SelectedItem as IContentModule;
                if (tempModule != null)
                {
                    if (tempModule.Content.GetType().FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                    {
                        tempModule.Content.GetType().GetMethod("SetPopupHide").Invoke(tempModule.Content, new object[] { 1 });
                    }
                }
            }
        }

        /// <summary>
        /// 触摸离开时显示我的文件popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_TouchLeave(object sender, TouchEventArgs e)
        {
            // Mirrors the released-button branch of TopPanelMouseMove for touch input.
            var selIcp = this.mudulesView.SelectedItem as IContentModule;
            if (selIcp?.Content is MyFileListControl control1)
            {
                control1.SetPopupHide(1);
            }

            var tempModule = this.mudulesView.SelectedItem as IContentModule;
            if (tempModule != null)
            {
                if (tempModule.Content.GetType().FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                {
                    tempModule.Content.GetType().GetMethod("SetPopupHide").Invoke(tempModule.Content, new object[] { 1 });
                }
            }
        }

        /// <summary>
        /// 选择改变监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_Selected(object sender, SelectionChangedEventArgs e)
        {
            // IsSelect is cleared on every module first, so at most the newly added item ends up
            // marked as selected.
            foreach (var item in this.viewModel.Modules)
            {
                item.IsSelect = false;
            }

            // With no selection, for example after RefleshContent sets SelectedIndex to -1, the
            // content area shows a red Grid placeholder; assigning null first detaches the
            // previous content.
            if (this.mudulesView.SelectedItem == null)
            {
                this.showContent.Content = null;
                this.showContent.Content = new Grid()
                {
                    Background = Brushes.Red,
                };
                return;
            }
            // Takes the first added item and expects it to be an IContentModule.
            var newItem = e.AddedItems[0] as IContentModule;
            newItem.IsSelect = true;
            this.showContent.Content = newItem.Content;
            (sender as FrameworkElement).ReleaseMouseCapture();
            // Sends a dot record of type ID_MODEL_CHANGED carrying the module name on each
            // successful switch.
            GernerMethod.SendDotModel(DotOperaType.ID_MODEL_CHANGED, newItem.Name);
            
        }

        /// <summary>
        /// 跳转到指定窗口
        /// </summary>
        /// <param name="index">主页面左侧窗口索引</param>
        public void RefleshContent(int index = -1)
        {
            // The default of -1 means nothing to do. Index 2 never changes the selection; it only
            // shows the window. Any other index first resets the selection to -1, so reselecting
            // the current index still raises SelectionChanged.
            if (index == -1)
            {
                return;
            }
            if (index != 2)
            {
                this.mudulesView.SelectedIndex = -1;
            }
            // The new selection is applied about 100 ms later on the UI thread through
            // Dispatcher.Invoke, because the continuation runs on a thread-pool thread. Example:
            // RefleshContent(0) sets SelectedIndex to -1 at once, which shows the placeholder,
            // then sets it to 0 after the delay.
            Task.Delay(100).ContinueWith(t =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (index == 2)
                    {
                        this.Show();
                        return;
                    }
                    this.mudulesView.SelectedIndex = index;
                }));
            });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The view model's modules are released before the base close logic, and the
            // GlobalConfig entry is cleared last so later lookups no longer return a closed
            // window.
            this.viewModel.UnInit();
            base.OnClosed(e);
            GlobalConfig.SetParams(nameof(MainWindow), null);
        }

        /// <summary>
        /// 窗口大小改变监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// 窗口开启完成监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model must populate the modules before SetMudulesViewIndex selects one
                // by index. The window is registered in GlobalConfig only after both steps
                // succeed; an exception is logged, skips the remaining steps and leaves the window
                // unregistered.
                this.viewModel.Init();
                this.SetMudulesViewIndex();
                GlobalConfig.SetParams(nameof(MainWindow), this);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(nameof(this.MainWindow_Loaded), ex);
            }

        }
        /// <summary>
        /// 版本更新按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            // The native handle of the hosting window is sent over the pipe as an int, together
            // with the start location for the update window.
            var winHandle = (IntPtr)WindowUtil.GetWindowHandle(Window.GetWindow(this));
            PipeInterfaces.Instances().ShowUpdateWindow(null, UpdateWindowStartLocation.FROM_MINIMIZED_CENTER, (int)winHandle);
            // The update tip is hidden once the update window has been requested.
            GlobalProperty.Instance.NeedShowTip = false;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Logout is only a pipe request; this window does not close itself here.
            PipeInterfaces.Instances().SendLogout(null, true);
        }

        /// <summary>
        /// 打开关于窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            var winHandle = (IntPtr)WindowUtil.GetWindowHandle(Window.GetWindow(this));
            // Same handle-and-start-location pattern as UpdateVersionClick, and it also clears the
            // update tip.
            PipeInterfaces.Instances().ShowAboutWindow(null, AboutWindowStartLocation.FROM_MINIMIZED_CENTER, (int)winHandle);
            GlobalProperty.Instance.NeedShowTip = false;
        }

        /// <summary>
        /// 打开设置窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSetClick(object sender, RoutedEventArgs e)
        {
            var winHandle = (IntPtr)WindowUtil.GetWindowHandle(Window.GetWindow(this));
            // Settings is requested with a raw JSON object holding "type" and "Handle" through the
            // generic SendMsg, not a typed call.
            var json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", PipeMsgType.SHOW_SETTING_WINDOW }, { "Handle", (int)winHandle } });
            PipeInterfaces.Instances().SendMsg(json, null, true);
        }
  
        /// <summary>
        /// 关闭提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TipCloseClick(object sender, RoutedEventArgs e)
        {
            // Hides the tip and stores the current NewVersion under IgnoreVersion, which records
            // that version as dismissed.
            GlobalProperty.Instance.NeedShowTip = false;
            GlobalConfig.UpdateConfig("IgnoreVersion", GlobalProperty.Instance.NewVersion);
        }

        /// <summary>
        /// popup打开监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPopup_Opened(object sender, EventArgs e)
        {
            // Storage info is fetched asynchronously each time the popup opens, and
            // SetCloudSizeEnd handles the result; the edit toggle is also unchecked on every open.
            WebInterfaces.Instances().GetStorageInfo().ContinueWith(SetCloudSizeEnd);

            editUser.IsChecked = false;
        }

        /// <summary>
        /// 获取云盘大小完成
        /// </summary>
        /// <param name="obj"></param>
        private void SetCloudSizeEnd(Task<ResultBase<StorageInfo>> obj)
        {
            // The continuation runs off the UI thread. Installing a dispatcher synchronization
            // context and posting through it moves the update onto the UI thread. Reading
            // obj.Result inside throws if the task faulted.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var result = obj.Result;
                if (result.Success)
                {
                    // UserInfo is read, changed and assigned back to itself, so the UserInfo
                    // setter runs again even though the same object is reused.
                    var user = GlobalProperty.Instance.UserInfo;
                    user.StorageInfo = result.Content;
                    GlobalProperty.Instance.UserInfo = user;
                }

            }, null);
        }

        /// <summary>
        /// 打开帮助网页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl);
        }

        /// <summary>
        /// 设置列表的显示
        /// </summary>
        public void SetMudulesViewIndex()
        {
            // Selects the second module (index 1) when the cloud is empty, otherwise the first.
            if (Constants.IsCloudEmpty == true)
            {
                this.mudulesView.SelectedIndex = 1;
            }
            else
            {
                this.mudulesView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 离开编辑状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameLostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus also fires when focus moves to an element inside the textbox. Both checks
            // keep edit mode open in that case; otherwise edit mode ends, and a blank name or one
            // equal to the current name is not sent.
            if (Keyboard.FocusedElement == tbEditName)
            {
                return;
            }
            if (ControlsTool.FindVisualParent<System.Windows.Controls.TextBox>(Keyboard.FocusedElement as DependencyObject, false) == tbEditName)
            {
                return;
            }
            this.editUser.IsChecked = false;
            if (string.IsNullOrWhiteSpace(tbEditName.Text) || tbEditName.Text.Equals(GlobalProperty.Instance.UserInfo.Name))
            {
                return;
            }
            this.SendUserNameChanged();
        }

        /// <summary>
        /// 发送用户改变通知
        /// </summary>
        private void SendUserNameChanged()
        {
            // The trimmed text is sent under the key "UserInfo", while the blank and unchanged
            // checks in EditNameLostFocus compare the untrimmed text.
            var json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", PipeMsgType.USERNAME_CHANGED }, { "UserInfo", this.tbEditName.Text.Trim()  } });
            PipeInterfaces.Instances().SendMsg(json, null, true);
        }

        /// <summary>
        /// 按键监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameKeyUp(object sender, KeyEventArgs e)
        {
            // Enter sends the name without the blank or unchanged checks done on focus loss, then
            // leaves edit mode and marks the key as handled.
            if (e.Key != Key.Enter)
            {
                return;
            }
            this.SendUserNameChanged();
            this.editUser.IsChecked = false;
            e.Handled = true;
        }

        /// <summary>
        /// 设置聚焦
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PopupMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs the window's own OnMouseLeftButtonDown, then moves focus to foucusBtn; this
            // takes focus from tbEditName and so triggers EditNameLostFocus while editing.
            base.OnMouseLeftButtonDown(e);
            foucusBtn.Focus();
        }

        /// <summary>
        /// 编辑状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameChecked(object sender, RoutedEventArgs e)
        {
            if (this.editUser.IsChecked == true && this.tbEditName != null)
            {
                // DoEvents lets pending Windows Forms messages run before the textbox is filled
                // with the current user name.
                System.Windows.Forms.Application.DoEvents();
                this.tbEditName.Text = GlobalProperty.Instance.UserInfo.Name;
            }
        }

        /// <summary>
        /// 设置文本框聚焦
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbEditNameIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the name textbox becomes visible, it gets both logical and keyboard focus, and
            // the caret is placed after the last character with nothing selected.
            if (object.Equals(e.NewValue, true))
            {
                this.tbEditName.Focus();
                Keyboard.Focus(this.tbEditName);
                this.tbEditName.Select(this.tbEditName.Text.Length, 0);
            }
        }
    }
}
