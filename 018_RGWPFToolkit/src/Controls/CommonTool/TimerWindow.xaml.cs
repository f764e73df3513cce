/*
 * A single countdown/count-up timer window with three layouts per mode (normal, mini, full
 * screen), chosen by assigning TimerWinState. The setter swaps panel visibility and resizes or
 * moves the window. It relies on the old state still being stored while it runs, because the
 * sizing helpers read it. Button handlers start, pause and reset the three linked TimeMeter
 * controls of a mode together. A one-second DispatcherTimer shrinks the window to mini after five
 * idle seconds while timing. Short clicks restore it to normal. On close, event handlers are
 * detached and the shared Instance is cleared so the next read builds a new window.
 */
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// Interaction logic for TimerWindow.xaml
    /// </summary>
    public partial class TimerWindow : Window
    {
        /// <summary>
        /// Full length of the current countdown in seconds, used as the 100 % base for the progress
        /// bars; it starts at 1 and is overwritten on every start.
        /// </summary>
        private int downSecond = 1;
        private DispatcherTimer timer;
        /// <summary>
        /// True once the countdown has reached its last ten seconds and the bars are painted red;
        /// lets SyncDownTime restore the normal colour only once when the count rises above ten
        /// again.
        /// </summary>
        private bool isInTen = false;
        /// <summary>
        /// Set while either mode is running; Timer_Tick only auto-shrinks the window when this is
        /// true.
        /// </summary>
        private bool isTimeRun = false;
        /// <summary>
        /// Blocks auto-shrinking while the left button is held, including during DragMove.
        /// </summary>
        private bool isMouseDown = false;
        /// <summary>
        /// Time of the last user action; Timer_Tick waits until five seconds have passed since it.
        /// </summary>
        private DateTime opTime = DateTime.Now;
        /// <summary>
        /// Cleared in full-screen layouts and while a selector panel is pressed, so a press there
        /// does not start DragMove.
        /// </summary>
        private bool isAllowDrag = true;
        /// <summary>
        /// Press time of the left button; the release handler compares against it to tell a click
        /// from a drag.
        /// </summary>
        private DateTime clickTime = DateTime.Now;
        private TimerWindowState timerWindowState = TimerWindowState.DownNormal;
        /// <summary>
        /// Window size and position of the normal layout, used to size the mini layout and to
        /// restore the normal one. Height and width are captured in the constructor; left and top
        /// are saved by the sizing helpers.
        /// </summary>
        double normalHeight = 0;
        double normalWidth = 0;
        double normalLeft = 0;
        double normalTop = 0;
        int screenCount=1;

        /// <summary>
        /// Assigning a state changes the layout. Moving between normal and mini keeps the timer
        /// visually in place, and full screen covers the primary screen. Any pair of states with no
        /// branch, such as DownNormal to DownNormal, only stores the new value.
        /// </summary>
        public TimerWindowState TimerWinState
        {
            get { return timerWindowState; }
            set 
            {
                switch (value) 
                {
                    case TimerWindowState.DownNormal:
                        if (timerWindowState == TimerWindowState.DownMin) 
                        {
                            normalWindow.Visibility = Visibility.Visible;
                            InitMiniNormal();
                            miniWindow.Visibility = Visibility.Collapsed;
                        }
                        else if (timerWindowState == TimerWindowState.DownMax)
                        {
                            maxDownWindow.Visibility = Visibility.Collapsed;
                            InitNormal();
                            normalWindow.Visibility = Visibility.Visible;
                        }
                        break;
                    case TimerWindowState.UpNormal:
                        if (timerWindowState == TimerWindowState.UpMin)
                        {
                            miniUpWindow.Visibility = Visibility.Collapsed;
                            InitMiniNormal();
                            normalWindow.Visibility = Visibility.Visible;
                        }
                        else if (timerWindowState == TimerWindowState.UpMax)
                        {
                            maxUpWindow.Visibility = Visibility.Collapsed;
                            InitNormal();
                            normalWindow.Visibility = Visibility.Visible;
                        }
                        break;
                    case TimerWindowState.DownMax:
                        normalWindow.Visibility = Visibility.Collapsed;
                        InitMaximized();
                        maxDownWindow.Visibility = Visibility.Visible;
                        break;
                    case TimerWindowState.DownMin:
                        normalWindow.Visibility = Visibility.Collapsed;
                        InitMinized();
                        miniWindow.Visibility = Visibility.Visible;
                        break;
                    case TimerWindowState.UpMax:
                        normalWindow.Visibility = Visibility.Collapsed;
                        InitMaximized();
                        maxUpWindow.Visibility = Visibility.Visible;
                        break;
                    case TimerWindowState.UpMin:
                        normalWindow.Visibility = Visibility.Collapsed;
                        InitMinized();
                        miniUpWindow.Visibility = Visibility.Visible;
                        break;
                }
                // Must run after the switch: InitMinized and InitMiniNormal pick their offsets
                // from the previous state still held here.
                timerWindowState = value;
            }
        }

        /// <summary>
        /// Saves the current position so InitNormal can put the window back, fills the primary
        /// screen from (0,0), and turns dragging off.
        /// </summary>
        private void InitMaximized()
        {
            normalLeft = this.Left;
            normalTop = this.Top;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            this.Height = screenHeight;
            this.Width = screenWidth;
            this.Left = 0;
            this.Top = 0;
            isAllowDrag = false;
        }
        /// <summary>
        /// Shrinks the window around the timer part of the normal layout. The size and offset are
        /// ratios of the normal size. With a 640×450 normal window in DownNormal, the result is
        /// 280×166, moved 180 right and 142 down. From UpNormal it is 410×160, moved 115 right and
        /// 145 down. From any other state, only the position is saved.
        /// </summary>
        private void InitMinized()
        {
            normalLeft = this.Left;
            normalTop = this.Top;
            if (timerWindowState == TimerWindowState.DownNormal)
            {
                this.Height = (166 * normalHeight / 450);
                this.Width = (280 * normalWidth / 640);
                this.Left = normalLeft + (360 * normalWidth / 1280);
                this.Top = normalTop + (284 * normalHeight / 900);
            }
            if (timerWindowState == TimerWindowState.UpNormal)
            {
                this.Height = (160 * normalHeight / 450);
                this.Width = (410 * normalWidth / 640);
                this.Left = normalLeft + (230 * normalWidth / 1280);
                this.Top = normalTop + (290 * normalHeight / 900);
            } 
        }
        /// <summary>
        /// The inverse of InitMinized. It restores the normal size and subtracts the same offsets
        /// from the mini position, so an undragged window returns exactly to where it was shrunk.
        /// If the mini window was dragged, the normal window moves by the same amount.
        /// </summary>
        private void InitMiniNormal()
        {
            normalLeft = this.Left;
            normalTop = this.Top;
            this.Height = normalHeight;
            this.Width = normalWidth;
            if (timerWindowState == TimerWindowState.DownMin)
            {
               this.Left = normalLeft - (360 * normalWidth / 1280);
               this.Top = normalTop - (284 * normalHeight / 900);
            }
            if (timerWindowState == TimerWindowState.UpMin)
            {
                this.Left = normalLeft - (230 * normalWidth / 1280);
                this.Top = normalTop - (290 * normalHeight / 900);
            }
        }
        /// <summary>
        /// Undoes InitMaximized with the position it saved, and turns dragging back on.
        /// </summary>
        private void InitNormal()
        {
            this.Height = normalHeight;
            this.Width = normalWidth;
            this.Left = normalLeft;
            this.Top = normalTop;
            isAllowDrag = true;
        }
        private static readonly object lockObj = new object();
        private static TimerWindow instance = null;
 
        /// <summary>
        /// Creates the window lazily under a lock. UnInit sets instance back to null when the
        /// window closes, so the next read makes a fresh window instead of returning a closed one.
        /// </summary>
        public static TimerWindow Instance
        {
            get
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new TimerWindow();
                    }
                }
                return instance;
            }
        }

        public List<string> TimerSource { get; set; }
        public TimerWindow()
        {
            InitializeComponent();
            Init();
            DpiUtil.UpdateWindowSize(this);
             // The normal size is read only after Init and DpiUtil.UpdateWindowSize have run. So
             // while Init sets DownNormal, these fields are still 0, and that assignment changes
             // no layout because the state already equals DownNormal.
             normalHeight = this.Height;
             normalWidth = this.Width;
             this.Closed += new EventHandler(Timer_Closed);
        }
        /// <summary>
        /// 倒计时同步事件处理函数
        /// </summary>
        /// <param name="countSeconds">倒计时秒数</param>
        private void SyncDownTime(int countSeconds)
        {
            //当前进度条的值
            double proValue = (100 * (double)countSeconds) / ((double)downSecond);
            //普通界面下倒计时进度条
            this.downingPro.Value = proValue;

            //小界面下倒计时进度条
            this.miniPro.Value = proValue;
            // Two mini bars share the value, and only one is visible. (100 - proValue) / 100 * 270
            // exceeds 4 while proValue is below about 98.5. At 98 it gives 5.4, so miniPro shows;
            // at 99 it gives 2.7, so miniPro2 shows. Each swap checks the current visibility, so
            // it happens only when the side changes.
            this.miniPro2.Value = proValue;
            if ((100-proValue)/100*270 > 4.0&&this.miniPro.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.miniPro2.Visibility = System.Windows.Visibility.Collapsed;
                this.miniPro.Visibility = System.Windows.Visibility.Visible;
            }
            if ((100 - proValue) / 100 * 270 <= 4.0 && this.miniPro2.Visibility == System.Windows.Visibility.Collapsed) 
            {
                this.miniPro.Visibility = System.Windows.Visibility.Collapsed;
                this.miniPro2.Visibility = System.Windows.Visibility.Visible;
            }
            //最大界面下倒计时进度条
            this.maxDowningPro.Value = proValue;
            //倒计时距离结束只有10秒的处理，进度条的颜色发生变化并且播放最后10秒的倒计时提示音
            if(countSeconds > 10 && isInTen){
                // Only runs when the count is above ten after the red phase, for example after
                // restarting with a longer time. It puts the brand colour back on all three bars
                // once.
                isInTen = false;
                this.downingPro.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Brand.Main"].ToString()));
                this.miniPro.Background = this.downingPro.Background;
                this.maxDowningPro.Background = this.downingPro.Background;
            }
            // An exact match on 10 switches the bars to red and plays the ten-second warning once.
            // A countdown started below ten never passes 10, so btnDownStart paints it red up
            // front.
            if (countSeconds == 10) {
                isInTen = true;
                this.downingPro.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Rainbow.Red"].ToString()));
                this.miniPro.Background = this.downingPro.Background;
                this.maxDowningPro.Background = this.downingPro.Background;
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(Properties.Resources.timer_down_ten))
                {
                    player.Load();
                    player.Play();
                }
            }
            // At zero, pausing is disabled, the finish sound plays and the full-screen bar loses
            // its border. Any later non-zero count enables the pause button again.
            if (countSeconds == 0)
            {
                this.btnDowningPause.IsEnabled = false;
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(Properties.Resources.timer_down_over))
                {
                    player.Load();
                    player.Play();
                }
                //倒计时结束隐藏进度条边框
                this.maxDowningPro.BorderStroke = new SolidColorBrush(Colors.Transparent);                    
            }
            else {
                if (!this.btnDowningPause.IsEnabled) {
                    this.btnDowningPause.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// 倒计时操作面板同步选项处理事件
        /// </summary>
        /// <param name="index">同步当前值</param>
        private void SyncCurrentIndex(int index)
        {
            //选择的时间是零的时候时间开始按钮无效
            if (minuteSelector.CurrentIndex == 0 && secondSelector.CurrentIndex == 0)
            {
                // The index argument is ignored. Both selectors are read directly, and only 00:00
                // disables Start.
                this.btnDownStart.IsEnabled = false;
            }
            else {
                if (!this.btnDownStart.IsEnabled) {
                    this.btnDownStart.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// 初始化相关控件
        /// </summary>
        private void Init()
        {
            //当前操作系统是win7的时候，调整计时器的位置
            System.Version osVersion = Environment.OSVersion.Version;
            // Major 6, minor 1 is the version Windows reports for Windows 7.
            if (osVersion.Major == 6 && osVersion.Minor == 1)
            {
                upTimer.Margin = new Thickness(2, 85, 0, 0);
            }

            //初始化计时器界面显示
            TimerWinState = TimerWindowState.DownNormal;
            //初始化计时器操作面板的数据源
            TimerSource = new List<string>();
            // Entries are "0" to "59", so a selector's CurrentIndex equals the number it shows.
            // btnDownStart depends on this when it turns indexes into seconds.
            for (int i = 0; i < 60; i++) {
                TimerSource.Add(i.ToString());
            }
            //倒计时操作面板的数据源设置
            minuteSelector.Items = TimerSource;
            // These handlers are removed again in UnInit. The removal works because delegate
            // equality matches the same method on the same instance.
            minuteSelector.SyncCurrentIndexEvent += new RollSelector.SyncCurrentIndex(SyncCurrentIndex);
            secondSelector.Items = TimerSource;
            secondSelector.SyncCurrentIndexEvent += new RollSelector.SyncCurrentIndex(SyncCurrentIndex);

            //计时器同步倒计时事件初始化
            downTimer.SyncTimeEvent += new TimeMeter.SyncTime(SyncDownTime);

            //定时器初始化，每隔1秒检查一次，计时中且超过5秒未操作则让界面变小
            timer = new DispatcherTimer();
            // The timer runs for the whole life of the window and is stopped only in UnInit.
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
            // Counted once here, so screens attached or removed later do not change the
            // auto-shrink bounds check.
            screenCount = System.Windows.Forms.Screen.AllScreens.Count(); 
        }

        /// <summary>
        /// Shrinks a running timer to its mini layout. It waits until the mouse is up, at least
        /// five seconds have passed since opTime, and the window is in a normal layout.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.isMouseDown) {
                return;
            }
            //判断上次操作计时器是否在5秒之内
            if ((DateTime.Now - opTime).TotalSeconds < 5) {
                return;
            }
            if (this.TimerWinState == TimerWindowState.DownNormal || this.timerWindowState == TimerWindowState.UpNormal)
            {
                if (isTimeRun)
                {
                    // With one screen, the window is not shrunk when it hangs too far off the
                    // primary screen. Multi-screen setups skip these checks.
                    if (screenCount < 2)
                    {
                        double screenWidth = SystemParameters.PrimaryScreenWidth;
                        double screenHeight = SystemParameters.PrimaryScreenHeight;
                        double mouse_height = this.Height;
                        double mouse_width = this.Width;
                        double mouse_top = this.Top;
                        double mouse_left = this.Left;
                        // For a window 450 high, this returns when top is more than screenHeight −
                        // 162.
                        if ((screenHeight - mouse_top) / mouse_height < 0.36)
                        {
                            return;
                        }
                        // For a window 640 wide, this returns when left is less than −440.
                        if ((mouse_left / mouse_width) < -0.6875)
                        {
                            return;
                        }
                        // For a window 640 wide, this returns when left is more than screenWidth −
                        // 200.
                        if (((screenWidth - mouse_left) / mouse_width) < (1 - 0.6875))
                        {
                            return;
                        }
                    }
                    // These are two separate checks, but after the first assignment the state is
                    // DownMin, so at most one of them changes the layout.
                    if (this.TimerWinState == TimerWindowState.DownNormal) 
                    {
                        this.TimerWinState = TimerWindowState.DownMin;
                    }                    
                    if (this.TimerWinState == TimerWindowState.UpNormal) {
                        this.TimerWinState = TimerWindowState.UpMin;
                    }
                }
            }
        }
        /// <summary>
        /// Detaches the handlers added in Init, stops all six timer controls and the idle timer,
        /// and clears the shared instance.
        /// </summary>
        private void UnInit() {

            //取消倒计时操作面板的同步事件
            this.minuteSelector.SyncCurrentIndexEvent -= new RollSelector.SyncCurrentIndex(SyncCurrentIndex);
            this.secondSelector.SyncCurrentIndexEvent -= new RollSelector.SyncCurrentIndex(SyncCurrentIndex);

            //取消计时器同步倒计时事件
            this.downTimer.SyncTimeEvent -= new TimeMeter.SyncTime(SyncDownTime);

            instance = null;
            downTimer.IsStart = false;
            maxDownTimer.IsStart = false;
            upTimer.IsStart = false;
            maxUpTimer.IsStart = false;
            miniTimer.IsStart = false;
            miniUpTimer.IsStart = false;
            timer.Stop();
        }

        private void Timer_Closed(object sender, EventArgs e) {
            UnInit();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 自定义倒计时界面上点击“返回”按钮事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            mainView.Visibility = Visibility.Visible;
            moreView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 倒计时界面各个操作按钮事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSmart_Click(object sender, RoutedEventArgs e)
        {
            // The button text chooses a preset. "30" means 30 seconds; "1", "2", "3" and "5" mean
            // minutes, so "2" becomes 120. All three countdown controls get the same value so the
            // layouts stay in step.
            string temp = (sender as Button).Content.ToString();
            switch (temp)
            {
                case "30":
                    this.downSecond = 30;
                    this.downTimer.CountSecond = 30;
                    this.miniTimer.CountSecond = 30;
                    this.maxDownTimer.CountSecond = 30;
                    break;
                case "1":
                    this.downSecond = 60;
                    this.downTimer.CountSecond = 60;
                    this.miniTimer.CountSecond = 60;
                    this.maxDownTimer.CountSecond = 60;
                    break;
                case "2":
                    this.downSecond = 120;
                    this.downTimer.CountSecond = 120;
                    this.miniTimer.CountSecond = 120;
                    this.maxDownTimer.CountSecond = 120;
                    break;
                case "3":
                    this.downSecond = 180;
                    this.downTimer.CountSecond = 180;
                    this.miniTimer.CountSecond = 180;
                    this.maxDownTimer.CountSecond = 180;
                    break;
                case "5":
                    this.downSecond = 300;
                    this.downTimer.CountSecond = 300;
                    this.miniTimer.CountSecond = 300;
                    this.maxDownTimer.CountSecond = 300;
                    break;
            }
            // A preset starts the countdown at once in the normal layout. Any other button text
            // opens the custom panel instead, with the selectors set to 5:00.
            if (temp == "30" || temp == "1" || temp == "2" || temp == "3" || temp == "5") {
                this.maxDowningPro.BorderStroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Border.02"].ToString()));
                this.downTimer.IsStart = true;
                this.miniTimer.IsStart = true;
                this.maxDownTimer.IsStart = true;
                isTimeRun = true;
                this.TimerWinState = TimerWindowState.DownNormal;
                timeGrid.Visibility = Visibility.Collapsed;
                downTime.Visibility = Visibility.Visible;
                btnDowningPause.Visibility = Visibility.Visible;
                btnDowningStart.Visibility = Visibility.Collapsed;
                opTime = DateTime.Now;
            }
            else {
                mainView.Visibility = Visibility.Collapsed;
                moreView.Visibility = Visibility.Visible;
                this.minuteSelector.CurrentIndex = 5;
                this.secondSelector.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// 倒计时界面操作事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownStart_Click(object sender, RoutedEventArgs e)
        {
            #region "倒计时小于10秒条件处理，进度条的颜色发生变化"
            // Selector indexes equal their values, so 2 and 30 give 150 seconds.
            this.downSecond = minuteSelector.CurrentIndex * 60 + secondSelector.CurrentIndex;//计算倒计时设置的时间长度数据
            this.downTimer.CountSecond = this.downSecond;//设置“倒计时设置的时间长度数据”
            // A start below ten seconds never triggers SyncDownTime's count == 10 case. So the red
            // colour and isInTen are set here, and a later longer run can switch back to the
            // normal colour.
            if (this.downSecond < 10)
            {
                isInTen = true;
                this.downingPro.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Rainbow.Red"].ToString()));
                this.miniPro.Background = this.downingPro.Background;
                this.maxDowningPro.Background = this.downingPro.Background;
             }
                #endregion
            // Puts back the full-screen bar border that SyncDownTime hides at zero.
            this.maxDowningPro.BorderStroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Border.02"].ToString()));
            this.downTimer.IsStart = true;
            this.miniTimer.CountSecond = this.downSecond;
            this.miniTimer.IsStart = true;
            this.maxDownTimer.CountSecond = this.downSecond;
            this.maxDownTimer.IsStart = true;
            isTimeRun = true;
            this.TimerWinState = TimerWindowState.DownNormal;
            timeGrid.Visibility = Visibility.Collapsed;
            downTime.Visibility = Visibility.Visible;
            btnDowningPause.Visibility = Visibility.Visible;
            btnDowningStart.Visibility = Visibility.Collapsed;
            opTime = DateTime.Now;
        }

        /// <summary>
        /// Resumes from the paused count without resetting CountSecond, and restarts the
        /// five-second idle wait.
        /// </summary>
        private void btnDowningStart_Click(object sender, RoutedEventArgs e)
        {
            btnDowningPause.Visibility = Visibility.Visible;
            btnDowningStart.Visibility = Visibility.Collapsed;
            this.downTimer.IsStart = true;
            this.miniTimer.IsStart = true;
            this.maxDownTimer.IsStart = true;
            isTimeRun = true;
            opTime = DateTime.Now;
        }

        /// <summary>
        /// Pausing leaves opTime alone; with isTimeRun false the window does not auto-shrink
        /// anyway.
        /// </summary>
        private void btnDowningPause_Click(object sender, RoutedEventArgs e)
        {
            this.downTimer.IsStart = false;
            this.miniTimer.IsStart = false;
            this.maxDownTimer.IsStart = false;
            isTimeRun = false;
            btnDowningPause.Visibility = Visibility.Collapsed;
            btnDowningStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops the countdown and shows the start grid again. The counts are kept but overwritten
        /// by the next start.
        /// </summary>
        private void btnDowningRest_Click(object sender, RoutedEventArgs e)
        {
            this.downTimer.IsStart = false;
            this.miniTimer.IsStart = false;
            this.maxDownTimer.IsStart = false;
            isTimeRun = false;
            timeGrid.Visibility = Visibility.Visible;
            downTime.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 主界面计时器计时按钮点击事件处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpStart_Click(object sender, RoutedEventArgs e)
        {
            // The count-up always starts from zero on all three linked controls.
            this.upTimer.CountSecond = 0;
            this.upTimer.IsStart = true;
            this.miniUpTimer.CountSecond = 0;
            this.miniUpTimer.IsStart = true;
            this.maxUpTimer.CountSecond = 0;
            this.maxUpTimer.IsStart = true;
            isTimeRun = true;
            timeGrid.Visibility = Visibility.Collapsed;
            upTime.Visibility = Visibility.Visible;
            btnUpingPause.Visibility = Visibility.Visible;
            btnUpingStart.Visibility = Visibility.Collapsed;
            opTime = DateTime.Now;
            // Changing the state last means the normal layout is already shown. From DownNormal
            // the setter has no matching branch and only records UpNormal.
            TimerWinState = TimerWindowState.UpNormal;
        }

        private void btnUpingPause_Click(object sender, RoutedEventArgs e)
        {
            this.upTimer.IsStart = false;
            this.miniUpTimer.IsStart = false;
            this.maxUpTimer.IsStart = false;
            isTimeRun = false;
            btnUpingPause.Visibility = Visibility.Collapsed;
            btnUpingStart.Visibility = Visibility.Visible;
        }

        private void btnUpingStart_Click(object sender, RoutedEventArgs e)
        {
            btnUpingPause.Visibility = Visibility.Visible;
            btnUpingStart.Visibility = Visibility.Collapsed;
            this.upTimer.IsStart = true;
            this.miniUpTimer.IsStart = true;
            this.maxUpTimer.IsStart = true;
            isTimeRun = true;
            opTime = DateTime.Now;
        }

        private void btnUpingRest_Click(object sender, RoutedEventArgs e)
        {
            this.upTimer.IsStart = false;
            this.miniUpTimer.IsStart = false;
            this.maxUpTimer.IsStart = false;
            isTimeRun = false;
            timeGrid.Visibility = Visibility.Visible;
            upTime.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Any press marks the window busy for Timer_Tick. When dragging is allowed, DragMove
        /// blocks until release.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = true;
            clickTime = DateTime.Now;
            if (isAllowDrag)
            {
                this.DragMove();
                // DragMove returns on the release and swallows its MouseLeftButtonUp.
                Window_MouseLeftButtonUp(sender, e);
            }                
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every release counts as user activity and re-enables dragging, except in full-screen
            // layouts.
            TimeSpan span = DateTime.Now - clickTime;
            opTime = DateTime.Now;
            isMouseDown = false;
            if (TimerWinState != TimerWindowState.UpMax && TimerWinState != TimerWindowState.DownMax) 
            {
                isAllowDrag = true;
            }
            // A press longer than 200 ms counts as a drag and changes nothing. A shorter one is a
            // click and returns a mini or full-screen layout to its mode's normal layout.
            if (span.TotalMilliseconds > 200) 
            {
                return;
            }
            // After the first check the state is DownNormal, so the second check cannot also
            // match.
            if (TimerWinState == TimerWindowState.DownMin || TimerWinState == TimerWindowState.DownMax)
            {
                TimerWinState = TimerWindowState.DownNormal;
            }
            if (TimerWinState == TimerWindowState.UpMin || TimerWinState == TimerWindowState.UpMax)
            {
                TimerWinState = TimerWindowState.UpNormal;
            }
        }

        /// <summary>
        /// The setter collapses the normal panel and fills the screen from any state.
        /// </summary>
        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            TimerWinState = TimerWindowState.DownMax;
        }

        private void btnUpFullScreen_Click(object sender, RoutedEventArgs e)
        {
            TimerWinState = TimerWindowState.UpMax;
        }

        /// <summary>
        /// These press and release pairs turn dragging off while a selector is being used, so the
        /// window does not move under it. MouseLeftButtonUp turns dragging back on.
        /// </summary>
        private void MinutePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = false;
        }

        private void MinutePanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = true;
        }

        private void SecondPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = false;
        }

        private void SecondPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = true;
        }
    }
}
