/*
 * Message box shown for a courseware item, displaying its name, color and font icon. However it is
 * closed, the Closed handler closes the pptDialog window and brings that dialog's owner to the
 * foreground. It also re-enables the open button and marks the model and all of its external
 * resources as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// WinCoursewareMsgBox.xaml 的交互逻辑
    /// </summary>
    public partial class WinCoursewareMsgBox : Window
    {
        CoursewareModel desmodel;
        List<CoursewareModel> exsmodel = null;
        Button btnOpen = null;
        Window winDialog = null;
        public WinCoursewareMsgBox(Window owner, CoursewareModel model, List<CoursewareModel> exmodel, Button btnopen, Window pptDialog)
        {
            InitializeComponent();
            this.Closed += WinCoursewareMsgBox_Closed;
            // WPF does not allow an Owner that has never been shown, so the owner is set only when
            // it is loaded and has a presentation source.
            if (owner != null && owner.IsLoaded
                && System.Windows.PresentationSource.FromVisual(owner) != null)
            {
                this.Owner = owner;
            }
            lb_msg.Text = model.Name;
            System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
            iconBorder.Background = (System.Windows.Media.Brush)converter.ConvertFromString(model.ThumbnailColor);
            iconText.Text = model.ThumbnailFontIcon;
            desmodel = model;
            exsmodel = exmodel;
            btnOpen = btnopen;
            winDialog = pptDialog;
        }

        private void WinCoursewareMsgBox_Closed(object sender, EventArgs e)
        {
            if (winDialog != null)
            {
                int ownHandle;
                // The dialog owner's Uid holds a window handle as decimal text. When it parses,
                // that window is brought to the foreground before the dialog closes.
                if (int.TryParse(winDialog.Owner.Uid, out ownHandle))
                {
                    Com.Zenvelin.Utils.NativeMethods.SetForegroundWindow((IntPtr)ownHandle);
                }
                winDialog.Close();
            }
            // btnOpen and exsmodel are used without null checks, so the constructor must be given
            // non-null values for them.
            btnOpen.IsHitTestVisible = true;
            desmodel.IsCancel = true;
            exsmodel.ForEach(f =>
            {
                f.IsCancel = true;
            });
        }

        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
