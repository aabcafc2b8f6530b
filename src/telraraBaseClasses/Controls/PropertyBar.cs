using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using telrara.Controls.PropertyEditors;

namespace telrara.Controls
{
    /// <summary>
    /// Группы панелей свойств, для которых представление свойств запрашивает отдельную панель.
    /// </summary>
    public enum PrGroupId
    {
        IFC = 1,
    }

    /// <summary>
    /// Панель свойств текущего объекта: прокручиваемый список панелей категорий.
    /// </summary>
    public class PropertyBar : ScrollViewer, IPropertyBar
    {
        private readonly StackPanel _panels = new StackPanel();
        private readonly Dictionary<int, UIElement> _groupPanels = new Dictionary<int, UIElement>();

        public PropertyBar()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Content = _panels;
        }

        public void addCategoryPanel(UIElement panel)
        {
            _panels.Children.Add(panel);
        }

        public void clear()
        {
            _panels.Children.Clear();
            _groupPanels.Clear();
        }

        /// <summary>
        /// Панель группы: создаётся в конце списка при первом запросе после очистки.
        /// </summary>
        public bool TryGetCategoryPanel(int groupId, out UIElement panel)
        {
            if (!_groupPanels.TryGetValue(groupId, out panel))
            {
                panel = new PropertiesCategoryPanel { Header = ((PrGroupId)groupId).ToString() };
                _groupPanels[groupId] = panel;
                addCategoryPanel(panel);
            }
            return true;
        }
    }
}
