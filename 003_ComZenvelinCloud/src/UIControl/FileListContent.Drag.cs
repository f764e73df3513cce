using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// Dragging files out of the list: onto a folder of the list (a move, see
    /// FileListContentDrop) or out of the program (their local copies, as files). The pressed
    /// file's preview follows the pointer.
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// The layer the drag preview is drawn on.
        /// </summary>
        private AdornerLayer AdornerLayer
        {
            get
            {
                if (_mAdornerLayer == null)
                {
                    _mAdornerLayer = AdornerLayer.GetAdornerLayer(gridFiles);
                }
                return _mAdornerLayer;
            }
        }

        /// <summary>
        /// A press on a file readies it (and the selection it belongs to) for a drag; a press
        /// elsewhere, or on a checkbox, does not.
        /// </summary>
        private void FilePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source == null || (source is Border && source.TemplatedParent is CheckBox) || source is CheckBox)
            {
                return;
            }
            CloudFileModel model = source.DataContext as CloudFileModel;
            if (model != null)
            {
                ResetItemisDroping();
                FilePreviewMouseOrTouchDownDragReady(model);
                FilePreviewMouseOrTouchDownDragReadyEnd(model);
            }
            else
            {
                FilePreviewMouseOrTouchDownNotDrag();
            }
        }

        /// <summary>
        /// No file of this list is being dragged (PreviewDoDrag shows its preview until the drag
        /// ends), so a drop carrying files comes from another program.
        /// </summary>
        private bool IsEmpty
        {
            get { return this.adorner == null; }
        }

        private List<CloudFileModel> GetDropCloudModel()
        {
            return CloudGlobal.Instance.CloudFileModels.GetDropingModel.ToList();
        }

        /// <summary>
        /// Ends a drag: no file is dragged any more and the pointer's travel starts from nothing.
        /// </summary>
        private void ResetItemisDroping()
        {
            foreach (CloudFileModel model in CloudGlobal.Instance.CloudFileModels.ToList())
            {
                model.IsDroping = false;
            }
            distance = 0;
            bgnPoint = default(Point);
            CloudFileModels models = DataContext as CloudFileModels;
            if (models != null)
            {
                models.DropChooseModel = null;
                models.DropingNum = 0;
            }
        }

        /// <summary>
        /// Drags the files readied for it (file when none is): the file itself for a move inside
        /// the list, and the local copies for other programs. Returns when the drag ends.
        /// </summary>
        private void PreviewDoDrag(CloudFileModel file)
        {
            if (file == null || this.adorner != null)
            {
                return;
            }
            List<CloudFileModel> models = GetDropCloudModel();
            if (models.Count == 0)
            {
                models.Add(file);
            }
            DataObject data = new DataObject();
            StringCollection paths = new StringCollection();
            paths.AddRange(models.Where(m => File.Exists(m.ActualPath) || Directory.Exists(m.ActualPath)).Select(m => m.ActualPath).ToArray());
            if (paths.Count > 0)
            {
                data.SetFileDropList(paths);
            }
            data.SetData("CloudFileModel", file);

            // the preview is laid out off screen, where the adorner copies it from
            if (_dragAdornerGrid.Parent == null)
            {
                _dragAdornerGrid.HorizontalAlignment = HorizontalAlignment.Left;
                _dragAdornerGrid.VerticalAlignment = VerticalAlignment.Top;
                _dragAdornerGrid.Margin = new Thickness(-99999, -99999, 0, 0);
                _dragAdornerGrid.IsHitTestVisible = false;
                gridFiles.Children.Add(_dragAdornerGrid);
            }
            gridFiles.UpdateLayout();
            this.adorner = new DragDropAdorner(_dragAdornerGrid);
            AdornerLayer?.Add(this.adorner);
            GiveFeedbackEventHandler follow = (s, e) => this.adorner?.InvalidateVisual();
            largeFile.GiveFeedback += follow;
            try
            {
                DragDrop.DoDragDrop(largeFile, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                largeFile.GiveFeedback -= follow;
                ListFiles_MouseLeftButtonUp(null, null);
            }
        }
    }
}
