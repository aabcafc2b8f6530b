/*
 * Shows a tip window whose hyperlinks open through ShellBus and whose checkbox saves the inverted
 * show-again setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using telrara.Buses;

namespace categories.Controls.Dialogs {
  public partial class LessonsVideosTip : Window {

    public LessonsVideosTip() {
      InitializeComponent();
      Owner = Application.Current.MainWindow;
      double scalingFactor = ConfigBus.UIScale;
      this.Resources["UIScale"] = scalingFactor;
      Width *= scalingFactor;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      ShellBus.OpenUrl(e.Uri.AbsoluteUri);
      // Marking the event handled stops the default in-window navigation.
      e.Handled = true;
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e) {
      var checkBox = sender as CheckBox;
      // The setting is stored inverted: ticking the box turns the tip off.
      ConfigBus.setParameter("ShowLessonsVideosTip", !checkBox.IsChecked.Value);
    }
  }
}
