using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Courseware.UIContent
{
    /// <summary>
    /// The resources of the chosen chapter as tiles. Each tile is drawn with the page's
    /// RelFileItemTemplate, whose click (FileListContent.BtnOpenFile) opens the preview, so the
    /// list and the related files of a preview open the same way.
    /// </summary>
    public class LargeFileList : UserControl
    {
        public LargeFileList()
        {
            listFiles = new ListBox
            {
                BorderThickness = new Thickness(0),
                Padding = new Thickness(16, 8, 16, 8),
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))),
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(listFiles, ScrollBarVisibility.Disabled);
            ScrollViewer.SetPanningMode(listFiles, PanningMode.VerticalOnly);
            listFiles.SetResourceReference(ItemsControl.ItemTemplateProperty, "RelFileItemTemplate");
            Content = listFiles;
        }

        public ListBox listFiles { get; }

        /// <summary>
        /// Shows these resources.
        /// </summary>
        public void SetFiles(CoursewareCollection files)
        {
            listFiles.ItemsSource = files;
        }

        /// <summary>
        /// Scrolls back to the first row.
        /// </summary>
        public void ScollToHome()
        {
            ControlsTool.FindVisualChild<ScrollViewer>(listFiles)?.ScrollToHome();
        }
    }
}
