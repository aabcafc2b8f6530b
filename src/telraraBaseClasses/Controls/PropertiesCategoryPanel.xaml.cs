/*
 * The panel holds a header text and a stack of property editors. An empty header is collapsed and
 * null editors are ignored. clear removes only the editors and keeps the header.
 */
using System.Windows;
using System.Windows.Controls;

using telrara.Controls.PropertyEditors;

namespace telrara.Controls
{
    /// <summary>
    /// Панель категории свойств: заголовок и редакторы свойств одной категории.
    /// </summary>
    public partial class PropertiesCategoryPanel : UserControl, ICategoryPanel
    {
        public PropertiesCategoryPanel()
        {
            InitializeComponent();
        }

        public string Header
        {
            get { return txtHeader.Text; }
            set
            {
                txtHeader.Text = value;
                txtHeader.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void addPropertyEditor(UIElement propertyEditor)
        {
            if (propertyEditor != null) stpProperties.Children.Add(propertyEditor);
        }

        public void clear()
        {
            stpProperties.Children.Clear();
        }
    }
}
