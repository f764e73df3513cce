/*
 * Lets the user pick which camera feeds a shared CameraPlayer and adjust its video, through a
 * device combo box, a settings popup and scale and rotate buttons. The host hands over the player
 * with SetCameraControl or InitCameraPlayer; UpdateSource and SetSelectedItem later rebuild the
 * device list, and each rebuild can fire the selection handler that switches the device and starts
 * the preview. The buttons are enabled only while at least one device is listed. A separate tip
 * popup closes itself through a shared timer a few seconds after it opens.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using EventCore;
using log4net;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Windows.Devices.Enumeration;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.AppInteraction.UIControls;
using Com.Zenvelin.AppInteraction;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// ToolSetting.xaml 的交互逻辑
    /// </summary>
    public partial class ToolSetting : UserControl
    {
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One-shot switch: while false, the next device selection only records the device without
        /// starting a preview, and then sets this back to true.
        /// </summary>
        private bool canStartCapture = true;

        public bool CanStartCapture
        {
            get { return canStartCapture; }
            set { canStartCapture = value; }
        }


        /// <summary>
        /// The control argument is optional; without it customControl stays null.
        /// </summary>
        public ToolSetting(AltimeterWhiteBoardControl control = null)
        {
            InitializeComponent();
            if (null != control)
            {
                customControl = control;
            }
        }

        private void ToolSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so Equals is used instead of a cast; the settings popup is
            // closed whenever the window becomes hidden.
            if (false.Equals(e.NewValue))
                Tools_Popup.IsOpen = false;
        }

        /// <summary>
        /// A single timer shared by every tip opening; TimerTick stops it.
        /// </summary>
        DispatcherTimer tipOpenTimer = new DispatcherTimer();

        /// <summary>
        /// 启动关闭气泡的倒计时器
        /// </summary>
        /// <param name="seconds">倒计时的时间，单位为秒</param>
        private void StartCloseTimer(int seconds = 2)
        {
            tipOpenTimer.Interval = TimeSpan.FromSeconds(seconds);
            // The handler is attached on each start and detached in TimerTick, so each start and
            // tick pair leaves no handler attached.
            tipOpenTimer.Tick += TimerTick;
            tipOpenTimer.Start();
        }

        /// <summary>
        /// 关闭气泡，停止计时器，可用于计时结束，或者需要立即关闭气泡时
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            TipPopup.IsOpen = false;
            tipOpenTimer.Stop();
            tipOpenTimer.Tick -= TimerTick;
        }

        /// <summary>
        /// 若无相机，则将按钮设置为不可用状态
        /// </summary>
        /// <param name="flag"></param>
        private void ChangeBtnState(bool flag = true)
        {
            // The device combo box is left enabled so a source can still be chosen.
            btnRotateLeft.IsEnabled = flag;
            btnRotateRight.IsEnabled = flag;
            btnEnlarge.IsEnabled = flag;
            btnReduce.IsEnabled = flag;
            btnNormal.IsEnabled = flag;
            btnDocument.IsEnabled = flag;
        }

        /// <summary>
        /// Expects curCamera to have been set; the device list is fetched again before it is
        /// rebound.
        /// </summary>
        public async Task UpdateSource()
        {
            await curCamera.UpdateWebCarema();
            cbxSource.ItemsSource = curCamera.Devices;
            // An empty list (Count 0) disables the buttons; one device or more enables them.
            if (curCamera.Devices.Count < 1)
            {
                ChangeBtnState(false);
            }
            else
            {
                ChangeBtnState(true);
            }
        }

        CameraPlayer curCamera;
        public void SetCameraControl(CameraPlayer camera)
        {
            curCamera = camera;
        }

        /// <summary>
        /// A null camera clears the list. Otherwise the first device whose name equals the fixed
        /// model string is preselected, and that selection runs CbxSource_SelectionChanged, which
        /// may start the preview.
        /// </summary>
        public async Task InitCameraPlayer(CameraPlayer camera)
        {
            log.Debug("InitCameraPlayer:");
            curCamera = camera;
            if (null != curCamera)
            {
                await curCamera.UpdateWebCarema();
                cbxSource.ItemsSource = curCamera.Devices;
                cbxSource.DisplayMemberPath = "Name";
                cbxSource.SelectedValuePath = "Id";
                for (int i = 0; i < curCamera.Devices.Count; i++)
                {
                    if (curCamera.Devices[i].Name == "RG-IIB-HS1000E")
                    {
                        log.Debug("发现存在高拍仪设备");
                        cbxSource.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                cbxSource.ItemsSource = null;
            }
        }


        /// <summary>
        /// Refreshes the list through curCamera and uses the argument only for its CurrentDeviceID,
        /// so the combo box shows the active device again after the new ItemsSource is bound.
        /// </summary>
        public async Task SetSelectedItem(CameraPlayer camera)
        {
            if (null != curCamera)
            {
                await curCamera.UpdateWebCarema();
                cbxSource.ItemsSource = curCamera.Devices;
                cbxSource.DisplayMemberPath = "Name";
                cbxSource.SelectedValuePath = "Id";
                for (int i = 0; i < curCamera.Devices.Count; i++)
                {
                    if (curCamera.Devices[i].Id == camera.CurrentDeviceID)
                    {
                        log.Debug("更新视频源：SelectedIndex:" + i);
                        cbxSource.SelectedIndex = i;
                        break;
                    }
                    GernerMethod.SendDotModel(DotOperaType.SwitchVideoSource);
                }
            }
        }

        public void LoadVisibleChanged()
        {
            Window.GetWindow(this).IsVisibleChanged += ToolSetting_IsVisibleChanged;
        }

        public void ShowTip()
        {
            TipPopup.IsOpen = true;
        }

        /// <summary>
        /// True while Tools_Popup is open; PopupOpen and PopupClose keep it in step, and
        /// BtnSet_Click reads it to toggle the popup.
        /// </summary>
        bool shouldClosePop = false;

        private void PopupOpen(object sender, EventArgs e)
        {
            shouldClosePop = true;
        }

        private void BtnSetClick(object sender, RoutedEventArgs e)
        {
        }

        private async void CbxSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            log.Debug("CbxSource_SelectionChanged:");
            ComboBox filterCombo = sender as ComboBox;
            if (null == filterCombo) return;
            int filterIndex = filterCombo.SelectedIndex;
            log.Debug("CurrentFilter:" + filterIndex);
            // SelectedIndex is -1 when nothing is selected, for example just after ItemsSource is
            // replaced.
            if (filterIndex == -1) return;
            log.Debug("curCamera.CurrentDevice :" + curCamera.CurrentDevice);
            // The capture is restarted only if nothing is playing or a different device was
            // chosen, so selecting the device that is already playing does nothing.
            if (!curCamera.IsPlaying || curCamera.CurrentDevice != filterIndex)
            {
                log.Debug("设置curCamera.CurrentDevice为" + filterIndex);
                curCamera.CurrentDevice = filterIndex;
                if (!CanStartCapture)
                {
                    log.Debug("设置成不启动取景，不进行播放");
                    CanStartCapture = true;
                }
                else {
                    // A visible Photo means a still image is being shown, so the preview is not
                    // started over it.
                    if (curCamera.Photo.Visibility == Visibility.Visible)
                    {
                        log.Debug("当前在图片显示模式，不进行播放");
                    }
                    else {
                        await curCamera.StartCapturePreviewAsync(true, true, false);
                        GernerMethod.SendDotModel(DotOperaType.SwitchVideoSource);
                    }
                }
                
            }
        }


        private void BtnClosePopup(object sender, RoutedEventArgs e)
        {
            Tools_Popup.IsOpen = false;
        }

        /// <summary>
        /// 缩放视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnScalClick(object sender, RoutedEventArgs e)
        {
            int value = 0;
            int.TryParse((sender as Button).Tag?.ToString() ?? "", out value);
            // A negative Tag enlarges: Tag "-1" gives +0.1 on both axes; any other value,
            // including a missing or unparsable Tag that leaves value at 0, gives -0.1.
            double dValue = value < 0 ? .1 : -.1;
            curCamera.Scal(dValue, dValue, true);
        }

        /// <summary>
        /// 旋转视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRoateClick(object sender, RoutedEventArgs e)
        {
            int value = 0;
            int.TryParse((sender as Button).Tag?.ToString() ?? "", out value);
            // A positive Tag turns by -90 degrees; zero, negative or missing gives +90.
            double dValue = value > 0 ? -90 : 90;
            curCamera.RoateAngle(dValue, true);
        }

        private void PopupClose(object sender, EventArgs e)
        {
            shouldClosePop = false;
        }

        AltimeterWhiteBoardControl customControl;

        private async void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            // Opens the popup when it is closed and closes it when it is open, then reselects the
            // active device in the refreshed list.
            Tools_Popup.IsOpen = !shouldClosePop;
            await SetSelectedItem(curCamera);
        }

        private void PopTipOpened(object sender, EventArgs e)
        {
            StartCloseTimer();
        }
    }
}
