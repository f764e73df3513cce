/*
 * Shows folder crumbs in a horizontal ListBox built in code. Each item's Address is trimmed at 162
 * pixels and followed by " > ", and its IsVisibility hides folded crumbs. OnItemsChanged selects
 * each crumb added, apart from one at the fold index. OnSelectionChanged cuts the bound list back
 * to the selected crumb, so the selection and the list's end move together.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// The path to the folder on show, one Crumb per folder in a row. A crumb added is the one
    /// selected; selecting an earlier crumb drops those after it. The second crumb ("...")
    /// stands for folded crumbs and is never selected.
    /// </summary>
    public class BreadcrumbNavigation : ListBox
    {
        /// <summary>
        /// Index of the "..." crumb: the selection never rests on it, and trimming never cuts below
        /// it.
        /// </summary>
        private const int FoldIndex = 1;

        public BreadcrumbNavigation()
        {
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(row);

            FrameworkElementFactory crumb = new FrameworkElementFactory(typeof(StackPanel));
            crumb.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding("Address"));
            name.SetValue(TextBlock.MaxWidthProperty, 162.0);
            name.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            FrameworkElementFactory separator = new FrameworkElementFactory(typeof(TextBlock));
            separator.SetValue(TextBlock.TextProperty, " > ");
            crumb.AppendChild(name);
            crumb.AppendChild(separator);
            ItemTemplate = new DataTemplate { VisualTree = crumb };

            Style container = new Style(typeof(ListBoxItem));
            container.Setters.Add(new Setter(VisibilityProperty, new Binding("IsVisibility") { Converter = new BooleanToVisibilityConverter() }));
            ItemContainerStyle = container;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // An insert at the fold index does not take the selection. Any other change that
            // leaves nothing selected falls back to the root.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex != FoldIndex)
            {
                SelectedIndex = e.NewStartingIndex;
            }
            else if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Picking "..." puts back the crumb selected before and skips base for this pass, so
            // it is never reported as selected.
            if (SelectedIndex == FoldIndex && e.RemovedItems.Count > 0)
            {
                SelectedItem = e.RemovedItems[0];
                return;
            }
            base.OnSelectionChanged(e);
            IList crumbs = ItemsSource as IList;
            // With five crumbs and the root selected, the limit is max(0,1)+1 = 2, so crumbs 4, 3
            // and 2 go and the root and "..." stay. Trimming happens only when ItemsSource is an
            // IList.
            while (crumbs != null && SelectedIndex >= 0 && crumbs.Count > System.Math.Max(SelectedIndex, FoldIndex) + 1)
            {
                crumbs.RemoveAt(crumbs.Count - 1);
            }
        }
    }
}
