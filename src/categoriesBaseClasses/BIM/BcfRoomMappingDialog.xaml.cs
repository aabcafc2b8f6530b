/*
 * Dialog that lists every room under the given buildings, lets the user pick rooms for export and
 * create an IFC identification for a room that lacks one. On OK it returns the picks as IfcRoomDto
 * objects. On load, the building tree is walked recursively into one BcfRoomViewModel per room,
 * and the rows are shown grouped by building name. Each view model computes its own effective
 * selection from three flags, and the dialog recounts the selection whenever a row reports an
 * IsSelected change. The format combo box choice is kept in SelectedFormat for the caller.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using categories.BaseClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace categories.BIM
{
	public class BcfRoomViewModel : INotifyPropertyChanged
	{
        public IRoom Room { get; set; }
		public string BuildingName { get; set; }
		public string Name { get; set; }

		private string _ifcGuid;
		public string IfcGuid
		{
			get => _ifcGuid;
			set { _ifcGuid = value; OnPropertyChanged("IfcGuid"); }
		}

		private string _ifcName;
		public string IfcName
		{
			get => _ifcName;
			// Both name setters also raise DisplayName, so a bound cell refreshes when either part
			// changes.
			set { _ifcName = value; OnPropertyChanged("IfcName"); OnPropertyChanged("DisplayName"); }
		}

		private string _ifcLongName;
		public string IfcLongName
		{
			get => _ifcLongName;
			set { _ifcLongName = value; OnPropertyChanged("IfcLongName"); OnPropertyChanged("DisplayName"); }
		}

		/// <summary>
		/// For example, IfcName "101" with IfcLongName "Office" gives "101 (Office)"; with an empty
		/// long name the result is just "101".
		/// </summary>
		public string DisplayName => string.IsNullOrEmpty(IfcLongName)
			? IfcName
			: $"{IfcName} ({IfcLongName})";

		public string Category { get; set; }
		private string _bboxData;
		public string BBoxData

		{
			get => _bboxData;
			set
			{
				_bboxData = value; OnPropertyChanged("BBoxData");
			}
		}

		/// <summary>
		/// _isSelected starts true, so every eligible room begins selected. It holds the user's
		/// choice, not the effective state shown by IsSelected.
		/// </summary>
		private bool _isSelected = true;
		private bool _hasIfcIdentification;
		private bool _hasValidCategory;
		private bool _isIfcIdentificationRequired = true;

		public bool HasIfcIdentification
		{
			get => _hasIfcIdentification;
			set
			{
				if (_hasIfcIdentification == value) return;
				_hasIfcIdentification = value;
				OnPropertyChanged("HasIfcIdentification");
				OnPropertyChanged("IsSelected");
				OnPropertyChanged("IsCheckBoxEnabled");
				// Gaining an identification re-selects the row through TryAutoSelect. Losing one
				// leaves _isSelected unchanged, and the row is hidden only by the getter.
				if (value) TryAutoSelect();
			}
		}

		public bool HasValidCategory
		{
			get => _hasValidCategory;
			set
			{
				if (_hasValidCategory == value) return;
				_hasValidCategory = value;
				OnPropertyChanged("HasValidCategory");
				OnPropertyChanged("IsSelected");
				if (value) TryAutoSelect();
			}
		}

		private void TryAutoSelect()
		{
			// Re-selects only when the row has just become eligible: identification present or not
			// required, a valid category, and currently deselected.
			if ((!_isIfcIdentificationRequired || _hasIfcIdentification) && _hasValidCategory && !_isSelected)
			{
				_isSelected = true;
				OnPropertyChanged("IsSelected");
			}
		}

		public bool IsIfcIdentificationRequired
		{
			get => _isIfcIdentificationRequired;
			set
			{
				if (_isIfcIdentificationRequired == value) return;
				_isIfcIdentificationRequired = value;
				OnPropertyChanged("IsIfcIdentificationRequired");
				OnPropertyChanged("IsSelected");
				OnPropertyChanged("IsCheckBoxEnabled");
			}
		}

		/// <summary>
		/// Активен ли чекбокс (без IFC-привязки при ifcRequired — нельзя выделить)
		/// </summary>
		public bool IsCheckBoxEnabled => _isIfcIdentificationRequired ? _hasIfcIdentification : true;

		public bool IsSelected
		{
			// For example, with identification required, no identification, and _isSelected true,
			// the getter returns false; the stored flag survives until eligibility returns.
			get => _isSelected && (_isIfcIdentificationRequired ? _hasIfcIdentification : true) && _hasValidCategory;
			set
			{
				// Clicks on an ineligible row are ignored, so the stored choice can't change while
				// the checkbox state is forced.
				if ((_isIfcIdentificationRequired && !_hasIfcIdentification) || !_hasValidCategory) return;
				if (_isSelected == value) return;
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	public partial class BcfRoomMappingDialog : Window
	{
		private readonly List<IBuilding> _buildings;
		private readonly bool _isIfcIdentificationRequired;
		public List<IfcRoomDto> SelectedRooms { get; private set; }

		private readonly ObservableCollection<BcfRoomViewModel> _items
			= new ObservableCollection<BcfRoomViewModel>();

		public IdsExportFormat SelectedFormat { get; private set; } = IdsExportFormat.Moscow;

		public BcfRoomMappingDialog(List<IBuilding> buildings, bool isIfcIdentificationRequired = true)
		{
			InitializeComponent();
			_buildings = buildings;
			_isIfcIdentificationRequired = isIfcIdentificationRequired;
			// The dialog binds to itself and is owned by the main window.
			this.DataContext = this; Owner = Application.Current.MainWindow;;

            // Sizes from the XAML are multiplied by the UI scale. For example, a scale of 1.25
            // turns a width of 800 into 1000. The scale is also put in resources under "UIScale"
            // for the XAML to use.
            double UIScale = ConfigBus.UIScale;
            this.Resources["UIScale"] = UIScale;
            this.Width *= UIScale;
            this.Height *= UIScale;
            this.MinWidth *= UIScale;
            this.MinHeight *= UIScale;
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WaitCursor.Run(this, LoadRooms);
		}

		private void LoadRooms()
		{
			int totalRooms = 0, withIfc = 0;
			foreach (var b in _buildings)
				CollectRooms(b, ref totalRooms, ref withIfc);

			tbInfo.Text = $"Зданий: {_buildings.Count}, помещений: {totalRooms}, с IFC-привязкой: {withIfc}";

			// Rows are grouped through the default collection view rather than the raw collection,
			// so the grouping lives on the view.
			var view = CollectionViewSource.GetDefaultView(_items);
			view.GroupDescriptions.Add(new PropertyGroupDescription("BuildingName"));
			dgMappings.ItemsSource = view;

			UpdateStatus();
			UpdateFormatDisplay();
			// Handlers are attached only after all rows exist and the status is set, so later
			// IsSelected changes keep the "selected of total" text current.
			foreach (var item in _items)
				item.PropertyChanged += Item_PropertyChanged;
		}

		/// <summary>
		/// Скрывает блок выбора формата IDS (для BCF-экспорта)
		/// </summary>
		public void HideFormatPanel()
		{
			brdFormat.Visibility = Visibility.Collapsed;
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSelected")
				UpdateStatus();
		}

		private void UpdateStatus()
		{
			var sel = _items.Count(i => i.IsSelected);
			var total = _items.Count;
			tbStatus.Text = $"Выбрано: {sel} из {total}";
		}

		private void BtnAddBimProps_Click(object sender, RoutedEventArgs e)
		{
			// The button sits inside a grid row, so the row's view model comes from the button's
			// DataContext.
			if (!(sender is Button btn) || !(btn.DataContext is BcfRoomViewModel vm)) return;

			var dlg = new IfcIdentificationDialog();
			if (!dlg.ShowDialog().GetValueOrDefault()) return;

			// Создаём IfcIdentification через шину сообщений
			CQuery query = new CQuery(1);
			// The identification object is created as a child of the room by sending a query on
			// the message bus; the created object comes back in the "Object" parameter.
			query.setParameter("ClassName", "IfcIdentification");
			query.setParameter("Parent", vm.Room);
			MessageBus.sendQuery(query);
			var ifcId = query.getParameter<IIfcIdentification>("Object");

			if (ifcId != null)
			{
				ifcId.Guid = dlg.Guid;
				// Name and long name overwrite the object's values only when the user entered
				// them, while the Guid is always set.
				if (!string.IsNullOrEmpty(dlg.RoomName)) ifcId.Name = dlg.RoomName;
				if (!string.IsNullOrEmpty(dlg.RoomLongName)) ifcId.LongName = dlg.RoomLongName;
			}

			vm.IfcGuid = dlg.Guid;
			vm.IfcName = dlg.RoomName;
			vm.IfcLongName = dlg.RoomLongName;
			// This flag is set last, so the row becomes eligible, and is auto-selected, only after
			// its IFC fields are filled.
			vm.HasIfcIdentification = true;
		}

		// ── format ──

		private void UpdateFormatDisplay()
		{
			// Guards against a call before the named controls exist, for example a
			// SelectionChanged raised while the XAML is still loading.
			if (cbFormat == null || tbFormatValues == null) return;
			// Index 1 maps to Spb and 2 to Sverdlovsk; any other index, including 0 and -1, falls
			// back to Moscow.
			IdsExportFormat fmt = cbFormat.SelectedIndex == 1 ? IdsExportFormat.Spb :
								  cbFormat.SelectedIndex == 2 ? IdsExportFormat.Sverdlovsk :
								  IdsExportFormat.Moscow;
			SelectedFormat = fmt;

			string propSet  = IdsExport.GetPropertySet(fmt);
			string baseName  = IdsExport.GetBaseName(fmt);
			string dataType  = IdsExport.GetDataType(fmt);
			tbFormatValues.Text = $"PropertySet: {propSet}, BaseName: {baseName}, DataType: {dataType}";
		}

		private void CbFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			UpdateFormatDisplay();
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Only rows whose effective IsSelected is true are exported, each carrying its source
			// room.
			SelectedRooms = _items.Where(i => i.IsSelected).Select(i => new IfcRoomDto
			{
				GlobalId = i.IfcGuid,
				Name = i.IfcName,
				LongName = i.IfcLongName,
				Category = i.Category,
				SourceRoom = i.Room
			}).ToList();
			// With nothing selected, a warning is shown and the dialog stays open, without setting
			// DialogResult.
			if (SelectedRooms.Count == 0)
			{
				MessageBox.Show("Не выбрано ни одного помещения для экспорта.",
					"Экспорт BCF", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			DialogResult = true;
			Close();
		}

		private void CollectRooms(IBlock block, ref int totalRooms, ref int withIfc)
		{
			// Children are visited in CategoriesObjectComparer order. Nested blocks are descended
			// into and only IRoom children become rows.
			foreach (var child in block.getChildsCast<IObject>().OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
			{
				if (child is IBlock sub) { CollectRooms(sub, ref totalRooms, ref withIfc); continue; }
				if (!(child is IRoom room)) continue;

				var ifcId = room.getChildCast<IIfcIdentification>();
				var hasIfc = ifcId != null;
				var category = room.Category;
				var hasCategory = category != TRoomCategory.rcUnavailable;

				// Initializer order matters: the category and identification flags are set before
				// the required flag. Because _isSelected is already true, TryAutoSelect makes no
				// change during construction.
				_items.Add(new BcfRoomViewModel
				{
					Room = room,
					BuildingName = string.Join(". ",
						room.getParent().GetParentObjectsChain().Select(x => x.Name)),
					Name = room.Name,
					IfcGuid = hasIfc ? ifcId.Guid : null,
					IfcName = hasIfc ? ifcId.Name : null,
					IfcLongName = hasIfc ? ifcId.LongName : null,
					BBoxData = hasIfc ? ifcId.BBoxData : null,
					Category = category == TRoomCategory.rcUnavailable ? "н/н" : category.ToLocalizedString(),
					HasValidCategory = hasCategory,
					HasIfcIdentification = hasIfc,
					IsIfcIdentificationRequired = _isIfcIdentificationRequired
				});

				// Every added room is counted, and withIfc counts only those that have an
				// identification child.
				totalRooms++;
				if (hasIfc) withIfc++;
			}
		}
	}
}
