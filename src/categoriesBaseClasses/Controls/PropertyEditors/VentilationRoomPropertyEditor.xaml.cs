/*
 * Opens a room-selection dialog for the room the linked property belongs to. When the user
 * confirms, that room's RoomsThatVentilationExtractingFrom collection is replaced by the selected
 * rooms keyed by id, and the change is reported as a user edit.
 */
using categories.BaseClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using telrara.Controls.PropertyEditors;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;

namespace categories.Controls.PropertyEditors
{
    /// <summary>
    /// Interaction logic for VentilationRoomPropertyEditor.xaml
    /// </summary>
    public partial class VentilationRoomPropertyEditor : UserControl, IPropertyEditor
    {
        public VentilationRoomPropertyEditor()
        {
            InitializeComponent();
            DataContext = this;
        }

        #region IPropertyEditor

        public IProperty?   LinkedProperty          { get; set; }
        public String       PropertyName            => this.LinkedProperty == null ? string.Empty: LinkedProperty.DisplayName!;
        /// <summary>
        /// -1 width is returned when no property is linked.
        /// </summary>
        public Double       WidthEditField          => LinkedProperty == null ? -1: LinkedProperty.WidthEditField;

        #endregion

        /// <summary>
        /// Выбор помещений, из которых помещение отбора воздуха забирает воздух.
        /// </summary>
        private void BtnOpenDialog_Click(object sender, RoutedEventArgs e)
        {
            // If the property's object is not an IRoom, the button has no effect.
            if (LinkedProperty?.LinkedObject is not IRoom ventRoom) return;
            var dialog = new Dialogs.VentilationRoomDialog(ventRoom) { Owner = Window.GetWindow(this) };
            // Cancelling or closing the dialog leaves the collection untouched.
            if (dialog.ShowDialog() != true) return;
            var rooms = ventRoom.RoomsThatVentilationExtractingFrom;
            // The collection is cleared and refilled in place, so rooms left out of the selection
            // are dropped and rooms sharing an id end up as one entry.
            rooms.Clear();
            foreach (IRoom room in dialog.SelectedRooms) rooms[room.getId()] = room;
            LinkedProperty.onValueChangedByUser();
        }
    }
}
