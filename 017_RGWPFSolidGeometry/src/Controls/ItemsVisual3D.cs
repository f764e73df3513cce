/*
 * Mirrors ItemsSource into the group's Children. Whenever the source is replaced or raises
 * CollectionChanged, the children are cleared and rebuilt in source order from the items that are
 * Visual3D; other items are skipped. The change handler moves from the old source to the new one,
 * so only the current source drives the group.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// A 3D group whose children are the Visual3D items of ItemsSource, in its order; a source
    /// that reports changes (an ObservableCollection) is followed.
    /// </summary>
    public class ItemsVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsVisual3D), new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsVisual3D items = (ItemsVisual3D)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                // Unsubscribing stops a replaced collection from still rebuilding this group.
                oldSource.CollectionChanged -= items.Source_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += items.Source_CollectionChanged;
            }
            items.Refresh();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change rebuilds the whole list; the event's details are not used.
            Refresh();
        }

        private void Refresh()
        {
            // Clearing first also frees each item to be added again, since a Visual3D can have
            // only one parent.
            Children.Clear();
            if (ItemsSource == null)
            {
                // A null source leaves the group empty.
                return;
            }
            foreach (object item in ItemsSource)
            {
                if (item is Visual3D visual)
                {
                    Children.Add(visual);
                }
            }
        }
    }
}
