using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using telrara.Utils.Tree;

using TreeViewMultiSelect.ViewModel;

namespace telrara.Views
{
    /// <summary>
    /// Дерево объектов модели с множественным выделением (Ctrl+щелчок), поиском по имени,
    /// контекстным меню (запрос с параметром "Menu") и перетаскиванием (формат "telraraObjectFormat").
    /// </summary>
    public abstract class CTreeViewMultiSelect : CView
    {
        public const string DragFormat = "telraraObjectFormat";

        private readonly HashSet<string> _classNames = new HashSet<string>();
        private readonly ObservableCollection<TreeItemViewModel> _roots = new ObservableCollection<TreeItemViewModel>();
        private readonly Dictionary<IObject, TreeItemViewModel> _items = new Dictionary<IObject, TreeItemViewModel>();
        private readonly HashSet<IObject> _expanded = new HashSet<IObject>();
        private readonly List<IObject> _selected = new List<IObject>();
        private TreeView _tree;
        private string _filter = string.Empty;
        private int _contextMenuQueryCode;
        private Point _dragStart;
        private bool _isUpdatePending;

        public override void initialize()
        {
            base.initialize();
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_TREE_VIEW, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.REFRESH_TREE_VIEW, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.REFRESH_TREE_VIEW_ITEMS, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.ON_AFTER_MODEL_CLEAR, _ => update());
        }

        protected void setCreateContextMenuQueryCode(int queryCode)
        {
            _contextMenuQueryCode = queryCode;
        }

        protected void addClassName(string className)
        {
            _classNames.Add(className);
        }

        public override void linkWithControl(object control)
        {
            if (control is TreeView tree)
            {
                _tree = tree;
                _tree.ItemsSource = _roots;
                _tree.AllowDrop = true;
                _tree.SelectedItemChanged += (s, e) => { if (e.NewValue is TreeItemViewModel item && !isCtrl()) select(item.Tag, false); };
                _tree.PreviewMouseLeftButtonDown += onMouseDown;
                _tree.PreviewMouseRightButtonDown += (s, e) => { if (itemAt(e.OriginalSource) is TreeItemViewModel item && !_selected.Contains(item.Tag)) select(item.Tag, false); };
                _tree.PreviewMouseMove += onMouseMove;
                _tree.DragOver += onDragOver;
                _tree.Drop += onTrvDrop;
                _tree.ContextMenu = new ContextMenu();
                _tree.ContextMenuOpening += (s, e) =>
                {
                    if (_contextMenuQueryCode == 0) { e.Handled = true; return; }
                    MessageBus.sendQuery(_contextMenuQueryCode, "Menu", _tree.ContextMenu);
                    if (_tree.ContextMenu.Items.Count == 0) e.Handled = true;
                };
            }
            else if (control is TextBox search)
            {
                search.TextChanged += (s, e) => { _filter = search.Text.Trim(); update(); };
            }
        }

        protected virtual bool CanDragObject(object dragObject)
        {
            return false;
        }

        protected virtual void onTrvDrop(object sender, DragEventArgs e)
        {
            foreach (TreeItemViewModel item in _items.Values) item.InsertSelectionMarkerPosition = VerticalAlignment.Center;
        }

        protected virtual IComparer<CTreeItem> GetTreeNodeObjectComparer()
        {
            return null;
        }

        public override void update()
        {
            if (_tree == null || _isUpdatePending) return;
            _isUpdatePending = true;
            _tree.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdatePending = false;
                rebuild();
            }));
        }

        public override void onCursorChanged()
        {
            _tree?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                IObject current = getCurrentObject();
                List<IObject> objects = current is CGroupObject group ? group.getObjects().ToList() : current != null ? new List<IObject> { current } : new List<IObject>();
                if (objects.Any(o => !_items.ContainsKey(o) && isShown(o))) rebuild();
                showSelection(objects);
            }));
        }

        private bool isShown(IObject obj)
        {
            return _classNames.Count == 0 || _classNames.Contains(obj.GetType().Name);
        }

        /// <summary>
        /// Перестроить дерево по модели: объекты показываемых классов под ближайшим показываемым предком.
        /// </summary>
        private void rebuild()
        {
            foreach (var pair in _items) if (pair.Value.IsExpanded) _expanded.Add(pair.Key); else _expanded.Remove(pair.Key);
            _items.Clear();
            _roots.Clear();
            if (_model == null) return;

            List<IObject> objects = _model.getAllObjects().Where(isShown).ToList();
            var children = new Dictionary<IObject, List<IObject>>();
            var roots = new List<IObject>();
            var shown = new HashSet<IObject>(objects);
            foreach (IObject obj in objects)
            {
                IObject parent = obj.getParent();
                while (parent != null && !shown.Contains(parent)) parent = parent.getParent();
                if (parent == null) roots.Add(obj);
                else
                {
                    if (!children.TryGetValue(parent, out List<IObject> list)) children[parent] = list = new List<IObject>();
                    list.Add(obj);
                }
            }

            foreach (TreeItemViewModel item in createItems(roots, children)) _roots.Add(item);
            showSelection(_selected.ToList());
        }

        private List<TreeItemViewModel> createItems(List<IObject> objects, Dictionary<IObject, List<IObject>> children)
        {
            IComparer<CTreeItem> comparer = GetTreeNodeObjectComparer();
            if (comparer != null)
                objects = objects.Select(o => new CTreeItem(o)).OrderBy(i => i, comparer).Select(i => (IObject)i.LinkedObject).ToList();

            var result = new List<TreeItemViewModel>();
            foreach (IObject obj in objects)
            {
                List<TreeItemViewModel> items = children.TryGetValue(obj, out List<IObject> list) ? createItems(list, children) : new List<TreeItemViewModel>();
                bool matches = string.IsNullOrEmpty(_filter) || (obj.ObviousName ?? string.Empty).IndexOf(_filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
                if (!matches && items.Count == 0) continue;

                var item = new TreeItemViewModel
                {
                    Header = obj.ObviousName,
                    Tag = obj,
                    IsEnabled = !(obj is IDeactivatableObject deactivatable) || deactivatable.IsEnabled,
                    IsExpanded = !string.IsNullOrEmpty(_filter) || (_expanded.Contains(obj) || (obj.IsTreeNodeExpandByDefault && !_items.Any())),
                };
                foreach (TreeItemViewModel child in items) item.Children.Add(child);
                _items[obj] = item;
                result.Add(item);
            }
            return result;
        }

        private void showSelection(List<IObject> objects)
        {
            _selected.Clear();
            foreach (TreeItemViewModel item in _items.Values) item.IsSelected = false;
            foreach (IObject obj in objects)
            {
                if (!_items.TryGetValue(obj, out TreeItemViewModel item)) continue;
                _selected.Add(obj);
                item.IsSelected = true;
                for (IObject parent = obj.getParent(); parent != null; parent = parent.getParent())
                    if (_items.TryGetValue(parent, out TreeItemViewModel parentItem)) parentItem.IsExpanded = true;
            }
        }

        /// <summary>
        /// Выделить объект (с Ctrl - добавить к выделению или убрать из него) и сделать выделение текущим объектом модели.
        /// </summary>
        private void select(IObject obj, bool toggle)
        {
            if (obj == null || _model == null) return;
            List<IObject> objects = toggle ? _selected.ToList() : new List<IObject>();
            if (toggle && objects.Contains(obj)) objects.Remove(obj); else objects.Add(obj);
            showSelection(objects);
            IObject cursor = objects.Count > 1 ? new CGroupObject(objects) : objects.FirstOrDefault();
            if (cursor != getCurrentObject()) MessageBus.sendQuery((int)QueryCode.SET_CURRENT_OBJECT, "Object", cursor);
        }

        private static bool isCtrl()
        {
            return (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        }

        private static TreeItemViewModel itemAt(object source)
        {
            return (source as FrameworkElement)?.DataContext as TreeItemViewModel;
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(_tree);
            if (itemAt(e.OriginalSource) is not TreeItemViewModel item) return;
            select(item.Tag, isCtrl());
            e.Handled = isCtrl();
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _selected.Count == 0) return;
            Vector offset = e.GetPosition(_tree) - _dragStart;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            if (itemAt(e.OriginalSource) == null || !_selected.All(CanDragObject)) return;
            IObject dragged = _selected.Count > 1 ? new CGroupObject(_selected.ToList()) : _selected[0];
            DragDrop.DoDragDrop(_tree, new DataObject(DragFormat, dragged), DragDropEffects.Move);
        }

        private void onDragOver(object sender, DragEventArgs e)
        {
            foreach (TreeItemViewModel other in _items.Values) other.InsertSelectionMarkerPosition = VerticalAlignment.Center;
            e.Effects = DragDropEffects.None;
            if (!e.Data.GetDataPresent(DragFormat) || !(e.OriginalSource is FrameworkElement element) || itemAt(element) is not TreeItemViewModel item) return;
            e.Effects = DragDropEffects.Move;
            item.InsertSelectionMarkerPosition = e.GetPosition(element).Y > element.ActualHeight / 2 ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            e.Handled = true;
        }
    }
}
