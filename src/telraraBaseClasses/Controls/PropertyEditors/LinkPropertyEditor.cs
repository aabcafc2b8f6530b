/*
 * The class replaces only the value field, and the row layout stays as PropertyEditor builds it.
 * The combo displays the pair keys and writes the chosen pair value with setValue. That path
 * bypasses the text parser, the undo-recording parse and the error box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary>
    /// Редактор ссылки на объект или свойство: список вариантов, если свойство их даёт (GetItemsFunction),
    /// иначе имя связанного объекта только для чтения.
    /// </summary>
    public class LinkPropertyEditor : PropertyEditor
    {
        protected override FrameworkElement createEditor(IProperty property)
        {
            // GetItemsFunction is found by reflection, so any property exposing it with this exact
            // delegate type gets a list. Any other type yields null and the read-only box.
            var getItems = property.GetType().GetProperty("GetItemsFunction")?.GetValue(property) as Func<List<KeyValuePair<string, object>>>;
            if (getItems == null)
                return new TextBox { Text = property.ToFormattedString(), IsReadOnly = true };

            List<KeyValuePair<string, object>> items = getItems() ?? new List<KeyValuePair<string, object>>();
            var combo = new ComboBox { ItemsSource = items, DisplayMemberPath = "Key" };
            object? current = property.getValueAsObject();
            // If no item value equals the current value, the default pair is not in the list, so
            // nothing is selected.
            combo.SelectedItem = items.FirstOrDefault(i => Equals(i.Value, current));
            combo.SelectionChanged += (s, e) =>
            {
                // The value is written only when the chosen value differs from the current one.
                if (combo.SelectedItem is KeyValuePair<string, object> item && !Equals(item.Value, property.getValueAsObject()))
                {
                    property.setValue(item.Value);
                    property.onValueChangedByUser();
                }
            };
            return combo;
        }
    }
}
