/*
 * Provides the window for editing a saved login account, holding a UserModel and keeping the typed
 * user name within 20 as measured by GetBytesLength. NamePreviewChanged trims an over-long edit
 * and restores the caret. The edit button calls view.EditUser and then closes, and dragging on a
 * Border moves the window.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using log4net;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 登录账号管理界面
    /// </summary>
    public partial class UserSetWindow : Window
    {
        /// <summary>
        /// 账号模型
        /// </summary>
        private UserModel userModel;
        /// <summary>
        /// 账户模型
        /// </summary>
        public UserModel UserModel { get { return userModel; } set { userModel = value; } }

        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 构造函数
        /// </summary>
        public UserSetWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only presses that start on a Border drag the window, so clicks on other controls
            // keep their normal behavior.
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.OriginalSource is Border))
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 修改用户名文本改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NamePreviewChanged(object sender, TextChangedEventArgs e)
        {
            Encoding GB2312 = Encoding.GetEncoding("GB2312");
            // Writing Text in the finally block raises this handler again; once the name fits,
            // this check ends that second round.
            if (txtUserName.Text.GetBytesLength() > 20)
            {
                int caretIndex = (e.OriginalSource as TextBox).SelectionStart;
                string text = this.txtUserName.Text;
                try
                {
                    List<TextChange> changes = new List<TextChange>(e.Changes);
                    // Changes are walked starting from the last one reported; left and right are
                    // the text around the inserted part, and temp is the inserted part itself.
                    changes.Reverse();
                    string left = string.Empty;
                    string right = string.Empty;
                    string temp = string.Empty;
                    foreach (TextChange change in changes)
                    {
                        left = text.Substring(0, change.Offset);
                        right = text.Substring(change.Offset + change.AddedLength);
                        temp = text.Substring(change.Offset, change.AddedLength);
                        // These are the bytes left for the inserted text. If left and right
                        // measure 3 and 0, remainLen is 17, and at most the first 17 GB2312 bytes
                        // of temp are kept.
                        long remainLen = 20 - (left.GetBytesLength() + right.GetBytesLength());
                        if (remainLen > 0)
                        {
                            string content = GB2312.GetString(GB2312.GetBytes(temp), 0, (int)remainLen).Trim();
                            // Cutting GB2312 bytes in the middle of a character can decode to a
                            // character not found in temp, so the last decoded character is
                            // dropped.
                            if (temp.IndexOf(content) == -1)
                            {
                                content = content.Substring(0, content.Length - 1);
                            }

                            text = left + content + right;
                            caretIndex = left.Length + content.Length;

                            // 不能截取的情况存在,不能每个change都截取.
                            return;
                        }

                        // With no room left, the inserted text is discarded and the caret goes
                        // back to where the insertion began.
                        caretIndex = left.Length;
                        text = left + right;
                    }

                    long totalLen = 20 - text.GetBytesLength();
                    if (totalLen < 0)
                    {
                        // If the name is still longer than 20 after dropping insertions, the whole
                        // name is cut to its first 20 GB2312 bytes and trimmed.
                        text = GB2312.GetString(GB2312.GetBytes(text), 0, 20).Trim();
                    }
                }
                catch (Exception ex)
                {
                    this.log.Error("", ex);
                }
                finally
                {
                    // This runs after the early return and after a logged error, so the text box
                    // always receives the computed text and caret.
                    this.txtUserName.Text = text;
                    (e.OriginalSource as TextBox).SelectionStart = caretIndex;
                }
            }
        }

        /// <summary>
        /// 编辑用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UpdateUserClick(object sender, RoutedEventArgs e)
        {
            // EditUser on view applies the change before this window closes.
            this.view.EditUser();
            this.Close();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
