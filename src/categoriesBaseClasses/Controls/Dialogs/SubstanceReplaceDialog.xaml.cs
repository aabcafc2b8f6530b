/*
 * Modal dialog that shows the name of a substance being replaced and lets the user choose a
 * replacement from a given list, preselecting the first option. The window binds to itself, so the
 * list and the chosen item are exposed as properties. OK closes with DialogResult true, while
 * Cancel or Escape close without setting it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using categories.BaseClasses;

namespace categories.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для SubstanceReplaceDialog.xaml
    /// </summary>
    public partial class SubstanceReplaceDialog : Window
    {
        readonly IEnumerable<ISubstance> _substanceReplacingOptions;

        public SubstanceReplaceDialog(ISubstance replacingSubstance, IEnumerable<ISubstance> substanceReplacingOptions)
        {
            InitializeComponent();
            lblSubstanceName.Content = replacingSubstance.SubstanceName;
            _substanceReplacingOptions = substanceReplacingOptions;
            // First throws on an empty sequence, so callers must pass at least one option.
            SelectedSubstance = _substanceReplacingOptions.First();
            DataContext = this;
            Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow");
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
 
        public IEnumerable<ISubstance> SubstancesList => _substanceReplacingOptions;
        public ISubstance SelectedSubstance { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Resources["UIScale"] = telrara.Buses.ConfigBus.UIScale;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false, the same as for Escape.
            Close();
        }
    }
}
