/*
 * Contracts for nested property editing UI: a bar holds category panels, each panel holds editor
 * elements, and each editor links to one IProperty.
 */
using System.Windows;
using System.Windows.Controls;

using telrara.Objects;


namespace telrara.Controls.PropertyEditors
{
    public interface IPropertyBar
    {
        void addCategoryPanel(UIElement panel);
        void clear();
    }



    public interface ICategoryPanel
    {
        void addPropertyEditor(UIElement propertyEditor);
        void clear();
    }


    public interface IPropertyEditor
    {
        IProperty? LinkedProperty { get; set; }
    }
}
