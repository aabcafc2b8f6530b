/*
 * An about window that centres itself on the main window, which it finds through ParameterBus. On
 * load it applies the current UI scale and fills labels with the trial-days count and the version
 * string. The button, Escape and Enter all close it the same way, with DialogResult set to true.
 * Clicking the registry label opens a web page through the shell, and any failure is shown in a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using telrara.Buses;

namespace categories.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog
	{
		public AboutDialog()
		{
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// If ParameterBus holds no main window, the owner stays null and CenterOwner has no
			// window to centre on.
			Owner = ParameterBus.getParameter("MainWindow", (Window)null);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Resources["UIScale"] = ConfigBus.UIScale;
			int daysLeft = Enigma_IDE64.EP_TrialDaysLeft();
			if (daysLeft > 0)
				lblDaysCount.Content = daysLeft.ToString();
			else
				lblDaysCount.Content = Enigma_IDE64.EP_TrialDaysLeft().ToString();
			// The version is shown with a "v" prefix, so a stored value of 1.2 appears as "v1.2";
			// an empty value shows just "v".
			string str = "v" + ParameterBus.getParameter("ProgramVersionString", "");
			lblVersion.Content = str;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Escape and Return reuse the button handler so every way of closing sets the same
		/// DialogResult. Other keys do nothing.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Button_Click(null, null);
			else
			{
				if (e.Key != Key.Return)
					return;
				Button_Click(null, null);
			}
		}

		/// <summary>
		/// Errors from opening the page are caught and shown to the user so they never reach the
		/// dialog's caller.
		/// </summary>
		private void lblReestr_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ShellBus.OpenUrl("https://reestr.digital.gov.ru/search/?q=FireCategories");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
	}
}
