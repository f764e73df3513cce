using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Altimeter.Models;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.UIControls;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.AppInteraction.Windows
{
    /// <summary>
    /// The document camera: the live picture (camControl) under a whiteboard to write on, the
    /// whiteboard's toolbar with the shutter button and the camera settings, and the strip of
    /// taken photos in its page popup. Page 0 is the live picture; each photo taken adds a page.
    /// The photos, how each is shown, the camera and the page on show are kept for the next
    /// session (GlobalProperty.LastParams, saved to Constants.ParameterRecord on closing).
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ToolTakePhoto toolTakePhoto = new ToolTakePhoto();
        private ToolSetting toolSetting;
        private readonly PhotoThums photoThums = new PhotoThums();

        public MainWindow()
        {
            InitializeComponent();
            Constants.IsAltimeter = true;
            LastCloseParams last = new LastCloseParams().Load(Constants.ParameterRecord) ?? new LastCloseParams();
            GlobalProperty.Instance.LastParams = last;

            // the page thumbnails are the photos, not drawings of the pages
            boardCanvas.NeedUpdateThums = false;
            FileContent file = new FileContent();
            // page 0, the live picture, has no photo
            file.SlidePages.Add(new SlidePage { SnapThumbsFilePath = "" });
            // PhotoMap's keys are the pages 1, 2, ... in the order the photos were taken
            foreach (var photo in last.PhotoMap.OrderBy(p => p.Key))
            {
                file.SlidePages.Add(new SlidePage { SnapThumbsFilePath = photo.Value });
            }
            boardCanvas.CurFile = file;
            camControl.WhiteBoardCanvas = boardCanvas;
            camControl.PhotoTransforms = last.PhotoTransforms;
            camControl.CapturePhotoEnd += CamControl_CapturePhotoEnd;

            boardControl.Init(boardCanvas);
            // pages come from photos only
            boardControl.CanAddPage(false);
            toolSetting = new ToolSetting(boardControl);
            toolSetting.SetCameraControl(camControl);
            toolTakePhoto.TakePhotoClick += ToolTakePhoto_TakePhotoClick;
            boardControl.AddExtTool(toolTakePhoto);
            boardControl.AddExtTool(toolSetting);
            photoThums.SetFile(boardCanvas);
            // the page popup shows the photo strip in place of the page list
            ((ContentControl)boardControl.FindName("thumbsThums")).Content = photoThums;
        }

        /// <summary>
        /// Hints at the camera settings (shown when another camera than the document camera
        /// opened first).
        /// </summary>
        public void ShowTip()
        {
            toolSetting.ShowTip();
        }

        /// <summary>
        /// Back from a photo to the live picture on page 0. isManul opens the camera chosen in
        /// the settings and clears page 0's ink; otherwise the last camera opens.
        /// </summary>
        public async Task ReturnTakePhoto(bool isManul)
        {
            camControl.StopDisplayPic();
            camControl.ChangePicShowVisibilty(false);
            boardCanvas.GotoPage(0);
            photoThums.ClearSelectedPhoto();
            photoThums.RestartIni();
            await camControl.StartCapturePreviewAsync(isManul, true, false);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            toolSetting.LoadVisibleChanged();
            LastCloseParams last = GlobalProperty.Instance.LastParams;
            if (last.LastPageIndex > 0 && last.PhotoMap.ContainsKey(last.LastPageIndex))
            {
                boardCanvas.GotoPage(last.LastPageIndex);
                await camControl.DisplayPhoto(last.PhotoMap[last.LastPageIndex], last.LastPageIndex);
                return;
            }
            await camControl.StartCapturePreviewAsync(false, true, true);
        }

        private async void ToolTakePhoto_TakePhotoClick(object sender, EventArgs e)
        {
            if (camControl.IsPlaying)
            {
                await camControl.CapturePhoto();
            }
            else
            {
                await ReturnTakePhoto(false);
            }
        }

        /// <summary>
        /// A photo was taken: sender is its thumbnail's path. It becomes the last page.
        /// </summary>
        private void CamControl_CapturePhotoEnd(object sender, EventArgs e)
        {
            string thumbPath = (string)sender;
            GlobalProperty.Instance.LastParams.PhotoMap[boardCanvas.CurFile.SlidePages.Count] = thumbPath;
            boardCanvas.CurFile.SlidePages.Add(new SlidePage { SnapThumbsFilePath = thumbPath });
            photoThums.ScollToBottom();
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            LastCloseParams last = GlobalProperty.Instance.LastParams;
            last.LastPageIndex = camControl.IsPlaying ? 0 : boardCanvas.SlideIndex;
            last.PhotoTransforms = camControl.PhotoTransforms;
            last.Save();
            await camControl.StopPreview();
        }
    }
}
