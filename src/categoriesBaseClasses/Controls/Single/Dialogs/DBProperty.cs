/*
 * Supplies bindable key/value rows for a property editor. DBProperty raises PropertyChanged when
 * Value changes and carries read-only, multiline and calculable flags. DBPropertyTemplateSelector
 * returns the calculable template for rows flagged IsCalculable and the default template
 * otherwise.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace categories.Controls.Single.Dialogs
{
    public class DBProperty : INotifyPropertyChanged
    {

        public string Key { private set; get; }

        private string _value;

        public string Value {
            get => _value;
            set
            {
                // Assigning an equal string raises no notification.
                if (_value == value) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Looks the key up first in the categories resources, then in the telrara resources, and
        /// is null when neither has it.
        /// </summary>
        public string LocalizedKey => categories.Properties.Resources.ResourceManager.GetString(Key) ?? telrara.Properties.Resources.ResourceManager.GetString(Key);

        public bool IsReadOnly { private set; get; }

        public bool IsMultiline { private set; get; }

        public bool IsCalculable { set; get; }

        /// <summary>
        /// Read-only rows get a light grey brush, and other rows get null, so no brush is set here.
        /// </summary>
        public Brush ValueBackground => IsReadOnly ? _readonlyBackgroundBrush : null;

        private readonly Brush _readonlyBackgroundBrush = new SolidColorBrush(Color.FromRgb(240, 240, 240));

        public DBProperty(string key, string val, bool is_read_only, bool is_multiline)
        {
            Key = key;
            // Sets the field rather than Value, so construction raises no event.
            _value = val;
            IsReadOnly = is_read_only;
            IsMultiline = is_multiline;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class DBPropertyItemsSource : System.Collections.ObjectModel.ObservableCollection<DBProperty>
    {
    }


    public class DBPropertyTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public System.Windows.DataTemplate DefaultTemplate { get; set; }

        public System.Windows.DataTemplate CalculableTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            DBProperty dbp = item as DBProperty;
            // A null item or a non-DBProperty item also gets DefaultTemplate.
            if (dbp != null && dbp.IsCalculable) return CalculableTemplate;
            return DefaultTemplate;
        }

    }

}
