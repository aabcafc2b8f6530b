/*
 * Fills a property bar with editors for the current model object. UPDATE_PROPERTY_VIEW and
 * OBJECT_PROPERTY_CHANGED messages lead to update, which queues a rebuild on the bar's dispatcher
 * at background priority. updateProperties then clears the bar and groups the object's visible
 * properties by category. It sorts the categories by key and the properties by Order, and adds one
 * category panel per group. Subclasses can swap the editor through getPropertyEditor.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using telrara.Buses;
using telrara.Controls;
using telrara.Controls.PropertyEditors;
using telrara.Info;
using telrara.Objects;

namespace telrara.Views
{
    /// <summary>
    /// Панель свойств текущего объекта: видимые свойства по категориям, каждое со своим редактором.
    /// </summary>
    public abstract class CPropertyView : CCursorView
    {
        protected PropertyBar _propertyBar;
        protected StackPanel _topPanel;
        private bool _isUpdatePending;

        public override void initialize()
        {
            base.initialize();
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_PROPERTY_VIEW, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, _ => update());
        }

        public override void linkWithControl(object control)
        {
            if (control is PropertyBar propertyBar) _propertyBar = propertyBar;
            else if (control is StackPanel panel) _topPanel = panel;
        }

        /// <summary>
        /// Перестроить панель в основном потоке (несколько запросов подряд дают одно перестроение).
        /// </summary>
        public override void update()
        {
            // Without a linked PropertyBar the request is dropped, not deferred, so nothing is
            // drawn until a later update.
            if (_propertyBar == null || _isUpdatePending) return;
            _isUpdatePending = true;
            _propertyBar.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                // Cleared before rebuilding, so a change raised during the rebuild queues another
                // pass instead of being lost.
                _isUpdatePending = false;
                updateProperties();
            }));
        }

        protected virtual void updateProperties()
        {
            _propertyBar.clear();
            IObject obj = getCurrentObject();
            // With no current object, the bar stays empty after clear.
            if (obj == null) return;
            // Null categories share the "" group, which sorts first; keys such as "01_General" and
            // "02_Size" come out in prefix order because keys are compared as strings.
            foreach (var category in obj.getProperties().Where(p => p.IsVisible).GroupBy(p => p.Category ?? string.Empty).OrderBy(g => g.Key))
            {
                var panel = new PropertiesCategoryPanel { Header = getCategoryHeader(category.Key) };
                foreach (IProperty property in category.OrderBy(p => p.Order))
                {
                    UIElement editor = getPropertyEditor(property);
                    // Linking again here lets an overridden getPropertyEditor return an editor
                    // that has no property yet.
                    if (editor is IPropertyEditor propertyEditor) propertyEditor.LinkedProperty = property;
                    panel.addPropertyEditor(editor);
                }
                _propertyBar.addCategoryPanel(panel);
            }
        }

        /// <summary>
        /// Заголовок категории "NN_Текст": текст после номера (ключ ресурса или сам текст).
        /// </summary>
        private static string getCategoryHeader(string category)
        {
            int index = category.IndexOf('_');
            string key = index >= 0 ? category.Substring(index + 1) : category;
            // Example: "02_Geometry" looks up resource key "Geometry"; if the resources have no
            // such string, "Geometry" itself is shown.
            return Properties.Resources.ResourceManager.GetString(key) ?? key;
        }

        protected virtual UIElement getPropertyEditor(IProperty property)
        {
            return GetPropertyEditor(property);
        }

        public static UIElement GetPropertyEditor(IProperty property)
        {
            return new PropertyEditor { LinkedProperty = property };
        }
    }
}
