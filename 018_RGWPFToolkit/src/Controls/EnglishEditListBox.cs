/*
 * Adds delete, add and move gestures to a ListBox through routed-event handlers. Each gesture maps
 * the element under the mouse to an item index with IndexAt and hands that index to a command,
 * event or delegate. The owner's data does the real change, so the list only reports indexes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// An editable list of the word card: each item has a delete button (DeleteCommand gets the
    /// item's index), a double click on the list asks for a new item (AddDoubleClick), and an
    /// item dragged onto another is moved there (MoveAction(from, to)).
    /// </summary>
    public class EnglishEditListBox : ListBox
    {
        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(EnglishEditListBox));

        public static readonly RoutedEvent AddDoubleClickEvent =
            EventManager.RegisterRoutedEvent("AddDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EnglishEditListBox));

        /// <summary>
        /// -1 means no drag is in progress.
        /// </summary>
        private int dragIndex = -1;

        static EnglishEditListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnglishEditListBox), new FrameworkPropertyMetadata(typeof(EnglishEditListBox)));
        }

        public EnglishEditListBox()
        {
            // One handler on the list catches Click bubbling up from every button inside the
            // items.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(DeleteButton_Click));
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public event RoutedEventHandler AddDoubleClick
        {
            add { AddHandler(AddDoubleClickEvent, value); }
            remove { RemoveHandler(AddDoubleClickEvent, value); }
        }

        /// <summary>
        /// Moves an item from the first index to the second; the list's owner does the move in
        /// its data.
        /// </summary>
        public Action<int, int> MoveAction { get; set; }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Only a double click outside every item asks for a new one; a double click on an item
            // does nothing here.
            if (IndexAt(e.OriginalSource as DependencyObject) < 0)
            {
                RaiseEvent(new RoutedEventArgs(AddDoubleClickEvent, this));
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // A press on a text box or a button does not start a drag, so editing and deleting
            // never move an item.
            dragIndex = e.OriginalSource is TextBoxBase || e.OriginalSource is ButtonBase ? -1 : IndexAt(e.OriginalSource as DependencyObject);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            int from = dragIndex;
            dragIndex = -1;
            // Uses the element under the release point, not the event source, so the target is the
            // item the pointer was released over.
            DependencyObject target = InputHitTest(e.GetPosition(this)) as DependencyObject;
            int to = IndexAt(target);
            // Pressing on item 2 and releasing on item 0 calls MoveAction(2, 0). Releasing on the
            // same item, or outside every item, moves nothing.
            if (from >= 0 && to >= 0 && from != to)
            {
                MoveAction?.Invoke(from, to);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from other buttons pass through unhandled.
            if ((e.OriginalSource as FrameworkElement)?.Name != "PART_DeleteButton")
            {
                return;
            }
            int index = IndexAt(e.OriginalSource as DependencyObject);
            if (index >= 0 && DeleteCommand != null && DeleteCommand.CanExecute(index))
            {
                DeleteCommand.Execute(index);
            }
            // Marks the click handled even when no command ran, so the click stops bubbling here.
            e.Handled = true;
        }

        private int IndexAt(DependencyObject element)
        {
            ListBoxItem container = ItemsControl.ContainerFromElement(this, element) as ListBoxItem;
            // ContainerFromElement walks up to the enclosing item container; an element outside
            // every item gives -1.
            return container == null ? -1 : ItemContainerGenerator.IndexFromContainer(container);
        }
    }
}
