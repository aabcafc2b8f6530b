/*
 * A modal picker for the block that a set of selected objects should go to, with a flag for
 * creating a new block under an editable name instead. The constructor starts with the parent
 * block of the first selected object as the choice. It then walks every building in that block's
 * model depth-first and builds an indented list of ComboBoxItem entries. The window binds to
 * itself, and DataContext is assigned last because Blocks and SelectedBlock raise no change
 * notification.
 */
using telrara.Buses;
using telrara.Objects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using categories.BaseClasses;

namespace categories.Controls.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для ChangeBlockDialog.xaml
	/// </summary>
	public partial class ChangeBlockDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// The objects being placed: any block in this list is left out of the list of targets,
		/// together with its whole subtree.
		/// </summary>
		private readonly IList<IObject> _selectedObjects;

		public event PropertyChangedEventHandler? PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public ChangeBlockDialog(IList<IObject> selectedObjects)
		{
			InitializeComponent();
			Owner = ParameterBus.getParameter<Window>("MainWindow");
			_selectedObjects = selectedObjects;
			// Requires at least one selected object, since index 0 is read unconditionally.
			SelectedBlock = selectedObjects[0].getParent().getObjectCast<IBlock>();
			UpdateBlockList();
			this.DataContext = this;
		}

		private void UpdateBlockList()
		{
			var cbis = new List<ComboBoxItem>();
			// Only buildings are used as roots, sorted by name; their child blocks are added
			// recursively by cp.
			var blds = SelectedBlock.Model.getObjectsCast<IBuilding>().OrderBy(x => x.Name);
			foreach (var bld in blds)
				cp(bld, cbis);
			Blocks = cbis;
		}

		public List<ComboBoxItem> Blocks { get; private set; }

		public IBlock SelectedBlock { get; set; }

		public string NewBlockName { get; set; } = "Группа";

		private bool _isNewBlockChecked = false;
		/// <summary>
		/// The only property that raises PropertyChanged, so bindings follow changes made to it
		/// from code.
		/// </summary>
		public bool IsNewBlockChecked
		{
			get => _isNewBlockChecked;
			set
			{
				_isNewBlockChecked = value;
				OnPropertyChanged(nameof(IsNewBlockChecked));
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Resources["UIScale"] = ConfigBus.UIScale;
		}
		
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Depth-first walk: each block becomes an item whose TextBlock is indented 16 per level
		/// and whose Tag holds the block. For example, a building gets padding 0, its child 16 and
		/// a grandchild 32. A block found in _selectedObjects returns before recursing, so its
		/// descendants are skipped too.
		/// </summary>
		private void cp(IBlock block, List<ComboBoxItem> lst, int level = 0)
		{
			if (_selectedObjects.Contains(block))
				return;
			var cbi = new ComboBoxItem
			{
				Content = new TextBlock
				{
					Text = block.Name,
					Padding = new Thickness(level * 16, 0, 0, 0)
				},
				Tag = block
			};
			lst.Add(cbi);
			level++;
			foreach (var child in block.getChildsCast<IBlock>().OrderBy(x => x.Name))
				cp(child, lst, level);
		}
	}
}
