/*
 * Hosts a ListBox whose tiles wrap in a panel that scrolls only vertically. Its item template and
 * container style are resource references, found once the control sits under the page's resources.
 * After each vertical scroll it walks the containers in order and reports the first one still
 * showing.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// The files of the folder as tiles, drawn with the page's CloudFileItemTemplate and
    /// CloudFileItemContainerStyle (a hidden file takes no room). ScrollChanged tells the first
    /// file in view after a scroll.
    /// </summary>
    public class LargeFileList : UserControl
    {
        public event EventHandler<ScrollIndexEventArgs> ScrollChanged;

        public LargeFileList()
        {
            listFiles = new ListBox
            {
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))),
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(listFiles, ScrollBarVisibility.Disabled);
            ScrollViewer.SetPanningMode(listFiles, PanningMode.VerticalOnly);
            // A resource reference is resolved when the control enters the page's tree, and it
            // follows later changes to that resource.
            listFiles.SetResourceReference(ItemsControl.ItemTemplateProperty, "CloudFileItemTemplate");
            listFiles.SetResourceReference(ItemsControl.ItemContainerStyleProperty, "CloudFileItemContainerStyle");
            // This is added as a routed handler, so it receives the scroll events of the
            // ScrollViewer inside the ListBox's template.
            listFiles.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ListFiles_ScrollChanged));
            Content = listFiles;
        }

        public ListBox listFiles { get; }

        public void SetFiles(CloudFileCollection files)
        {
            if (listFiles.ItemsSource != files)
            {
                listFiles.ItemsSource = files;
            }
        }

        public void ScollToHome()
        {
            ControlsTool.FindVisualChild<ScrollViewer>(listFiles)?.ScrollToHome();
        }

        private void ListFiles_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A change that moves nothing vertically raises no event.
            if (e.VerticalChange == 0)
            {
                return;
            }
            ScrollViewer viewer = e.OriginalSource as ScrollViewer;
            int index = 0;
            for (int i = 0; i < listFiles.Items.Count; i++)
            {
                FrameworkElement item = listFiles.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                // The point (0, ActualHeight) is the tile's bottom edge, measured from the
                // viewer's top. If a 120-high tile has scrolled 80 above the top, its bottom is at
                // 40, so this tile is the one reported.
                if (viewer != null && item != null && item.IsVisible && item.TransformToAncestor(viewer).Transform(new Point(0, item.ActualHeight)).Y > 0)
                {
                    index = i;
                    break;
                }
            }
            // When no container qualifies, 0 is reported.
            ScrollChanged?.Invoke(this, new ScrollIndexEventArgs(index));
        }
    }
}
