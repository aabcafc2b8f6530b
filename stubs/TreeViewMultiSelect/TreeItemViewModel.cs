// Stand-in for TreeViewMultiSelect (multi-select tree, small working replacement): the view model of one tree item.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace TreeViewMultiSelect.ViewModel
{
    /// <summary>Элемент дерева: заголовок, связанный объект, дочерние элементы, выделение, раскрытие и метка вставки при перетаскивании.</summary>
    public class TreeItemViewModel : INotifyPropertyChanged
    {
        private string _header;
        private bool _isSelected, _isExpanded;
        private VerticalAlignment _insertSelectionMarkerPosition = VerticalAlignment.Stretch;

        public TreeItemViewModel(string header, object tag, TreeItemViewModel parent = null)
        {
            _header = header;
            Tag = tag;
            Parent = parent;
            parent?.Children.Add(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // dynamic: вызывающий код присваивает связанный объект своему типу без приведения
        public dynamic Tag { get; set; }
        public TreeItemViewModel Parent { get; }
        public ObservableCollection<TreeItemViewModel> Children { get; } = new ObservableCollection<TreeItemViewModel>();

        public string Header { get { return _header; } set { Set(ref _header, value); } }
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value); } }
        public bool IsExpanded { get { return _isExpanded; } set { Set(ref _isExpanded, value); } }

        /// <summary>Метка вставки при перетаскивании: Top - перед элементом, Bottom - после него, Stretch - метки нет.</summary>
        public VerticalAlignment InsertSelectionMarkerPosition
        {
            get { return _insertSelectionMarkerPosition; }
            set { Set(ref _insertSelectionMarkerPosition, value); }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
