/*
 * Shows a tip window that offers to try the add-room-from-description tool. Its button sends the
 * tool's query for the block passed in, and its checkbox saves whether the tip should appear
 * again.
 */
using System.Windows;
using System.Windows.Controls;

using telrara.Buses;
using telrara.Executors;
using telrara.Objects;

using categories.Info;

namespace categories.Controls.Dialogs {
  public partial class AddRoomFromDescriptionTip : Window {
    private readonly IObject _parentBlock;

    public AddRoomFromDescriptionTip(IObject parentBlock) {
      InitializeComponent();
      Owner = Application.Current.MainWindow;
      double scalingFactor = ConfigBus.UIScale;
      Resources["UIScale"] = scalingFactor;
      // Width is multiplied by the UI scale once at construction, e.g. 400 at scale 1.25 becomes
      // 500.
      Width *= scalingFactor;

      _parentBlock = parentBlock;

      // Кнопка «Попробовать» доступна только когда есть выделенный блок.
      btnTry.Visibility = _parentBlock != null ? Visibility.Visible : Visibility.Collapsed;
    }

    private void BtnTry_Click(object sender, RoutedEventArgs e) {
      Close();
      // The tip closes first, then the query carries the parent block under the key "ParentBlock".
      MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.CREATE_ROOM_FROM_DESCRIPTION, "ParentBlock", _parentBlock));
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e) {
      CheckBox checkBox = (CheckBox) sender;
      // The stored flag is the inverse of the box: a ticked box saves false.
      ConfigBus.setParameter("ShowAddRoomFromDescriptionTip", !checkBox.IsChecked.GetValueOrDefault());
    }
  }
}
