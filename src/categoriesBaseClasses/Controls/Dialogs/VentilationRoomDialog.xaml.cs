/*
 * Modal dialog for choosing the rooms that a ventilation room extracts air from. On the left, a
 * tree built from the model's buildings and their child objects is filtered by a search box with
 * case and whole-word options. On the right, lstRooms shows SelectedRooms grouped under their
 * parent objects and is rebuilt after each change. SelectedRooms starts as a copy of the room's
 * current extract list, and Add and Remove edit only that copy, which the dialog does not write
 * back. The enabled state of the Add and Remove buttons is recomputed from two predicates after
 * every selection, search or list change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using telrara.Buses;
using telrara.Objects;

using categories.BaseClasses;

namespace categories.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для VentilationRoomDialog.xaml
    /// </summary>
    public partial class VentilationRoomDialog : Window
    {
        private readonly IRoom _ventRoom;
        public List<IRoom> SelectedRooms;

        public VentilationRoomDialog(IRoom ventRoom)
        {
            InitializeComponent();
            DataContext = this;

            _ventRoom = ventRoom;
            // ToList builds a new list, so adding and removing here leaves the room's own
            // collection untouched; Cast throws if any value is not an IRoom.
            SelectedRooms = _ventRoom.RoomsThatVentilationExtractingFrom.Values.Cast<IRoom>().ToList();

            // The tree is still empty here, so Add starts disabled.
            btnAdd.IsEnabled = IsBtnAddEnabled;
            btnRemove.IsEnabled = IsBtnRemoveEnabled;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = ConfigBus.UIScale;
            // Minimum sizes are multiplied by the scale: with a scale of 1.5, a minimum width of
            // 200 becomes 300.
            midRow.MinHeight *= scale;
            treeView.MinWidth *= scale;
            lstRooms.MinWidth *= scale;
            Resources["UIScale"] = scale;

            var buildings = _ventRoom.Model.getObjectsCastSorted<IBuilding>();
            foreach (var building in buildings)
                treeView.Items.Add(createTreeItem(building));

            Update();
        }

        private void Update()
        {
            UpdateTree();
            UpdateRoomsList();
            tbSearchText.Focus();
        }

        /// <summary>
        /// Обновляет дерево объектов в соответствии с командами поиска пользователя.
        /// </summary>
        private void UpdateTree()
        {
            string searchPattern = tbSearchText.Text;
            // Case-sensitive search compares with InvariantCulture; otherwise the comparison
            // ignores case.
            StringComparison comparisonType = cbIsCaseSensitive.IsChecked.GetValueOrDefault() ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;
            Func<string, bool> isMatch;
            // A blank pattern shows every room. Whole-word mode compares the full name, so "101"
            // matches the name "101" but not "Room 101", while substring mode matches both.
            if (string.IsNullOrWhiteSpace(searchPattern))
                isMatch = (_) => true;
            else if (cbIsWholeWord.IsChecked.GetValueOrDefault())
                isMatch = (objName) => string.Equals(objName, searchPattern, comparisonType);
            else
                isMatch = (objName) => objName.IndexOf(searchPattern, comparisonType) >= 0;

            // The delegate is declared as null first so that the lambda can call itself
            // recursively.
            Action<TreeViewItem> filterItems = null;
            filterItems = (parentItem) =>
            {
                foreach (TreeViewItem item in parentItem.Items)
                {
                    // Only room items are shown or hidden. Other items, such as buildings and
                    // blocks, always stay visible, even with no matching rooms, and their children
                    // are filtered in turn.
                    if (item.Tag is IRoom room)
                        item.Visibility = isMatch(room.Name) ? Visibility.Visible : Visibility.Collapsed;
                    else
                        filterItems(item);
                }
            };

            foreach (TreeViewItem item in treeView.Items)
            {
                filterItems(item);
                // Only top-level items are expanded here; nested items keep their state.
                item.IsExpanded = true;
            }
        }
        
        /// <summary>
        /// Обновляет список выбранных для отбора грязного воздуха помещений.
        /// </summary>
        private void UpdateRoomsList()
        {
            // The list is rebuilt from scratch and sorted by header.
            lstRooms.Items.Clear();
            lstRooms.Items.SortDescriptions.Clear();
            lstRooms.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            // Maps each parent object to its group item, so rooms that share a parent are placed
            // under one item per rebuild.
            Dictionary<IObject, TreeViewItem> parentItems = new Dictionary<IObject, TreeViewItem>();

            foreach (IRoom selectedRoom in SelectedRooms)
            {
                var roomItem = new TreeViewItem
                {
                    Header = selectedRoom.Name,
                    Tag = selectedRoom
                };
                getParentItem(selectedRoom).Items.Add(roomItem);
            }

            lstRooms.Items.Refresh();

            // Creates group items upward as needed. For a room R with parent P whose parent T has
            // no parent, T is added to lstRooms, P under T, and R under P.
            TreeViewItem getParentItem(IObject obj)
            {
                IObject parent = obj.getParent();
                // Each selected room must have a parent, since Dictionary rejects a null key.
                if (parentItems.TryGetValue(parent, out TreeViewItem parentItem))
                    return parentItem;

                parentItem = new TreeViewItem
                {
                    Header = parent.Name,
                    Tag = parent,
                    IsExpanded = true
                };
                parentItem.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
                // The item is registered before the recursion, so later siblings find it.
                parentItems.Add(parent, parentItem);

                if (parent.getParent() == null)
                    lstRooms.Items.Add(parentItem);
                else
                {
                    var siblingItems = getParentItem(parent).Items;
                    siblingItems.Add(parentItem);
                    // Refresh reapplies the header sort after the insert.
                    siblingItems.Refresh();
                }

                return parentItem;
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) =>
            btnAdd.IsEnabled = IsBtnAddEnabled;
        
        /// <summary>
        /// A double-click adds the selected room only when Add is currently allowed.
        /// </summary>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (btnAdd.IsEnabled)
                BtnAdd_Click(sender, e);
        }

        private void LstRooms_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) =>
            btnRemove.IsEnabled = IsBtnRemoveEnabled;

        /// <summary>
        /// Определяет, можно ли в данный момент добавить помещение в список.
        /// </summary>
        private bool IsBtnAddEnabled => treeView.SelectedItem is TreeViewItem item
            && item.Tag is IRoom room
            && !SelectedRooms.Contains(room);

        /// <summary>
        /// Определяет, можно ли в данный момент удалить помещение из списка.
        /// </summary>
        private bool IsBtnRemoveEnabled => lstRooms.SelectedItem is TreeViewItem item
            && item.Tag is IRoom;

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem is TreeViewItem item
                && item.Tag is IRoom selectedRoom)
            {
                SelectedRooms.Add(selectedRoom);
                UpdateRoomsList();
                // The room just added is now in the list, so Add is off, which matches what
                // IsBtnAddEnabled would return.
                btnAdd.IsEnabled = false;
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lstRooms.SelectedItem is TreeViewItem item
                && item.Tag is IRoom selectedRoom)
            {
                SelectedRooms.Remove(selectedRoom);
                UpdateRoomsList();
                // The rebuild discards the previously selected item, so the state is recomputed
                // rather than assumed.
                btnRemove.IsEnabled = IsBtnRemoveEnabled;
            }
        }

        private void TbSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTree();
            btnAdd.IsEnabled = IsBtnAddEnabled;
            btnRemove.IsEnabled = IsBtnRemoveEnabled;
        }

        /// <summary>
        /// Passes null event arguments, which TbSearchText_TextChanged does not read.
        /// </summary>
        private void CbIsWholeWord_Click(object sender, RoutedEventArgs e) =>
            TbSearchText_TextChanged(sender, null);
        
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private TreeViewItem createTreeItem(IObject obj)
        {
            TreeViewItem item = new TreeViewItem
            {
                Header = obj.Name,
                Tag = obj
            };

            // Only blocks get children. The dialog's own room and other ventilation rooms are left
            // out, so they cannot be chosen, while non-room children are always added.
            if (obj is IBlock block)
            {
                var childs = block.getChildsCast<IObject>();
                // Children are sorted in place with the shared object comparer before their items
                // are created.
                childs.Sort(CategoriesObjectComparer.GetInstance());
                foreach (IObject child in childs)
                    if (!(child is IRoom r)
                        || (r != _ventRoom
                        && !r.RoomFeature.IsVentilationRoom()))
                        item.Items.Add(createTreeItem(child));
            }

            return item;
        }
    }
}
