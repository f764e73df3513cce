/*
 * Shows a modal message window with text, an image and a single button. The window can be reused
 * from any thread: each public entry point checks whether it is on the target window's dispatcher
 * thread and re-enters through a dispatcher when it is not. CreateMessageBox fills in the text,
 * image and hidden spinner before ShowDialog. UpdateMsg changes the content while the box is open,
 * and Close(myBox) dismisses it from outside.
 */
using Com.Zenvelin.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Screen = System.Windows.Forms.Screen;

namespace Com.Zenvelin.MateAddin.Windows
{
    public partial class MyMessageBox : Window
    {
        private MessageBoxResult dlgResult;
        /// <summary>
        /// Set only by the owner overload of Show and applied in Window_Loaded, so the owner takes
        /// effect once the window loads.
        /// </summary>
        private IntPtr pHandel = IntPtr.Zero;
        public MyMessageBox()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtil.SetOwnerHandle(this, pHandel);
        }
        /// <summary>
        /// 创建并显示自定义的MessageBox
        /// </summary>
        public MessageBoxResult Show(string strMsg, string strMsg2 = "", System.Drawing.Bitmap bIcon = null, MyMessageBox myBox = null, bool isShowBtn = true)
        {
            // From a foreign thread, the call re-runs synchronously through
            // Application.Current.Dispatcher and returns the result captured there.
            if(myBox.Dispatcher.Thread != Thread.CurrentThread)
            {
                MessageBoxResult messageBoxResult = MessageBoxResult.None;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    messageBoxResult = this.Show(strMsg, strMsg2, bIcon, myBox, isShowBtn);
                }));
                return messageBoxResult;
            }
            CreateMessageBox(strMsg, bIcon, myBox); myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!isShowBtn)
            {
                myBox.btnCancel.Visibility = Visibility.Collapsed;
            }
            // ShowDialog returns false when the window closes without DialogResult being set,
            // which is how BtnCancel_Click closes it, so that path returns the stored dlgResult.
            bool? bln = myBox.ShowDialog();
            if (!(bool)bln)
            {
                return myBox.dlgResult;
            }
            return MessageBoxResult.None;
        }
        
        public MessageBoxResult Show(IntPtr owner, string strMsg, string strMsg2 = "", System.Drawing.Bitmap bIcon = null, MyMessageBox myBox = null, bool isShowBtn = true)
        {
            // The owner handle is stored before any thread switch, so the re-entered call and
            // Window_Loaded see it.
            pHandel = owner;
            if (myBox.Dispatcher.Thread != Thread.CurrentThread)
            {
                MessageBoxResult messageBoxResult = MessageBoxResult.None;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    messageBoxResult = this.Show(owner, strMsg, strMsg2, bIcon, myBox, isShowBtn);
                }));
                return messageBoxResult;
            }
            CreateMessageBox(strMsg, bIcon, myBox);
            // CreateMessageBox sets Topmost to true, and this overload clears it again.
            myBox.Topmost = false; 
            myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!isShowBtn)
            {
                myBox.btnCancel.Visibility = Visibility.Collapsed;
            }
            bool? bln = myBox.ShowDialog();
            if (!(bool)bln)
            {
                return myBox.dlgResult;
            }
            return MessageBoxResult.None;
        }
        public void Close(MyMessageBox myBox)
        {
            try
            {
                // Closes this window, going through myBox's dispatcher when called from another
                // thread; any exception is swallowed.
                if (myBox.Dispatcher.Thread != Thread.CurrentThread)
                {
                    myBox.Dispatcher.Invoke(new Action(() => { this.Close(); })); return;
                }
                this.Close();
            }
            catch
            {

            }
        }
        public void UpdateMsg(MyMessageBox myBox, string msg, System.Drawing.Bitmap img,bool isProgress=false)
        {
            try
            {
                if (myBox.Dispatcher.Thread != Thread.CurrentThread)
                {
                    myBox.Dispatcher.Invoke(new Action(() =>
                    {
                        myBox.lb_msg.Text = msg;
                        // With isProgress the spinner replaces the image; otherwise the image
                        // shows the new bitmap.
                        if (isProgress)
                        {
                            myBox.Progress.Visibility = Visibility.Visible;
                            myBox.image.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // Hidden keeps the spinner's space in the layout. The image is shown
                            // again with its replaced source.
                            myBox.Progress.Visibility = Visibility.Hidden;
                            myBox.image.Visibility = Visibility.Visible;
                            myBox.image.Source = ImageUtil.BitmapToBitmapImage(img);
                        }
                    }));
                    return;
                }
                myBox.lb_msg.Text = msg;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 确定按钮单击事件
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Records OK as the result before closing, which Show then returns.
            this.dlgResult = MessageBoxResult.OK;
            this.Close();
        }
        /// <summary>
        /// 创建MessageBox
        /// </summary>
        private static MyMessageBox CreateMessageBox(string strMsg, System.Drawing.Bitmap bimg, MyMessageBox myBox)
        {
            // The spinner starts collapsed and the box is made topmost. A failure while setting
            // the content is swallowed, so the box is still returned and shown.
            try
            {
                myBox.Progress.Visibility = Visibility.Collapsed;
                myBox.lb_msg.Text = strMsg;
                myBox.Topmost =  true;
                myBox.image.Source = ImageUtil.BitmapToBitmapImage(bimg);
                return myBox;
            }
            catch
            {
                return myBox;
            }
        }
    }
}
