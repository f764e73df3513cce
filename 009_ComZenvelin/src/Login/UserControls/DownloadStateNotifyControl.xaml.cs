/*
 * A single shared popup that shows which file is downloading and from where, placed in the
 * bottom-right corner of the work area, with a cancel button that closes it and raises
 * CancelHandler. ShowPop and ClosePop run their work on the popup's dispatcher, so they can be
 * called from any thread. hasShowed makes a second ShowPop do nothing until ClosePop clears it,
 * and IsCancel blocks showing entirely. OnOpened positions the popup and shortens long file names
 * once the popup has been laid out.
 */
using Com.Zenvelin.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Com.Zenvelin.Login.UserControls
{

    /// <summary>
    /// DownloadStateNotifyControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadStateNotifyControl : Popup
    {
        /// <summary>
        /// Created lazily by Instacne through the application dispatcher, so the popup is built on
        /// the UI thread even when first requested from a worker thread.
        /// </summary>
        private static DownloadStateNotifyControl instance = null;
        public bool IsCancel { get; set; }
        private string fileName = "";

        //窗体是否已经显示过
        private bool hasShowed = false;

        public static DownloadStateNotifyControl Instacne
        {
            get
            {
                if (instance == null)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        instance = new DownloadStateNotifyControl();
                    }));

                }
                return instance;
            }
        }

        /// <summary>
        /// 下载文件ID
        /// </summary>
        public long CurDownFileID = 0;

        public DownloadStateNotifyControl()
        {
            InitializeComponent();
        }

        private void SetPosition()
        {
            DependencyObject popupRoot;
            // The popup root's rendered size gives the offsets, e.g. a 1920x1040 work area and a
            // 360x120 popup give HorizontalOffset 1548 and VerticalOffset 908, a 12-pixel margin
            // from the right and bottom.
            if (grdContent.TryFindPopupRoot(out popupRoot))
            {
                FrameworkElement popup = popupRoot as FrameworkElement;
                //获取屏幕大小
                double screenWidth = SystemParameters.WorkArea.Width;
                double screenHeight = SystemParameters.WorkArea.Height;
                //将位置绑定为计算出来的值
                this.HorizontalOffset = screenWidth - popup.ActualWidth - 12;
                this.VerticalOffset = screenHeight - popup.ActualHeight - 12;


            }

        }

        /// <summary>
        /// 显示弹窗
        /// </summary>
        public void ShowPop(int type, string fileName, long pptFileID)
        {
            //说明弹窗已经显示过了，不再重复显示
            if (hasShowed)
            {
                return;
            }
            // While IsCancel is set, no call can show the popup.
            if (IsCancel)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                // Type 0 picks the cloud text and any other value picks the other text; a missing
                // resource gives an empty string.
                this.txtDownload.Text = type == 0 ? SR.GetValue("Login.DownloadingFromCloud")?.ToString() ?? "" : SR.GetValue("Login.DownloadingFromTCP")?.ToString() ?? "";
                this.txtFileName.Text = fileName;
                // The full name is kept so OnOpened can shorten it even after txtFileName.Text has
                // been replaced.
                this.fileName = fileName;
                this.IsOpen = true;
                hasShowed = true;
                CurDownFileID = pptFileID;
            });
        }

        /// <summary>
        /// 关闭弹窗
        /// </summary>
        public void ClosePop()
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Any exception while hiding is swallowed, so ClosePop never throws to its
                    // caller.
                    this.IsOpen = false;
                    hasShowed = false;
                }
                catch (Exception)
                {


                }
            });
        }

        /// <summary>
        /// 点击取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancle(object sender, RoutedEventArgs e)
        {
            // The popup is closed before subscribers run; with no subscriber, only the close
            // happens.
            ClosePop();
            if (this.CancelHandler != null)
            {
                this.CancelHandler.Invoke();
            }
        }

        /// <summary>
        /// 取消下载事件
        /// </summary>
        public event Action CancelHandler;

        #region 重写

        protected override void OnOpened(EventArgs e)
        {
            // Positioning happens here because the popup root's ActualWidth and ActualHeight are
            // only meaningful once it is open.
            SetPosition();
            // Example: a 40-character name shown wider than 320 becomes its first 20 characters,
            // "...", and its last 8, 31 characters in all.
            if (this.txtFileName.ActualWidth > 320 && fileName.Length > 20)
            {
                string displayName = fileName.Substring(0, 20) + "..." + fileName.Substring(fileName.Length - 8);
                this.txtFileName.Text = displayName;
            }
            base.OnOpened(e);
        }


        #endregion

        private void BtnClose(object sender, RoutedEventArgs e)
        {
            // Hides the popup without raising CancelHandler, unlike the cancel button.
            this.IsOpen = false;
        }


    }
}
