// Stand-in for TreeViewMultiSelect (multi-select tree, small working replacement): a TreeView over TreeItemViewModel items; Ctrl toggles, Shift selects a range, a drag shows the insert marker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TreeViewMultiSelect.ViewModel;

namespace TreeViewMultiSelect
{
    /// <summary>Дерево с множественным выделением. Элементы (ItemsSource) - TreeItemViewModel с дочерними элементами.</summary>
    public class MultiSelectTreeView : TreeView
    {
        private TreeItemViewModel _anchor, _marked;

        public MultiSelectTreeView()
        {
            AllowDrop = true;
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeItemViewModel.Header)));
            ItemTemplate = new HierarchicalDataTemplate(typeof(TreeItemViewModel)) { ItemsSource = new Binding(nameof(TreeItemViewModel.Children)), VisualTree = text };

            var style = new Style(typeof(TreeViewItem));
            style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeItemViewModel.IsExpanded)) { Mode = BindingMode.TwoWay }));
            style.Triggers.Add(When(nameof(TreeItemViewModel.IsSelected), true,
                new Setter(BackgroundProperty, SystemColors.HighlightBrush), new Setter(ForegroundProperty, SystemColors.HighlightTextBrush)));
            style.Triggers.Add(When(nameof(TreeItemViewModel.InsertSelectionMarkerPosition), VerticalAlignment.Top,
                new Setter(BorderBrushProperty, Brushes.Black), new Setter(BorderThicknessProperty, new Thickness(0, 2, 0, 0))));
            style.Triggers.Add(When(nameof(TreeItemViewModel.InsertSelectionMarkerPosition), VerticalAlignment.Bottom,
                new Setter(BorderBrushProperty, Brushes.Black), new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 2))));
            ItemContainerStyle = style;
        }

        /// <summary>Выделенные элементы в порядке выделения.</summary>
        public ObservableCollection<TreeItemViewModel> SelectedItems { get; } = new ObservableCollection<TreeItemViewModel>();

        public event EventHandler SelectionChanged;

        /// <summary>Снять выделение и выделить заданные элементы.</summary>
        public void SelectItems(IEnumerable<TreeItemViewModel> items)
        {
            ClearSelection();
            foreach (var item in items)
                Select(item, true);
            _anchor = SelectedItems.LastOrDefault();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var item = ItemAt(e.OriginalSource, out _);
            if (item == null) return;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            var visible = VisibleItems(ItemsSource).ToList();
            int from = visible.IndexOf(_anchor), to = visible.IndexOf(item);
            if (shift && from >= 0 && to >= 0)
            {
                if (!ctrl) ClearSelection();
                for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
                    Select(visible[i], true);
            }
            else if (ctrl)
            {
                Select(item, !item.IsSelected);
                _anchor = item;
            }
            else if (!item.IsSelected)  // щелчок по выделенному элементу оставляет выделение для перетаскивания
            {
                ClearSelection();
                Select(item, true);
                _anchor = item;
            }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            var item = ItemAt(e.OriginalSource, out _);
            if (item != null && Keyboard.Modifiers == ModifierKeys.None && SelectedItems.Count > 1)
                SelectItems(new[] { item });
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            var item = ItemAt(e.OriginalSource, out var container);
            var header = container?.Template?.FindName("PART_Header", container) as FrameworkElement ?? container;
            Mark(item, header != null && e.GetPosition(header).Y > header.ActualHeight / 2 ? VerticalAlignment.Bottom : VerticalAlignment.Top);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            Mark(null, VerticalAlignment.Stretch);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // метку снимаем после обработчиков Drop: они читают её положение
            Dispatcher.BeginInvoke(new Action(() => Mark(null, VerticalAlignment.Stretch)));
        }

        private void Mark(TreeItemViewModel item, VerticalAlignment position)
        {
            if (_marked != null && _marked != item)
                _marked.InsertSelectionMarkerPosition = VerticalAlignment.Stretch;
            _marked = item;
            if (item != null)
                item.InsertSelectionMarkerPosition = position;
        }

        private void Select(TreeItemViewModel item, bool selected)
        {
            item.IsSelected = selected;
            if (!selected) SelectedItems.Remove(item);
            else if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
        }

        private void ClearSelection()
        {
            foreach (var item in SelectedItems.ToList())
                Select(item, false);
        }

        // элемент дерева под указателем; щелчок по кнопке раскрытия выделение не меняет
        private static TreeItemViewModel ItemAt(object source, out TreeViewItem container)
        {
            container = null;
            for (var element = source as DependencyObject; element != null; element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                if (element is ToggleButton) return null;
                if ((container = element as TreeViewItem) != null) return container.DataContext as TreeItemViewModel;
            }
            return null;
        }

        private static IEnumerable<TreeItemViewModel> VisibleItems(IEnumerable items)
        {
            foreach (var item in items?.OfType<TreeItemViewModel>() ?? Enumerable.Empty<TreeItemViewModel>())
            {
                yield return item;
                if (item.IsExpanded)
                    foreach (var child in VisibleItems(item.Children))
                        yield return child;
            }
        }

        private static DataTrigger When(string path, object value, params Setter[] setters)
        {
            var trigger = new DataTrigger { Binding = new Binding(path), Value = value };
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }
    }
}
