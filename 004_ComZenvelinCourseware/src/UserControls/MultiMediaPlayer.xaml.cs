using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Courseware.UserControls
{
    /// <summary>
    /// The preview player of audio and video: plays PlayPath (a stream URL) with play/pause, seek,
    /// volume and previous/next, shows the loading state and, after a failure, asks the library
    /// for the file FileId again on retry.
    /// </summary>
    public partial class MultiMediaPlayer : UserControl
    {
        private readonly DispatcherTimer timer;
        private string playPath;
        private SourceType sourceType;
        private bool isFirst;
        private bool isLast;

        public MultiMediaPlayer()
        {
            InitializeComponent();
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Asked when previous/next is pressed; true means the item now shown is the first/last.
        /// </summary>
        public event Func<bool> OnNextClicked;

        public event Func<bool> OnPreviewousClicked;

        public double CurVolumn
        {
            get { return media.Volume; }
            set
            {
                media.Volume = value;
                sliderVolumn.Value = value;
            }
        }

        /// <summary>
        /// How much of the stream has come down, 0 to 1.
        /// </summary>
        public double DownLoadProgress
        {
            get { return pbDownload.Value; }
            set { pbDownload.Value = value; }
        }

        /// <summary>
        /// The position, in seconds.
        /// </summary>
        public double CurProgress
        {
            get { return sliderProgress.Value; }
            set
            {
                sliderProgress.Value = value;
                tbTime.Text = TimeSpan.FromSeconds(value).ToString(@"mm\:ss") + " / " + TimeSpan.FromSeconds(TotalProgress).ToString(@"mm\:ss");
            }
        }

        /// <summary>
        /// The length, in seconds.
        /// </summary>
        public double TotalProgress
        {
            get { return sliderProgress.Maximum; }
            set { sliderProgress.Maximum = value; }
        }

        /// <summary>
        /// The stream to play; null or empty stops playing.
        /// </summary>
        public string PlayPath
        {
            get { return playPath; }
            set
            {
                playPath = value;
                media.Stop();
                if (string.IsNullOrEmpty(value))
                {
                    timer.Stop();
                    media.Source = null;
                    return;
                }
                btnTryagain.Visibility = Visibility.Collapsed;
                media.Source = new Uri(value);
                media.Play();
                btnPlay.Content = "暂停";
                timer.Start();
            }
        }

        /// <summary>
        /// The library file shown, asked for again by the retry button.
        /// </summary>
        public long FileId { get; set; }

        public bool IsFirst
        {
            get { return isFirst; }
            set
            {
                isFirst = value;
                btnPre.IsEnabled = !value;
            }
        }

        public bool IsLast
        {
            get { return isLast; }
            set
            {
                isLast = value;
                btnNext.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Audio has no picture: a note is shown instead.
        /// </summary>
        public SourceType SourceType
        {
            get { return sourceType; }
            set
            {
                sourceType = value;
                gridAudio.Visibility = value == SourceType.Audio ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            gridLoading.Visibility = Visibility.Collapsed;
            TotalProgress = media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan.TotalSeconds : 0.1;
            btnNext.IsHitTestVisible = true;
            btnPre.IsHitTestVisible = true;
        }

        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            LogUtil.Log.Error("MultiMediaPlayer: " + playPath, e.ErrorException);
            ShowFailed();
        }

        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            media.Stop();
            btnPlay.Content = "播放";
            CurProgress = 0;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            DownLoadProgress = media.DownloadProgress;
            gridBuffer.Visibility = media.IsBuffering ? Visibility.Visible : Visibility.Collapsed;
            // the position is not moved under a finger or mouse that is dragging it
            if (!sliderProgress.IsMouseCaptureWithin)
            {
                CurProgress = media.Position.TotalSeconds;
            }
        }

        private void SliderProgress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            media.Position = TimeSpan.FromSeconds(sliderProgress.Value);
        }

        private void SliderVolumn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (media != null)
            {
                media.Volume = e.NewValue;
            }
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(playPath))
            {
                return;
            }
            if ("暂停".Equals(btnPlay.Content))
            {
                media.Pause();
                btnPlay.Content = "播放";
            }
            else
            {
                media.Play();
                btnPlay.Content = "暂停";
            }
        }

        private void BtnPre_Click(object sender, RoutedEventArgs e)
        {
            if (OnPreviewousClicked != null)
            {
                // clickable again once the next item has loaded or failed
                btnPre.IsHitTestVisible = false;
                IsLast = false;
                IsFirst = OnPreviewousClicked();
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (OnNextClicked != null)
            {
                btnNext.IsHitTestVisible = false;
                IsFirst = false;
                IsLast = OnNextClicked();
            }
        }

        /// <summary>
        /// Plays the stream again, or asks the library for the file when there is none.
        /// </summary>
        private async void BtnTryagain_Click(object sender, RoutedEventArgs e)
        {
            btnTryagain.Visibility = Visibility.Collapsed;
            tbLoadingName.Text = "加载中...";
            if (!string.IsNullOrEmpty(playPath))
            {
                PlayPath = playPath;
                return;
            }
            ResultBase<CoursewareModel> result = await CoursewareWebInterfaces.Main.GetCoursewareDetailById(FileId);
            if (!result.Success || result.Content == null || result.Content.Id != FileId || string.IsNullOrEmpty(result.Content.TransitAddress))
            {
                ShowFailed();
                return;
            }
            SourceType = result.Content.ExtensionType;
            PlayPath = result.Content.TransitAddress.Replace("${X-Authorization}", CoursewareGlobal.Instance.Token);
        }

        private void ShowFailed()
        {
            timer.Stop();
            gridLoading.Visibility = Visibility.Visible;
            gridBuffer.Visibility = Visibility.Collapsed;
            tbLoadingName.Text = "加载失败";
            btnTryagain.Visibility = Visibility.Visible;
            btnNext.IsHitTestVisible = true;
            btnPre.IsHitTestVisible = true;
        }

        /// <summary>
        /// A hidden player (the preview closed or moved to a document) stops.
        /// </summary>
        private void Player_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible && !string.IsNullOrEmpty(playPath))
            {
                PlayPath = null;
            }
        }
    }
}
