/*
 * User control whose code-behind only loads its XAML layout and adds no logic of its own.
 */
namespace categories.Controls.Dialogs
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ReportSettingsControl.xaml
    /// </summary>
    public partial class ReportSettingsControl : UserControl
    {
        public ReportSettingsControl()
        {
            InitializeComponent();
        }
    }
}
