/*
 * Every assignment of LinkedProperty builds the editing row again. The row has the name, the field
 * from createEditor and the unit in a three-column grid. createEditor picks a combo box for combo
 * properties with items, a check box for bool values and a text box otherwise, and subclasses may
 * override it. These fields write through apply. apply parses with undo support, shows an error
 * box on failure and notifies the user change on success.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using telrara.Controls.PropertyEditors;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary>
    /// Редактор свойства по умолчанию: название, поле значения (флажок, список или текст) и единица измерения.
    /// Текст применяется по Enter или при потере фокуса.
    /// </summary>
    public class PropertyEditor : UserControl, IPropertyEditor
    {
        private IProperty? _linkedProperty;

        public IProperty? LinkedProperty
        {
            get { return _linkedProperty; }
            set
            {
                // Setting null clears the content.
                _linkedProperty = value;
                build();
            }
        }

        private void build()
        {
            IProperty? property = _linkedProperty;
            if (property == null)
            {
                Content = null;
                return;
            }
            var grid = new Grid { Margin = new Thickness(2, 1, 2, 1) };
            // The name and the editor share the remaining width equally. The unit column sizes to
            // its text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var name = new TextBlock { Text = property.DisplayName, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            if (!string.IsNullOrWhiteSpace(property.ToolTip)) ToolTip = property.ToolTip;
            FrameworkElement editor = createEditor(property);
            // Read-only properties get a disabled field, not a hidden one.
            editor.IsEnabled = !property.IsReadOnly;
            if (property.WidthEditField > 0) editor.Width = property.WidthEditField;
            if (property.MinWidthEditField > 0) editor.MinWidth = property.MinWidthEditField;
            var unit = new TextBlock { Text = property.MeasureUnit ?? string.Empty, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            Grid.SetColumn(editor, 1);
            Grid.SetColumn(unit, 2);
            grid.Children.Add(name);
            grid.Children.Add(editor);
            grid.Children.Add(unit);
            Content = grid;
        }

        /// <summary>
        /// Поле значения свойства.
        /// </summary>
        protected virtual FrameworkElement createEditor(IProperty property)
        {
            if (property is IComboBoxProperty comboProperty && comboProperty.Items != null)
            {
                var combo = new ComboBox { ItemsSource = comboProperty.Items.Keys.ToList() };
                // The selection is matched by formatted string against the item keys. An undefined
                // state shows no selection.
                combo.SelectedItem = property.IsUndefinedState ? null : property.ToFormattedString();
                combo.SelectionChanged += (s, e) =>
                {
                    // Reselecting the current value writes nothing.
                    if (combo.SelectedItem is string key && key != property.ToFormattedString()) apply(property, key);
                };
                return combo;
            }
            if (property.ValueType == typeof(bool))
            {
                var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                // An undefined state shows the indeterminate (null) check state.
                check.IsChecked = property.IsUndefinedState ? null : property.getValueAsObject() as bool?;
                // The click sends "True" or "False" as text through the same parser the text box
                // uses.
                check.Click += (s, e) => apply(property, (check.IsChecked == true).ToString());
                return check;
            }
            var text = new TextBox
            {
                Text = property.IsUndefinedState ? string.Empty : property.ToFormattedString(),
                TextWrapping = property.TextWrapping,
                AcceptsReturn = property.AcceptsReturn,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // shown holds the last displayed text. commit acts only on a real change and can
            // restore that text when parsing fails.
            string shown = text.Text;
            void commit()
            {
                if (text.Text == shown) return;
                // On success the box shows the property's own formatting of the stored value. On
                // failure the previous text returns.
                if (apply(property, text.Text)) shown = text.Text = property.ToFormattedString();
                else text.Text = shown;
            }
            // Enter commits only in single-line boxes. In a multi-line box, Enter inserts a line
            // break.
            text.KeyDown += (s, e) => { if (e.Key == Key.Return && !text.AcceptsReturn) commit(); };
            // After Enter the text already equals shown, so the later focus-loss commit does
            // nothing.
            text.LostKeyboardFocus += (s, e) => commit();
            return text;
        }

        /// <summary>
        /// Записать введённое значение (с сохранением для отмены) и сообщить об изменении пользователем.
        /// </summary>
        protected bool apply(IProperty property, string value)
        {
            // On failure the property's own parse error is shown, or the generic message when it
            // gives none, and false makes the caller restore the old text.
            if (!property.parseWithCheckSetMemento(value))
            {
                string error = property.GetParseError();
                MessageBox.Show(string.IsNullOrWhiteSpace(error) ? Properties.Resources.IncorrectValueError : error,
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // The user-change notification is raised only after a successful parse.
            property.onValueChangedByUser();
            return true;
        }
    }
}
