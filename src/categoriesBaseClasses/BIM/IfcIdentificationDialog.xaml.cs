/*
 * Small dialog that asks for an IFC GUID plus an optional room name and long name. It returns them
 * through properties only after the GUID passes validation.
 */
using telrara.Buses;
using telrara.Common;
using System;
using System.Windows;

namespace categories.BIM
{
	public partial class IfcIdentificationDialog : Window
	{
		public string Guid { get; private set; }
		public string RoomName { get; private set; }
		public string RoomLongName { get; private set; }

		public IfcIdentificationDialog()
		{
			InitializeComponent();
			Owner = Application.Current.MainWindow;;

            double UIScale = ConfigBus.UIScale;
            this.Resources["UIScale"] = UIScale;
            this.Width *= UIScale;
            this.Height *= UIScale;
            this.MinWidth *= UIScale;
            this.MinHeight *= UIScale;
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbGuid.Focus();
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Clears any earlier error so that only the current failure is shown.
			tbError.Text = string.Empty;
			if (string.IsNullOrWhiteSpace(tbGuid.Text))
			{
				tbError.Text = "GUID — обязательное поле";
				tbGuid.Focus();
				return;
			}
			var guid = tbGuid.Text.Trim();
			// The length is checked after trimming and must be exactly 22, the length of a
			// compressed IFC GlobalId; no character check is done.
			if (guid.Length != 22)
			{
				tbError.Text = "GUID должен содержать ровно 22 символа";
				tbGuid.Focus();
				return;
			}
			Guid = guid;
			// Names are trimmed and may be empty; callers decide whether an empty value replaces
			// anything.
			RoomName = tbName.Text.Trim();
			RoomLongName = tbLongName.Text.Trim();
			DialogResult = true;
			Close();
		}
	}
}
