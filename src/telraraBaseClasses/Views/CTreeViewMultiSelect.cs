/*
 * Shows the model's objects as a multi-select tree and keeps that selection and the model cursor
 * in step. Messages and the search box call update, which queues a single background rebuild.
 * rebuild keeps only objects of the registered class names, hangs each one under its nearest shown
 * ancestor, builds view-model items filtered by the search text and then reselects the remembered
 * objects. Selecting in the tree sends SET_CURRENT_OBJECT, and a cursor change selects the
 * matching items; _isShowingSelection stops these two paths from feeding each other. A drag starts
 * once the pointer passes the system drag distance and CanDragObject accepts every selected
 * object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using telrara.Buses;
using telrara.Info;
using telrara.Objects;
using telrara.Utils.Tree;

using TreeViewMultiSelect;
using TreeViewMultiSelect.ViewModel;

namespace telrara.Views
{
    /// <summary>
    /// Дерево объектов модели с множественным выделением, поиском по имени, контекстным меню
    /// (запрос с параметром "Menu") и перетаскиванием (формат "telraraObjectFormat").
    /// </summary>
    public abstract class CTreeViewMultiSelect : CView
    {
        public const string DragFormat = "telraraObjectFormat";

        /// <summary>
        /// Type names as given by GetType().Name, without namespace; an empty set means every
        /// object is shown.
        /// </summary>
        private readonly HashSet<string> _classNames = new HashSet<string>();
        private readonly ObservableCollection<TreeItemViewModel> _roots = new ObservableCollection<TreeItemViewModel>();
        /// <summary>
        /// Maps each object to its tree item for the current build only; every rebuild clears and
        /// refills it, so it holds only items that passed the filter.
        /// </summary>
        private readonly Dictionary<IObject, TreeItemViewModel> _items = new Dictionary<IObject, TreeItemViewModel>();
        /// <summary>
        /// Expanded objects are kept here across rebuilds because the items themselves are
        /// recreated each time.
        /// </summary>
        private readonly HashSet<IObject> _expanded = new HashSet<IObject>();
        /// <summary>
        /// Objects selected in the tree, reapplied after each rebuild.
        /// </summary>
        private readonly List<IObject> _selected = new List<IObject>();
        private MultiSelectTreeView _tree;
        private string _filter = string.Empty;
        /// <summary>
        /// Zero means no context-menu query is sent.
        /// </summary>
        private int _contextMenuQueryCode;
        private Point _dragStart;
        /// <summary>
        /// _wasBuilt stays false until the first rebuild, so IsTreeNodeExpandByDefault applies only
        /// to that first build.
        /// </summary>
        private bool _isUpdatePending, _isShowingSelection, _wasBuilt;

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
            if (control is MultiSelectTreeView tree)
            {
                _tree = tree;
                _tree.ItemsSource = _roots;
                _tree.SelectionChanged += (s, e) => onSelectionChanged();
                // The press position is the origin from which onMouseMove measures the drag
                // distance.
                _tree.PreviewMouseLeftButtonDown += (s, e) => _dragStart = e.GetPosition(_tree);
                _tree.PreviewMouseMove += onMouseMove;
                _tree.Drop += onTrvDrop;
                // The query handler fills this menu through the "Menu" parameter; if it stays
                // empty, marking the event handled keeps WPF from opening an empty menu.
                _tree.ContextMenu = new ContextMenu();
                _tree.ContextMenuOpening += (s, e) =>
                {
                    if (_contextMenuQueryCode != 0) MessageBus.sendQuery(_contextMenuQueryCode, "Menu", _tree.ContextMenu);
                    if (_tree.ContextMenu.Items.Count == 0) e.Handled = true;
                };
            }
            else if (control is TextBox search)
            {
                // Every text change asks for a rebuild; the pending flag in update merges a burst
                // of keystrokes into one.
                search.TextChanged += (s, e) => { _filter = search.Text.Trim(); update(); };
            }
        }

        protected virtual bool CanDragObject(object dragObject)
        {
            // Returning false means no drag starts unless a subclass overrides this.
            return false;
        }

        protected virtual void onTrvDrop(object sender, DragEventArgs e)
        {
        }

        protected virtual IComparer<CTreeItem> GetTreeNodeObjectComparer()
        {
            // Null keeps the model's object order at each level.
            return null;
        }

        public override void update()
        {
            if (_tree == null || _isUpdatePending) return;
            _isUpdatePending = true;
            // Background priority lets pending messages finish first, so they end in one rebuild.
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
                // A CGroupObject cursor stands for its members, and no cursor gives an empty
                // selection.
                List<IObject> objects = current is CGroupObject group ? group.getObjects().ToList() : current != null ? new List<IObject> { current } : new List<IObject>();
                // Objects of a shown class that have no item yet, such as ones added since the
                // last build, force a rebuild before selecting.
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
            // Expansion is saved before the items are thrown away; an object whose item was
            // collapsed is removed from _expanded.
            foreach (var pair in _items) if (pair.Value.IsExpanded) _expanded.Add(pair.Key); else _expanded.Remove(pair.Key);
            _items.Clear();
            _roots.Clear();
            if (_model == null) return;

            List<IObject> objects = _model.getAllObjects().Where(isShown).ToList();
            var shown = new HashSet<IObject>(objects);
            var children = new Dictionary<IObject, List<IObject>>();
            var roots = new List<IObject>();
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

            createItems(roots, children, null);
            _wasBuilt = true;
            // A copy is passed because showSelection clears _selected before refilling it from the
            // list.
            showSelection(_selected.ToList());
        }

        /// <summary>
        /// Returns whether any item was kept at this level, which tells the caller that its own
        /// node has visible descendants.
        /// </summary>
        private bool createItems(List<IObject> objects, Dictionary<IObject, List<IObject>> children, TreeItemViewModel parent)
        {
            IComparer<CTreeItem> comparer = GetTreeNodeObjectComparer();
            if (comparer != null)
                objects = objects.Select(o => new CTreeItem(o)).OrderBy(i => i, comparer).Select(i => (IObject)i.LinkedObject).ToList();

            bool any = false;
            foreach (IObject obj in objects)
            {
                var item = new TreeItemViewModel(obj.ObviousName, obj, parent);
                // Children are built first, so an object that fails the filter still stays when
                // one of its descendants matches.
                bool hasChildren = children.TryGetValue(obj, out List<IObject> list) && createItems(list, children, item);
                // Example: the filter "wall" matches "Outer Wall" regardless of case; with no
                // filter every object matches.
                bool matches = string.IsNullOrEmpty(_filter) || (obj.ObviousName ?? string.Empty).IndexOf(_filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
                if (!matches && !hasChildren)
                {
                    parent?.Children.Remove(item);
                    continue;
                }
                if (parent == null) _roots.Add(item);
                // While filtering, every kept node is expanded so that matches are visible;
                // otherwise the saved state is used.
                item.IsExpanded = !string.IsNullOrEmpty(_filter) || _expanded.Contains(obj) || (obj.IsTreeNodeExpandByDefault && !_wasBuilt);
                // Only kept objects get an entry, so selection and cursor lookups ignore objects
                // that were filtered out.
                _items[obj] = item;
                any = true;
            }
            return any;
        }

        private void showSelection(List<IObject> objects)
        {
            _selected.Clear();
            // Objects without an item, of a hidden class or filtered out, are dropped from the
            // selection.
            _selected.AddRange(objects.Where(_items.ContainsKey));
            foreach (IObject obj in _selected)
                for (IObject parent = obj.getParent(); parent != null; parent = parent.getParent())
                    if (_items.TryGetValue(parent, out TreeItemViewModel parentItem)) parentItem.IsExpanded = true;
            // The flag makes onSelectionChanged ignore selection events raised while SelectItems
            // runs, so showing the cursor is not sent back to the model.
            _isShowingSelection = true;
            _tree.SelectItems(_selected.Select(o => _items[o]).ToList());
            _isShowingSelection = false;
        }

        /// <summary>
        /// Выделение в дереве становится текущим объектом модели (несколько объектов - группой).
        /// </summary>
        private void onSelectionChanged()
        {
            if (_isShowingSelection || _model == null) return;
            List<IObject> objects = _tree.SelectedItems.Select(i => (IObject)i.Tag).ToList();
            _selected.Clear();
            _selected.AddRange(objects);
            // An empty selection leaves the model cursor unchanged.
            if (objects.Count == 0) return;
            IObject cursor = objects.Count > 1 ? new CGroupObject(objects) : objects[0];
            if (cursor != getCurrentObject()) MessageBus.sendQuery((int)QueryCode.SET_CURRENT_OBJECT, "Object", cursor);
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            // No drag unless the left button is down, something is selected and CanDragObject
            // accepts every selected object.
            if (e.LeftButton != MouseButtonState.Pressed || _selected.Count == 0 || !_selected.All(CanDragObject)) return;
            Vector offset = e.GetPosition(_tree) - _dragStart;
            // Waiting continues only while both offsets stay under the system minimums. For
            // example, with a 4 px horizontal minimum, a 5 px sideways move starts the drag.
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            IObject dragged = _selected.Count > 1 ? new CGroupObject(_selected.ToList()) : _selected[0];
            // The data is the single object, or a CGroupObject of all selected objects, stored
            // under DragFormat.
            DragDrop.DoDragDrop(_tree, new DataObject(DragFormat, dragged), DragDropEffects.Move);
        }
    }
}
