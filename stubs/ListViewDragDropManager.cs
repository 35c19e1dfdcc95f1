// Stand-in for the outside list drag-and-drop helper, which no package registry serves. It holds
// only the members the preferences screen uses: a row dragged with the left button is moved by
// drag and drop, and the drop is handed to ProcessDrop.

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DupeAway.Common
{
    public class ProcessDropEventArgs<T> : EventArgs where T : class
    {
        internal ProcessDropEventArgs(ObservableCollection<T> itemsSource, T dataItem, int oldIndex, int newIndex)
        {
            ItemsSource = itemsSource;
            DataItem = dataItem;
            OldIndex = oldIndex;
            NewIndex = newIndex;
            Effects = DragDropEffects.None;
        }

        public ObservableCollection<T> ItemsSource { get; private set; }
        public T DataItem { get; private set; }

        /// <summary>
        /// The item's index in ItemsSource at the drop; -1 when it is not in it.
        /// </summary>
        public int OldIndex { get; private set; }

        /// <summary>
        /// The index of the row under the cursor; past the last row, the end of the list.
        /// </summary>
        public int NewIndex { get; private set; }

        /// <summary>
        /// What the handler did with the drop; the drop reports it.
        /// </summary>
        public DragDropEffects Effects { get; set; }
    }

    public class ListViewDragDropManager<T> where T : class
    {
        private ListView _listView;
        private Point _dragStartPoint;
        private ListViewItem _rowUnderDragStart;
        private ListViewItem _draggedRow;
        private int _draggedRowIndex;

        public ListViewDragDropManager(ListView listView)
        {
            ListView = listView;
        }

        public event EventHandler<ProcessDropEventArgs<T>> ProcessDrop;

        public bool ShowDragAdorner { get; set; }

        /// <summary>
        /// While dragging, the dragged row is shown at this opacity.
        /// </summary>
        public double DragAdornerOpacity { get; set; }

        /// <summary>
        /// Setting it moves the helper's handlers from the list it had to this one.
        /// </summary>
        public ListView ListView
        {
            get { return _listView; }
            set
            {
                if (_listView != null)
                {
                    _listView.PreviewMouseLeftButtonDown -= listView_PreviewMouseLeftButtonDown;
                    _listView.PreviewMouseMove -= listView_PreviewMouseMove;
                    _listView.Drop -= listView_Drop;
                }

                _listView = value;

                if (_listView != null)
                {
                    _listView.PreviewMouseLeftButtonDown += listView_PreviewMouseLeftButtonDown;
                    _listView.PreviewMouseMove += listView_PreviewMouseMove;
                    _listView.Drop += listView_Drop;
                }
            }
        }

        private static ListViewItem RowAt(DependencyObject element)
        {
            while (element != null && !(element is ListViewItem))
                element = VisualTreeHelper.GetParent(element);
            return element as ListViewItem;
        }

        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(_listView);
            _rowUnderDragStart = RowAt(e.OriginalSource as DependencyObject);
        }

        private void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_rowUnderDragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(_listView) - _dragStartPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            T dataItem = _listView.ItemContainerGenerator.ItemFromContainer(_rowUnderDragStart) as T;
            _draggedRow = dataItem == null ? null : _rowUnderDragStart;
            _rowUnderDragStart = null;
            if (_draggedRow == null)
                return;

            _draggedRowIndex = _listView.ItemContainerGenerator.IndexFromContainer(_draggedRow);

            double rowOpacity = _draggedRow.Opacity;
            if (ShowDragAdorner)
                _draggedRow.Opacity = DragAdornerOpacity;

            DragDrop.DoDragDrop(_listView, new DataObject(typeof(T), dataItem), DragDropEffects.Move);

            _draggedRow.Opacity = rowOpacity;
            _draggedRow = null;
        }

        private void listView_Drop(object sender, DragEventArgs e)
        {
            var itemsSource = _listView.ItemsSource as ObservableCollection<T>;
            T dataItem = e.Data.GetData(typeof(T)) as T;
            if (itemsSource == null || dataItem == null || ProcessDrop == null)
                return;

            // A row dropped on itself keeps its place, even when its item has left the list.
            ListViewItem rowUnderCursor = RowAt(e.OriginalSource as DependencyObject);
            int newIndex = rowUnderCursor == null ? -1 : _listView.ItemContainerGenerator.IndexFromContainer(rowUnderCursor);
            if (rowUnderCursor != null && rowUnderCursor == _draggedRow)
                newIndex = _draggedRowIndex;
            else if (newIndex < 0)
                newIndex = itemsSource.Count;

            var args = new ProcessDropEventArgs<T>(itemsSource, dataItem, itemsSource.IndexOf(dataItem), newIndex);
            ProcessDrop(this, args);
            e.Effects = args.Effects;
            e.Handled = true;
        }
    }
}
