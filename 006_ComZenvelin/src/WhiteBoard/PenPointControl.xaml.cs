/*
 * Plays a looping demo clip inside a user control: when the control loads, the source is set to an
 * mp4 under the local folder, and playback starts once the media element loads. Each time the clip
 * ends it restarts, and StopPlay lets the host halt it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    ///     PenPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class PenPointControl : UserControl
    {
        public PenPointControl()
        {
            InitializeComponent();

            Loaded += PenPointWindow_Loaded;
        }

        private void PenPointWindow_Loaded(object sender, RoutedEventArgs e)
        {
            media.Source = new Uri(Path.Combine(Constants.LocalFolder, "Resources/video_onestroke_point.mp4"));
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop returns the clip to its start before Play, so the clip loops; any exception
                // is logged instead of escaping the event handler.
                media.Stop();
                media.Play();

            }
            catch (Exception exception)
            {
                LogUtil.Log.Error("MediaElement_MediaEnded" + exception);
            }
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            media.Play();
        }

        public void StopPlay()
        {
            media.Stop();
        }
    }
}
