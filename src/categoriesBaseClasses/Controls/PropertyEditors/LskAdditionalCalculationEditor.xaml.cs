/*
 * Edits a double property whose value can be typed in or produced by an additional calculation
 * edited in LskCalculationDialog. Typed text is committed on Enter or on focus loss, inside a
 * model transaction. While the calculated flag is on, the text box is disabled and the dialog's
 * result is written to the property instead. Turning the flag on opens the dialog immediately, and
 * turning it off deletes the calculation. For a group selection the dialog cannot be opened, and
 * an undefined value shows as empty text.
 */
using categories.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using telrara.Info;
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Model;
using telrara.Objects;
using telrara.Objects.Properties;
using telrara.Properties;

namespace categories.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for LskAdditionalCalculationEditor.xaml
    /// </summary>
    public partial class LskAdditionalCalculationEditor : UserControl, IPropertyEditor
    {
        public LskAdditionalCalculationEditor()
        {
            InitializeComponent();
        }

        //------------------------------
        public bool IsUndefinedState => _linkedProperty != null
                                        && _linkedProperty.IsUndefinedState
                                        && _linkedProperty.LinkedObject is CGroupObject;

        #region IPropertyEditor implementation

        private IProperty? _linkedProperty;

        public IProperty? LinkedProperty
        {
            get => _linkedProperty;
            set
            {
                _linkedProperty = value;
                _additionalProperty = value as CDoublePropertyWithAdditionalCalculation;
                // Clearing DataContext before setting it again makes every binding re-read the new
                // property, even though the source object is the same control.
                DataContext = null;
                DataContext = this;
                // The dialog button works only for a calculated property on a single object.
                btnDlg.IsEnabled = (_additionalProperty?.IsCalculated ?? false) && !IsGroupSelection;
            }
        }
        /// <summary>
        /// Cached cast of the linked property; null when it is not a property with additional
        /// calculation.
        /// </summary>
        private CDoublePropertyWithAdditionalCalculation? _additionalProperty;

        private bool IsGroupSelection => _linkedProperty?.LinkedObject is CGroupObject;

        public String PropertyName => _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName!;

        public ToolTip? PropertyToolTip
        {
            get
            {
                if (_linkedProperty == null)
                    return null;

                if (string.IsNullOrWhiteSpace(_linkedProperty.ToolTip))
                    return null;

                ToolTip toolTip = new ToolTip();

                toolTip.Content = _linkedProperty.ToolTip;

                return toolTip;
            }
        }
        /// <summary>
        /// NaN width when nothing is linked, while the minimum width falls back to 0.
        /// </summary>
        public double WidthEditField => _linkedProperty == null ? double.NaN : _linkedProperty.WidthEditField;
        public double MinWidthEditField => _linkedProperty == null ? 0d : _linkedProperty.MinWidthEditField;

        public bool IsPropertyEnabled
        {
            get
            {
                var property = _linkedProperty as CDoublePropertyWithAdditionalCalculation;
                // A calculated value can only be changed through the dialog, so typed input is
                // disabled then.
                return property != null && !_linkedProperty.IsReadOnly && !property.IsCalculated;
            }
        }
        public string Value
        {
            // The undefined state is a group selection whose property has no single value; it
            // shows as empty text.
            get => _linkedProperty == null || IsUndefinedState ? string.Empty : _linkedProperty.ToFormattedString();
            set
            {
                CGroupObject? selection;

                string val = value;

                if (_linkedProperty == null)
                    return;

                // For a double property, whitespace-only or empty text is rejected with an error.
                // The exception is an empty string in the undefined state, which is ignored, so
                // leaving the box empty on a mixed group changes nothing.
                if (_linkedProperty.ValueType == typeof(double)
                    && string.IsNullOrWhiteSpace(val) )
                {
                    if (string.IsNullOrEmpty(val) && IsUndefinedState)
                        return;

                    MessageBox.Show($"{telrara.Properties.Resources.IncorrectValueError}\n{_linkedProperty.LinkedObject.getName()}. {_linkedProperty.DisplayName}",
                        telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // A group selection may have no model of its own; the first object's model is
                    // used then, and an empty group passes null to the transaction.
                    IModel? model = _linkedProperty.LinkedObject.Model;
                    if (model == null
                        && (selection = (_linkedProperty.LinkedObject as CGroupObject)) != null
                        && selection.getObjects().Length > 0)
                        model = selection.getObjects()[0].Model;

                    using (CStartTransactionModel.Transaction(model))
                    {
                        // On failure, the message from GetParseError is shown if there is one, and
                        // the box is reset to the property's current text so rejected input does
                        // not stay visible.
                        if (_linkedProperty.parseWithCheckSetMemento(val))
                            _linkedProperty.onValueChangedByUser();
                        else
                        {
                            if(!string.IsNullOrEmpty(_linkedProperty.GetParseError()))
                                MessageBox.Show(_linkedProperty.GetParseError(),
                                                telrara.Properties.Resources.Error,
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error);

                            tbValue.Text = Value;
                        }
                    }
                }
            }
        }

        public bool IsCalculated
        {
            get
            {
                CDoublePropertyWithAdditionalCalculation? additionalCalc = _linkedProperty as CDoublePropertyWithAdditionalCalculation;
                return additionalCalc != null && additionalCalc.IsCalculated;
            }
            set
            {
                CDoublePropertyWithAdditionalCalculation? additionalCalc = _linkedProperty as CDoublePropertyWithAdditionalCalculation;

                if (additionalCalc == null)
                    return;

                // Typed input and calculation exclude each other: the text box is disabled while
                // calculated.
                tbValue.IsEnabled = !value;

                additionalCalc.IsCalculated = value;

                if (value)
                {
                    btnDlg.IsEnabled = true;
                    // Passing true lets a dialog closed without input switch the flag back off.
                    OpenDialog(true);
                }
                else
                {
                    btnDlg.IsEnabled = false;
                    // Switching off discards the stored calculation.
                    _additionalProperty?.DeleteAdditionalCalculation();
                }
            }
        }

        #endregion

        #region Events

        private void BtnDlg_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog(false);
        }

        private void OpenDialog(bool isJustEnabled)
        {
            // Same limit as the dialog button: nothing happens for group selections or for
            // properties without additional calculation.
            if (_additionalProperty == null || IsGroupSelection)
                return;

            // The object's change notifications are off while the calculation arguments are
            // fetched, and back on before the dialog opens.
            _additionalProperty.LinkedObject.IsChangeNotificationEnabled = false;
            var exprArguments = _additionalProperty.GetAdditionalCalculation();
            _additionalProperty.LinkedObject.IsChangeNotificationEnabled = true;

            // The dialog gets exprArguments, whose Result is read back afterwards; NaN counts as
            // no result.
            LskCalculationDialog dlg = new LskCalculationDialog(exprArguments);

            // The result is written only if the dialog returned true, the result is a number and
            // checkValue accepts it. If instead the flag was just switched on, the user entered
            // nothing and there is no result, IsCalculated is set back to false, which also
            // deletes the calculation.
            if (dlg.ShowDialog().GetValueOrDefault() && !double.IsNaN(exprArguments.Result) && _additionalProperty.checkValue(exprArguments.Result))
            {
                // Notifications stay off during setValue, and one OBJECT_PROPERTY_CHANGED message
                // is sent explicitly before they are turned back on.
                _additionalProperty.LinkedObject.IsChangeNotificationEnabled = false;
                _additionalProperty.setValue(exprArguments.Result);
                MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, _additionalProperty.LinkedObject);
                _additionalProperty.LinkedObject.IsChangeNotificationEnabled = true;

                // The text box is refreshed by hand with the new formatted value.
                tbValue.Text = Value;
            }
            else if(isJustEnabled && (!dlg.HasUserInput && double.IsNaN(exprArguments.Result)))
                IsCalculated = false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //http://stackoverflow.com/questions/2624469/key-down-event-trigggers-before-lost-focus
            if (e.Key != Key.Return)
                return;

            // Marks Enter as handled so that no other handler acts on it.
            e.Handled = true;

            OnValueChanged(sender);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            // Null restores the default caret that LostFocus hid.
            if (textBox != null) textBox.CaretBrush = null;

            e.Handled = true;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The commit happens first, then the selection is cleared.
            OnValueChanged(sender);

            e.Handled = true;

            TextBox? textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.SelectionStart = 0;
                textBox.SelectionLength = 0;
                // A fully transparent brush hides the caret while the box is not focused.
                textBox.CaretBrush = new SolidColorBrush(Color.FromArgb(0x00, 0x00, 0x00, 0x00));
            }
        }

        private void OnValueChanged(object sender)
        {
            TextBox? textBox = sender as TextBox;

            // Writing only when the text differs from the formatted value avoids a parse and a
            // transaction on every focus loss; an unchanged "12.5" does nothing.
            if (textBox != null && !string.Equals(Value, textBox.Text))
                Value = textBox.Text;
        }

        #endregion
    }
}
