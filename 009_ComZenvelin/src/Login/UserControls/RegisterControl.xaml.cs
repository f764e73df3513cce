/*
 * Code-behind for the registration view. On Loaded it takes its RegisterViewModel from the
 * MainViewModel found in DataContext, and it forwards clicks for code requests and registration to
 * that model. Each time the view becomes visible, a new GUID is stored as operaId and sent with
 * tracking events and RegisterUser calls; each time it hides, the form is reset. Clicking Next
 * without agreement first shows a masked tips window, and its answer decides whether registration
 * goes ahead. Input handlers keep the user name within 20 bytes, keep the phone box to digits
 * without spaces, and colour the phone border by validity.
 */
namespace Com.Zenvelin.Login.UserControls
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Text;
    using Com.Zenvelin.Dot;
    using Com.Zenvelin.Extensions;
    using Com.Zenvelin.Utils;
    using Windows;
    using ViewModels;
    using Newtonsoft.Json;
    using DataModel;
    using Utils;

    /// <summary>
    /// RegisterControl.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterControl : System.Windows.Controls.UserControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>运营数据ID</summary>
        private string operaId;

        /// <summary>主模型数据</summary>
        private MainViewModel mainViewModel;

        public MainViewModel ViewModel
        {
            get
            {
                // The first non-null MainViewModel found in DataContext is cached. A later
                // DataContext change is not picked up once a value is cached.
                if (mainViewModel == null)
                {
                    mainViewModel = this.DataContext as MainViewModel;
                }

                return mainViewModel;
            }
        }

        /// <summary>
        /// Assigned in RegisterControl_Loaded, so every handler that uses it relies on Loaded
        /// having run first.
        /// </summary>
        private RegisterViewModel regView;

        public RegisterControl()
        {
            this.InitializeComponent();
        }

        #region 点击事件函数

        /// <summary>
        /// 登录链接的事件
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The tracking event carries the current operaId and is sent before the form is reset.
            GernerMethod.SendDotModel(DotOperaType.LoginReturnBtnClick, operaId);

            this.ResetRegisterView();
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            this.regView.GetCode();
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.regView.IsAgree == false)
            {
                // The mask covers the owner window inset by 15 on each side. For example, an 800
                // by 600 owner gets a 770 by 570 mask placed at the owner's Left+15 and Top+15.
                var laybgW = new LayerWindow();    //遮罩
                laybgW.Owner = Window.GetWindow(this);
                laybgW.Show();
                laybgW.Height = laybgW.Owner.Height - 30;
                laybgW.Width = laybgW.Owner.Width - 30;
                laybgW.Left = laybgW.Owner.Left + 15;
                laybgW.Top = laybgW.Owner.Top + 15;

                TipsWindow tipsWin = new TipsWindow();
                tipsWin.RegisterAgreeEvent += TipsWin_RegisterAgreeEvent;
                // Owning the tips window by the mask keeps it above the mask, and closing the mask
                // in TipsWin_RegisterAgreeEvent closes it too.
                tipsWin.Owner = laybgW;
                tipsWin.Show();

                laybgW.Opacity = 1;
            }
            else
            {
                this.regView.RegisterUser(operaId);
            }
        }

        private void TipsWin_RegisterAgreeEvent(TipsWindow obj, bool agree)
        {
            this.regView.IsAgree = agree;
            // obj.Owner is the mask created in BtnNext_Click. Closing it also closes the owned
            // tips window, and the host window is then activated again.
            obj.Owner.Close();
            Window.GetWindow(this).Activate();

            // When the user declines, IsAgree stays false, so the next click on Next shows the
            // tips again.
            if (agree)
            {
                this.regView.RegisterUser(operaId);
            }
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The same operaId as the tracking events is passed, which ties this registration to
            // the current visit.
            this.regView.RegisterUser(operaId);
        }

        /// <summary>
        /// 返回登录按钮
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void BtnBackLoginClick(object sender, RoutedEventArgs e)
        {
            // Unlike ResetRegisterView, this switches to RegisterMemory without checking
            // IsRegister.
            ViewModel.CurControl = ViewModel.RegisterMemory;

            GernerMethod.SendDotModel(DotOperaType.LoginReturnBtnClick, operaId);
        }
        #endregion

        /// <summary>
        /// 重置注册窗口
        /// </summary>
        private void ResetRegisterView()
        {
            this.regView.Reset();
            // The view switches back to RegisterMemory only when the main model is in register
            // mode.
            if (this.ViewModel.IsRegister)
                this.ViewModel.CurControl = this.ViewModel.RegisterMemory;
            // The chained assignment clears both the user name box and the model's code.
            this.txtUserName.Text = this.regView.Code = string.Empty;
        }


        /// <summary>
        /// 打开用户协议
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void UserAgreement(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ((System.Windows.Documents.Hyperlink)sender).RequestNavigate -= new System.Windows.Navigation.RequestNavigateEventHandler(this.UserAgreement);
            // The agreement file is resolved against the application base folder.
            ShowRtbWindow showWindow = new ShowRtbWindow(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "用户协议.rtf"));
            showWindow.Owner = Window.GetWindow(this);
            // The link's handler is detached above and reattached after this modal dialog returns,
            // so further navigation requests on that link do not reach the handler while the
            // dialog is open.
            showWindow.ShowDialog();

            ((System.Windows.Documents.Hyperlink)sender).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.UserAgreement);
        }

        /// <summary>
        /// 打开隐私协议
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void UserPrivacy(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ((System.Windows.Documents.Hyperlink)sender).RequestNavigate -= new System.Windows.Navigation.RequestNavigateEventHandler(this.UserPrivacy);
            ShowRtbWindow showWindow = new ShowRtbWindow("");
            showWindow.Owner = Window.GetWindow(this);
            // This uses the same detach, modal show and reattach sequence as UserAgreement.
            showWindow.ShowDialog();

            ((System.Windows.Documents.Hyperlink)sender).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.UserPrivacy);
        }

        private void NamePreviewChanged(object sender, TextChangedEventArgs e)
        {
            // GB2312 is used to cut inserted text at a byte count.
            Encoding gbk = Encoding.GetEncoding("GB2312");

            // Trimming runs only while GetBytesLength exceeds 20. Setting Text in the finally
            // block raises TextChanged again, and that nested call does nothing once the length is
            // back within 20.
            if (this.txtUserName.Text.GetBytesLength() > 20)
            {
                int newStart = (e.OriginalSource as TextBox).SelectionStart;
                string text = this.txtUserName.Text;
                try
                {
                    List<TextChange> textChages = new List<TextChange>(e.Changes);
                    // Changes are handled from last to first, so rebuilding the text around a
                    // later change leaves the offsets of earlier changes valid.
                    textChages.Reverse();
                    string beforeText = string.Empty;
                    string afterText = string.Empty;
                    string addText = string.Empty;
                    foreach (TextChange tc in textChages)
                    {
                        beforeText = text.Substring(0, tc.Offset);
                        afterText = text.Substring(tc.Offset + tc.AddedLength);
                        addText = text.Substring(tc.Offset, tc.AddedLength);
                        // This is the byte room left for the inserted text. If before and after
                        // together measure 17, addLength is 3.
                        long addLength = 20 - (beforeText.GetBytesLength() + afterText.GetBytesLength());
                        if (addLength > 0)
                        {
                            // With 3 bytes of room and an inserted text of two Chinese characters
                            // (4 bytes in GB2312), the first 3 bytes decode to the first character
                            // plus a character made from a lone byte.
                            string prefix = gbk.GetString(gbk.GetBytes(addText), 0, (int)addLength).Trim();
                            // A partial trailing byte decodes to a character that is not in
                            // addText, so the search fails and the last character is dropped; in
                            // the example, only the first character is kept.
                            if (addText.IndexOf(prefix) == -1)
                            {
                                prefix = prefix.Substring(0, prefix.Length - 1);
                            }

                            text = beforeText + prefix + afterText;
                            newStart = beforeText.Length + prefix.Length;
                            // This returns after the first change that fits. The finally block
                            // still writes the text and caret back, but any remaining changes and
                            // the final 20-byte cut are skipped.
                            return;
                        }
                        else
                        {
                            // When there is no room, the whole insertion is discarded and the
                            // caret goes back to the insertion point.
                            newStart = beforeText.Length;
                            text = beforeText + afterText;
                        }
                    }

                    if (20 - text.GetBytesLength() < 0)
                    {
                        // A last cut to 20 GB2312 bytes is applied if the rebuilt text still
                        // measures over 20. Trim also removes whitespace at both ends.
                        text = gbk.GetString(gbk.GetBytes(text), 0, 20).Trim();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("", ex);
                }
                finally
                {
                    // Writing back in finally means that even after an exception the box receives
                    // the current text and caret position.
                    this.txtUserName.Text = text;
                    (e.OriginalSource as TextBox).SelectionStart = newStart;
                }
            }
        }

        /// <summary>
        /// 绑定加载显示
        /// </summary>
        /// <param name="sender">事件参数</param>
        /// <param name="e">事件参数</param>
        private void RegisterControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The visibility handler is subscribed only after regView is set, because that
                // handler uses regView.
                this.regView = ViewModel.RegViewModel;
                this.regView.IsFirst = true;
                this.IsVisibleChanged += this.RegisterControl_IsVisibleChanged;
            }
            catch (Exception webEx)
            {
                this.log.Error("RegisterControl_Loaded", webEx);
            }
        }

        #region 改变验证码事件
        private void TxtCodeChanged(object sender, TextChangedEventArgs e)
        {
            // The IsLoaded check ignores TextChanged events raised before the control finishes
            // loading.
            if (this.IsLoaded)   //第一次不重置
            {
                this.regView.Code = this.txtCode.Text;
            }
        }

        private void TxtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsLoaded)   //第一次不重置
            {
                this.regView.ErrorMsg = string.Empty;
                // Editing the phone number clears the error text and zeroes any running countdown.
                if (this.regView.CountDown > 0)
                {
                    this.regView.CountDown = 0;
                }
            }
        }
        #endregion

        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Typed text that RegularUtil.IsNumber rejects is marked handled, so it never reaches
            // the box.
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void TxtPhone_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The Space key is blocked at key level as well as by the text input filter.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }
        private void RegisterControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //在显示之前，重置窗体、创建运营数据ID
            if (e.NewValue != null && e.NewValue.Equals(true))
            {
                // Each time the view is shown, a new operaId starts a fresh set of tracking
                // events. The return skips the reset, which runs only on hide.
                this.operaId = Guid.NewGuid().ToString();
                GernerMethod.SendDotModel(DotOperaType.LoginEnterRegister, operaId);
                this.regView.IsFirst = true;
                return;
            }
            // Hiding the view clears the form, so the next showing starts empty.
            this.ResetRegisterView();
        }

        private void txtLoginPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            // An invalid phone number only marks the box here; GotFocus clears the mark again.
            if (!this.regView.IsPhone)
            {
                this.phoneTips.Visibility = Visibility.Visible;
                // The resource's string form is converted back into a Color to build a new brush.
                this.txtPhone.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Rainbow.Red"].ToString()));
            }
        }

        private void txtLoginPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the tip's layout space, so the form does not shift when the tip
            // reappears.
            this.phoneTips.Visibility = Visibility.Hidden;
            this.txtPhone.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Brand.Main"].ToString()));
        }
    }
}
