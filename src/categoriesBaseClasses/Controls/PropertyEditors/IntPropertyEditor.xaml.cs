/*
 * Edits an integer-valued property through a text box with increment and decrement buttons. The
 * control binds to itself. Reading Value gives the linked property's formatted text, and writing
 * it parses that text into the property and reports a user change. Enter commits the box text. The
 * buttons parse the current Value as an int, step it, write it back and raise PropertyChanged so
 * the box refreshes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using telrara.Controls.PropertyEditors;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;

namespace categories.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for IntPropertyEditor.xaml
    /// </summary>
    public partial class IntPropertyEditor:UserControl, IPropertyEditor, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public IntPropertyEditor()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own members.
            DataContext = this;
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //http://stackoverflow.com/questions/2624469/key-down-event-trigggers-before-lost-focus
            if (e.Key != Key.Return) return;
            // Only Enter gets here; the text is committed at once instead of waiting for focus
            // loss.
            TextBox? tbValue = sender as TextBox;
            if (tbValue != null)
            {
                Value = tbValue.Text;
            }
        }//TextBox_KeyDown()

        #region IPropertyEditor implementation

        public IProperty? LinkedProperty { get; set; }
        public String PropertyName => LinkedProperty?.DisplayName ?? string.Empty;

        /// <summary>
        /// A new ToolTip is built on each read; null when no property is linked or its tooltip text
        /// is blank.
        /// </summary>
        public ToolTip? PropertyToolTip
        {
            get
            {
                if (LinkedProperty==null)
                    return null;

                if (string.IsNullOrWhiteSpace(LinkedProperty.ToolTip))
                    return  null; 

                ToolTip toolTip = new ToolTip();

                toolTip.Content = LinkedProperty.ToolTip;

                return toolTip;
            }
        }

        public string Value
        {
            get => LinkedProperty == null ? string.Empty : LinkedProperty.ToFormattedString();
            set
            {
                string val = value;

                if (LinkedProperty != null)
                {
                    // For a double-typed property, empty or whitespace text shows an error box and
                    // leaves the property unchanged; other value types receive the text as is.
                    if (LinkedProperty.ValueType == typeof(double)
                        && (string.IsNullOrEmpty(val) || string.IsNullOrWhiteSpace(val)))
                        MessageBox.Show(
                            $"{telrara.Properties.Resources.IncorrectValueError}\n{LinkedProperty.LinkedObject.ObviousName}. {LinkedProperty.DisplayName}",
                            telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    else
                    {
                        LinkedProperty.parse(val);
                        // Runs after parse so listeners see the new value.
                        LinkedProperty.onValueChangedByUser();
                    }
                }
            }
        }
        public bool IsPropertyEnabled => LinkedProperty != null && !LinkedProperty.IsReadOnly;
        /// <summary>
        /// -1 is returned when no property is linked.
        /// </summary>
        public Double WidthEditField => LinkedProperty?.WidthEditField ?? -1;
        public Double MinWidthEditField => LinkedProperty?.MinWidthEditField ?? 0;

        public TextWrapping PropertyTextWrapping => (TextWrapping?)LinkedProperty?.TextWrapping ?? TextWrapping.NoWrap;

        public bool PropertyAcceptsReturn => LinkedProperty?.AcceptsReturn ?? false;
        #endregion

        private void BtnDecrement_Click(object sender, RoutedEventArgs e)
        {
            // Text that is not an integer, such as an empty value, makes the button do nothing.
            if(int.TryParse(Value, out int intValue))
            {
                intValue--;
                // The button never writes a value below 1: from "1" the result 0 is dropped, but
                // PropertyChanged still fires and the box re-reads the unchanged value.
                if(intValue > 0)
                    Value = intValue.ToString();

                OnPropertyChanged(nameof(Value));
            }
        }

        private void BtnIncrement_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Value, out int intValue))
            {
                intValue++;
                // No upper bound is checked; in an unchecked context int.MaxValue + 1 wraps to
                // int.MinValue.
                Value = intValue.ToString();

                OnPropertyChanged(nameof(Value));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
