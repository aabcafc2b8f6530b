/*
 * Lets the user link each space read from an IFC file to an existing project room or to a new
 * room, and choose how new rooms are named and categorized. Loading builds one mapping row per
 * space and fills each row's room combo box. A combo selection is written back into its row, which
 * then drives the duplicate flags, the warning icons and the status counters. Auto-match and reset
 * change the rows first and then refresh the combo boxes from them. OK blocks duplicates in match
 * mode and packs the rows and settings into Result for the caller.
 */
using categories.BIM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;
using categories.BaseClasses;
using telrara;

namespace categories.BIM
{
    // ═════════════════════════════════════════════════════════════
    //  ДИАЛОГ СОПОСТАВЛЕНИЯ IFC
    // ═════════════════════════════════════════════════════════════
    public partial class IfcRoomMappingDialog : Window
    {
        /// <summary>
        /// Spaces in file order; row i of _items wraps _ifcSpaces[i].
        /// </summary>
        private readonly List<IfcRoomDto> _ifcSpaces;
        /// <summary>
        /// Rooms offered in every combo box and the pool that auto-match draws from.
        /// </summary>
        private readonly List<categories.BaseClasses.IRoom> _currentRooms;
        /// <summary>
        /// Grid rows, one per IFC space, in the same order as _ifcSpaces; their SelectedRoom values
        /// are the source of truth for duplicates, status and the final result.
        /// </summary>
        private readonly ObservableCollection<IfcMappingItem> _items = new ObservableCollection<IfcMappingItem>();
        private readonly string _ifcFileName;

        /// <summary>
        /// Stays null unless OK succeeds, so callers should read it only when ShowDialog returns
        /// true.
        /// </summary>
        public IfcImportResult Result { get; private set; }

        public IfcRoomMappingDialog(
            List<IfcRoomDto> ifcSpaces,
            string ifcFileName,
            List<categories.BaseClasses.IRoom> projectRooms)
        {
            InitializeComponent();
            _ifcSpaces = ifcSpaces;
            _ifcFileName = ifcFileName;
            _currentRooms = projectRooms;

            // Bindings in the XAML resolve against the dialog itself.
            DataContext = this;
            Owner = Application.Current.MainWindow;

            // Масштабируем под UI-масштаб
            double scale = telrara.Buses.ConfigBus.UIScale;
            // Published as a resource so XAML can scale fonts and sizes; the window dimensions are
            // multiplied once here, e.g. a width of 800 at scale 1.25 becomes 1000.
            Resources["UIScale"] = scale;
            Width *= scale;
            Height *= scale;
            MinWidth *= scale;
            MinHeight *= scale;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid and combo boxes are filled only after the window has loaded, under a wait
            // cursor.
            telrara.Common.WaitCursor.Run(this, () => LoadSpaces());
        }

        private void LoadSpaces()
        {
            tbFileName.Text = "Файл: " + Path.GetFileName(_ifcFileName);
            tbIfcCount.Text = $"В IFC: {_ifcSpaces.Count}";

            // With no project rooms there is nothing to match against, so only the
            // create-new-building mode is left available.
            if (_currentRooms.Count == 0)
            {
                rbCreateNewBuilding.IsChecked = true;
                rbMatchRooms.IsEnabled = false;
            }

            // Категория для всех
            cbRoomCategory.ItemsSource = new[]
            {
                TRoomCategory.rcUnknown, TRoomCategory.rcA, TRoomCategory.rcB,
                TRoomCategory.rcV1, TRoomCategory.rcV2, TRoomCategory.rcV3, TRoomCategory.rcV4,
                TRoomCategory.rcG, TRoomCategory.rcD, TRoomCategory.rcUnavailable
            }.Select(c => new { Value = c, Display = c.ToLocalizedString() }).ToList();
            cbRoomCategory.DisplayMemberPath = "Display";
            cbRoomCategory.SelectedValuePath = "Value";
            // Unknown is the preselected default category applied to every created room at OK.
            cbRoomCategory.SelectedValue = TRoomCategory.rcUnknown;

            // Строки
            for (int i = 0; i < _ifcSpaces.Count; i++)
            {
                // Index is 1-based for display; every row starts unmatched, meaning "create new".
                _items.Add(new IfcMappingItem
                {
                    Index = i + 1,
                    Source = _ifcSpaces[i],
                    SelectedRoom = null,
                });
            }

            // Rows appear only after this binding; combo boxes in rows not yet generated are
            // filled later by CmbRoom_Loaded.
            dgMappings.ItemsSource = _items;

            UpdateRoomsForFilter();
            UpdateStatus();
            UpdatePatternPreview();
        }

        private void UpdateRoomsForFilter()
        {
            tbProjectCount.Text = $"В проекте: {_currentRooms.Count}";
            // Rows whose containers or combo boxes do not exist yet are skipped here and filled
            // when their combo box loads.
            RefreshAllComboBoxes();
        }

        /// <summary>Обновляет ItemsSource всех ComboBox из текущего _currentRooms</summary>
        private void RefreshAllComboBoxes()
        {
            foreach (var item in _items)
            {
                var dgRow = dgMappings.ItemContainerGenerator
                    .ContainerFromItem(item) as DataGridRow;
                if (dgRow == null) continue;

                var cmb = FindVisualChild<ComboBox>(dgRow);
                if (cmb == null) continue;

                FillComboBox(cmb, item);
            }
        }

        /// <summary>Заполняет ComboBox и восстанавливает выбор из item.SelectedRoom</summary>
        private void FillComboBox(ComboBox cmb, IfcMappingItem item)
        {
            // Option 0 is always "create new" with a null Room, so a null SelectedRoom maps back
            // to it.
            if (cmb == null || item == null) return;

            var opts = new List<RoomOption>
            {
                new RoomOption { DisplayName = "— Создать новое", Room = null }
            };
            foreach (var r in _currentRooms)
            {
                // Each option is labelled "building. room" so that rooms with the same name in
                // different buildings can be told apart.
                var bn = r.getObjectCast<IBuilding>().Name + ". " + r.Name;
                opts.Add(new RoomOption { DisplayName = bn, Room = r });
            }
            // Replacing ItemsSource drops the old selection; the row's SelectedRoom is then
            // restored, and the combo falls back to index 0 if nothing is selected.
            cmb.ItemsSource = opts;

            // Восстановить выбор из item.SelectedRoom
            cmb.SelectedItem = opts.FirstOrDefault(o => o.Room == item.SelectedRoom)
                            ?? cmb.SelectedItem;

            if (cmb.SelectedItem == null)
                cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Fires when a row's combo box is realized, including rows scrolled into view later, so
        /// every visible combo gets its options.
        /// </summary>
        private void CmbRoom_Loaded(object sender, RoutedEventArgs e)
        {
            var cmb = sender as ComboBox;
            if (cmb == null) return;
            var item = cmb.DataContext as IfcMappingItem;
            if (item == null) return;
            FillComboBox(cmb, item);
        }

        private void CmbRoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;
            if (cmb == null) return;
            var item = cmb.DataContext as IfcMappingItem;
            if (item == null) return;
            var sel = cmb.SelectedItem as RoomOption;
            if (sel == null) return;

            // The row object, not the combo box, holds the choice; the other views are recomputed
            // from the rows afterwards.
            item.SelectedRoom = sel.Room;

            UpdateDuplicateFlags();
            UpdateStatus();
            UpdateWarningVisibility(cmb);
        }

        /// <summary>Видимость иконки ⚠ в ячейке, где только что был изменён выбор</summary>
        private void UpdateWarningVisibility(ComboBox cmb)
        {
            // Relies on the cell template putting the combo box and the warning TextBlock in one
            // Grid, with the TextBlock as its second child.
            var grid = cmb.Parent as Grid;
            if (grid == null || grid.Children.Count < 2) return;
            var tb = grid.Children[1] as TextBlock;
            if (tb == null) return;
            var item = cmb.DataContext as IfcMappingItem;
            if (item == null) return;
            tb.Visibility = item.HasDuplicate ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateDuplicateFlags()
        {
            // Flags are rebuilt from scratch on each call, so clearing a choice also clears a
            // stale warning.
            foreach (var item in _items)
                item.HasDuplicate = false;

            // Groups rows by chosen room; if rows 1 and 3 both pick room R, usage[R] holds two
            // rows and both are flagged.
            var usage = new Dictionary<categories.BaseClasses.IRoom, List<IfcMappingItem>>();
            foreach (var item in _items)
            {
                if (item.SelectedRoom == null) continue;
                if (!usage.ContainsKey(item.SelectedRoom))
                    usage[item.SelectedRoom] = new List<IfcMappingItem> { item };
                else
                    usage[item.SelectedRoom].Add(item);
            }

            foreach (var kv in usage)
            {
                if (kv.Value.Count <= 1) continue;
                foreach (var it in kv.Value)
                    it.HasDuplicate = true;
            }

            // Обновить видимость иконок
            foreach (var d in dgMappings.Items)
            {
                var dgRow = dgMappings.ItemContainerGenerator
                    .ContainerFromItem(d) as DataGridRow;
                if (dgRow == null) continue;
                var cmb = FindVisualChild<ComboBox>(dgRow);
                if (cmb != null) UpdateWarningVisibility(cmb);
            }
        }

        private void UpdateStatus()
        {
            // Unmatched rows count as new rooms: 10 rows with 7 matched gives "Сопоставлено: 7 из
            // 10" and 3 to be created.
            int matched = _items.Count(i => i.SelectedRoom != null);
            int total = _items.Count;
            tbMatchedCount.Text = $"Сопоставлено: {matched} из {total}";
            tbStatus.Text = matched == total
                ? "Все помещения сопоставлены"
                : $"{total - matched} помещений будут созданы как новые";
        }

        private string GetSelectedPattern()
        {
            var item = cbPattern.SelectedItem as System.Windows.Controls.ComboBoxItem;
            // "NameLongName" is the fallback when nothing is selected or the item's Tag is not a
            // string.
            if (item == null) return "NameLongName";
            return (item.Tag as string) ?? "NameLongName";
        }

        private void Pattern_Changed(object sender, RoutedEventArgs e)
        {
            // The handler can run while the XAML is still loading, before the named controls are
            // assigned.
            if (rbSepDot == null || rbSepDash == null) return;
            var pattern = GetSelectedPattern();
            // The separator only matters for the patterns that join both fields, so the radio
            // buttons are disabled for the single-field ones.
            bool needsSep = pattern == "NameLongName" || pattern == "LongNameName";
            rbSepDot.IsEnabled = needsSep;
            rbSepDash.IsEnabled = needsSep;
            UpdatePatternPreview();
        }

        private void UpdatePatternPreview()
        {
            if (tbPattern == null) return;
            var pattern = GetSelectedPattern();
            var sep = rbSepDot.IsChecked == true ? ". " : " - ";
            // The preview uses the first IFC space, or placeholder words when the file has none;
            // with a dot separator, name "101" and long name "Hall" gives «101. Hall».
            var sample = _ifcSpaces.FirstOrDefault();
            string name = sample?.Name ?? "Название";
            string ln = sample?.LongName ?? "Номер";

            switch (pattern)
            {
                case "NameOnly": tbPattern.Text = $"«{name}»"; break;
                case "LongNameOnly": tbPattern.Text = $"«{ln}»"; break;
                case "NameLongName": tbPattern.Text = $"«{name}{sep}{ln}»"; break;
                case "LongNameName": tbPattern.Text = $"«{ln}{sep}{name}»"; break;
            }
        }
        private void RBMode_Checked(object sender, RoutedEventArgs e)
        {
            // Matching controls and the grid are usable only in match mode.
            bool match = rbMatchRooms.IsChecked == true;
            if (btnAutoMatch != null) btnAutoMatch.IsEnabled = match;
            if (btnReset != null) btnReset.IsEnabled = match;
            if (dgMappings != null) dgMappings.IsEnabled = match;
        }

        private void CbBuildingFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRoomsForFilter();
            UpdateDuplicateFlags();
            UpdateStatus();
        }

        private void BtnAutoMatch_Click(object sender, RoutedEventArgs e)
        {
            telrara.Common.WaitCursor.Run(this, () => AutoMatch());
        }

        private void AutoMatch()
        {
            // Rooms already chosen by hand are excluded from the pool, so auto-match does not
            // reuse them.
            var taken = new System.Collections.Generic.HashSet<categories.BaseClasses.IRoom>(
                _items.Where(i => i.SelectedRoom != null).Select(i => i.SelectedRoom));
            var remaining = _currentRooms
                .Where(r => !taken.Contains(r))
                .ToList();

            // Only unmatched rows are sent to the matcher; manual choices are kept.
            var unmatched = _items.Where(i => i.SelectedRoom == null).ToList();
            var result = IfcRoomMatcher.Match(
                unmatched.Select(i => i.Source).ToList(),
                remaining);

            for (int k = 0; k < unmatched.Count; k++)
            {
                // The result is read in parallel with unmatched, so it must have an entry per
                // unmatched row; a null entry leaves that row unmatched.
                if (result[k] != null)
                    unmatched[k].SelectedRoom = result[k];
            }

            UpdateDuplicateFlags();
            // Combo boxes are refreshed after the rows change, because assigning SelectedRoom here
            // does not update their selection.
            RefreshAllComboBoxes();
            UpdateStatus();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            telrara.Common.WaitCursor.Run(this, () =>
            {
                // Returns every row to "create new".
                foreach (var item in _items) { item.SelectedRoom = null; }
                UpdateDuplicateFlags();
                RefreshAllComboBoxes();
                UpdateStatus();
            });
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (rbMatchRooms.IsChecked == true)
            {
                // Flags are recomputed so that the check uses the current selections and the
                // highlighted rows match the message.
                UpdateDuplicateFlags();
                if (_items.Any(i => i.HasDuplicate))
                {
                    MessageBox.Show(
                        "Одно помещение не может быть сопоставлено нескольким помещениям IFC.\n"
                        + "Исправьте выделенные строки.",
                        "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            string filterBuildingId = null;
            var pattern = GetSelectedPattern();
            var sep = rbSepDot.IsChecked == true ? ". " : " - ";
            var defaultCategory = (TRoomCategory)cbRoomCategory.SelectedValue;

            // One mapping per row, in row order; a null TargetRoom means the room will be created.
            Result = new IfcImportResult
            {
                CreateNewBuilding = rbCreateNewBuilding.IsChecked == true,
                SourceBuildingId = filterBuildingId,
                RoomNamePattern = pattern,
                RoomNameSeparator = sep,
                Mappings = _items.Select(i => new IfcRoomMapping
                {
                    Source = i.Source,
                    TargetRoom = i.SelectedRoom,
                    CategoryByUser = BIM.IfcSpaceUseCodes.IsNonCategorized(i.Source.SpaceUseCode)
                        ? TRoomCategory.rcUnavailable
                        : defaultCategory,
                }).ToList()
            };

            // Setting DialogResult ends ShowDialog with true, which tells the caller that Result
            // is filled.
            DialogResult = true;
            Close();
        }

        // ── Утилита: найти визуальный элемент в DataGrid ──────────
        private static T FindVisualChild<T>(System.Windows.DependencyObject parent)
            where T : System.Windows.DependencyObject
        {
            // Depth-first search that returns the first T it finds, checking each child before
            // that child's own descendants; in a row this is the first combo box in the visual
            // tree.
            for (int i = 0;
                i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
                i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T) return (T)child;
                var result = FindVisualChild<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
