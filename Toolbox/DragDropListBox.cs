using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Toolbox
{
    /// <summary>
    /// A list box whose selected items the user can drag to another place in the list (while
    /// CanDragDrop is set). On the drop it raises ItemsDrop; the handler calls
    /// RearrangeItemsOnDrop to move the items in the bound collection.
    /// </summary>
    public class DragDropListBox : ListBox
    {
        public static readonly RoutedEvent ItemsDropEvent = Routed.Register("ItemsDrop", typeof(DragDropListBox));

        public event RoutedEventHandler ItemsDrop { add { AddHandler(ItemsDropEvent, value); } remove { RemoveHandler(ItemsDropEvent, value); } }

        private const string DragFormat = "Toolbox.DragDropListBox.Items";
        private Point _ptMouseDown;
        private bool _bMouseDown = false;
        private object _dropTarget;     // the item the dragged items go before; null = the end
        private List<object> _draggedItems;

        public DragDropListBox()
        {
            AllowDrop = true;
            SelectionMode = SelectionMode.Extended;
        }

        public bool CanDragDrop { get; set; } = true;

        /// <summary>True while the user drags items of this list.</summary>
        public bool IsDragStarted { get; set; }

        /// <summary>True while the left button is held in the list (dragging items or sweeping a selection).</summary>
        public bool IsDraggingOrRubberBanding
        {
            get { return IsDragStarted || (_bMouseDown && Mouse.LeftButton == MouseButtonState.Pressed); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragDropListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DragDropListBoxItem;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _ptMouseDown = e.GetPosition(this);
            _bMouseDown = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _bMouseDown = false;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!CanDragDrop || !_bMouseDown || IsDragStarted || e.LeftButton != MouseButtonState.Pressed || SelectedItems.Count == 0)
                return;
            Vector moved = e.GetPosition(this) - _ptMouseDown;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            // only a drag that starts on a selected item moves items
            DragDropListBoxItem item = ItemAt(_ptMouseDown);
            if (item == null || !item.IsSelected)
                return;

            _draggedItems = Items.Cast<object>().Where(i => SelectedItems.Contains(i)).ToList();
            IsDragStarted = true;
            try
            {
                DragDrop.DoDragDrop(this, new DataObject(DragFormat, this), DragDropEffects.Move);
            }
            finally
            {
                IsDragStarted = false;
                _bMouseDown = false;
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (!e.Data.GetDataPresent(DragFormat))
                return;
            e.Effects = (e.Data.GetData(DragFormat) == this) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(DragFormat) != this)
                return;
            e.Handled = true;
            Point pt = e.GetPosition(this);
            DragDropListBoxItem target = ItemAt(pt);
            _dropTarget = null;
            if (target != null)
            {
                int index = ItemContainerGenerator.IndexFromContainer(target);
                // dropping on the back half of an item puts the items after it
                Point p = e.GetPosition(target);
                bool bAfter = IsVertical() ? p.Y > target.ActualHeight / 2 : p.X > target.ActualWidth / 2;
                if (bAfter)
                    index++;
                _dropTarget = (index < Items.Count) ? Items[index] : null;
            }
            RaiseEvent(new RoutedEventArgs(ItemsDropEvent, this));
        }

        /// <summary>
        /// Moves the dragged items (those selected when the drag began, in list order) before the
        /// item they were dropped on, in the collection the list is bound to.
        /// </summary>
        public void RearrangeItemsOnDrop<T>()
        {
            if (_draggedItems == null)
                return;
            IEnumerable source = ItemsSource;
            if (source is ICollectionView)
                source = ((ICollectionView)source).SourceCollection;
            IList list = source as IList ?? Items;
            List<T> moved = _draggedItems.OfType<T>().ToList();
            object target = _dropTarget;
            while (target is T && moved.Contains((T)target))
            {
                // dropped inside the dragged block: go before the next item that is not dragged
                int i = list.IndexOf(target) + 1;
                target = (i < list.Count) ? list[i] : null;
            }

            ObservableCollection<T> observable = list as ObservableCollection<T>;
            foreach (T item in moved)
            {
                int from = list.IndexOf(item);
                if (from < 0)
                    continue;
                int to = (target == null) ? list.Count - 1 : list.IndexOf(target);
                if (to > from && target != null)
                    to--;
                if (observable != null)
                {
                    observable.Move(from, to);
                }
                else
                {
                    list.RemoveAt(from);
                    list.Insert(to, item);
                }
            }
            _draggedItems = null;
            _dropTarget = null;
            if (SelectionMode != SelectionMode.Single)
            {
                foreach (T item in moved)
                {
                    if (!SelectedItems.Contains(item))
                        SelectedItems.Add(item);
                }
            }
            if (moved.Count > 0)
                ScrollIntoView(moved[0]);
        }

        /// <summary>Scrolls so that the item is in the middle of the visible part of the list.</summary>
        public void ScrollIntoViewCenter(object item)
        {
            ScrollIntoView(item);
            UpdateLayout();
            ScrollViewer viewer = VisualTreeWalker.FindVisualChild<ScrollViewer>(this);
            FrameworkElement container = ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (viewer == null || container == null)
                return;
            if (viewer.CanContentScroll)
            {
                // item based scrolling: offsets count items (rows of the panel)
                int index = Items.IndexOf(item);
                if (IsVertical())
                    viewer.ScrollToVerticalOffset(Math.Max(0, index - viewer.ViewportHeight / 2));
                else
                    viewer.ScrollToHorizontalOffset(Math.Max(0, index - viewer.ViewportWidth / 2));
                return;
            }
            Point p = container.TransformToAncestor(viewer).Transform(new Point(0, 0));
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + p.Y + container.ActualHeight / 2 - viewer.ViewportHeight / 2);
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + p.X + container.ActualWidth / 2 - viewer.ViewportWidth / 2);
        }

        /// <summary>Whether the items panel lays items out top to bottom.</summary>
        private bool IsVertical()
        {
            ItemsPresenter presenter = VisualTreeWalker.FindVisualChild<ItemsPresenter>(this);
            DependencyObject panel = (presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0) ? VisualTreeHelper.GetChild(presenter, 0) : null;
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation == Orientation.Vertical;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation == Orientation.Vertical;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation == Orientation.Vertical;
            return true;
        }

        private DragDropListBoxItem ItemAt(Point pt)
        {
            DependencyObject hit = InputHitTest(pt) as DependencyObject;
            return (hit == null) ? null : (hit as DragDropListBoxItem ?? VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(hit));
        }
    }

    public class DragDropListBoxItem : ListBoxItem
    {
        /// <summary>The item's picture: the first Image in its template (null before the template is built).</summary>
        public Image Thumbnail
        {
            get { return VisualTreeWalker.FindVisualChild<Image>(this); }
        }
    }
}
