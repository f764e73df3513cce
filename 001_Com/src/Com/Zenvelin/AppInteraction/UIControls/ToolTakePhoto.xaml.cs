/*
 * Wraps the take-photo toggle button: clicks are passed on through TakePhotoClick, after which the
 * button is checked when the camera window is playing. TakePhotoShowEventMsg messages from the
 * event bus also set the button, unchecked while a picture is shown.
 */
using EventCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls;
using EventCore;
using log4net;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.AppInteraction.Dictionaries;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// ToolTakePhoto.xaml 的交互逻辑
    /// </summary>
    public partial class ToolTakePhoto : UserControl
    {
        public ToolTakePhoto()
        {
            InitializeComponent();
            IniEvent();
        }

        private void IniEvent()
        {
            EventBus.GetInstance().Register<TakePhotoShowEventMsg>(ChangeBtnStyle);
        }

        #region External Event

        public event EventHandler TakePhotoClick;

        #endregion

        private void BtnTake_Click(object sender, RoutedEventArgs e)
        {
            TakePhotoClick?.Invoke(sender, e);
            this.btnTakePhoto.IsChecked = GlobalProperty.Instance.CameraWin.IsPlaying;
        }

        private void ChangeBtnStyle(object sender, IEventData eventData)
        {
            if (eventData is TakePhotoShowEventMsg e)
            {
                // Only when no picture is shown does CanEnable change IsEnabled; showing a picture
                // leaves the enabled state as it was.
                this.btnTakePhoto.IsChecked = !e.ShowPic;
                if (!e.ShowPic)
                {
                    this.btnTakePhoto.IsEnabled = e.CanEnable;
                }
            }
        }
    }
}
