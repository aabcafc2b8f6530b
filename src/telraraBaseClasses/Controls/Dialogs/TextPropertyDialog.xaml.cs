/*
 * Shows the display name and current value of a text property in a dialog, with the minimum size
 * scaled by the UI scale. OK closes with DialogResult true and Cancel closes without setting it.
 */
using telrara.Buses;
using telrara.Objects;
using System.Windows;
using System.Windows.Controls;

namespace telrara.Controls.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для TextPropertyDialog.xaml
	/// </summary>
	public partial class TextPropertyDialog : Window
	{
		public TextPropertyDialog(CTextProperty textProperty)
		{
			InitializeComponent();
			DataContext = this;

			var uiScale = ConfigBus.UIScale;

			Resources["UIScale"] = uiScale;
			// Minimums are scaled after InitializeComponent, so a XAML MinWidth of 400 becomes 500
			// at scale 1.25.
			MinHeight *= uiScale;
			MinWidth *= uiScale;

			gbText.Header = textProperty.DisplayName;
			tbText.Text = textProperty.getValue();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbText.Focus();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Closing without setting DialogResult makes ShowDialog return false.
			Close();
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
