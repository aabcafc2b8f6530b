/*
 * Shows the inputs, the result and a rendered report for one additional calculation. The
 * constructor reads the calculation's visible properties once and builds an editor for each, plus
 * one editor for the result. The calculate button runs the calculation, rebuilds only the result
 * editor and then renders the LaTeX report to an HTML file that the embedded browser loads. When
 * the browser finishes loading, its zoom is set from the UI scale.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using telrara.Views;
using CefSharp;
using LaTeX;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace telrara.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for CAdditionalCalculationDialog.xaml
	/// </summary>
	public partial class CAdditionalCalculationDialog : Window
	{
		private readonly CAdditionalCalculation _calculation;

		public CAdditionalCalculationDialog(CAdditionalCalculation calculation)
		{
			InitializeComponent();

			Title = calculation.Title;
			Owner = Application.Current.MainWindow;

			// Exposes the scale and its inverse as resources for the XAML and widens both column
			// minimums by it, so at scale 1.5 a minimum width of 100 becomes 150.
			var uiScale = ConfigBus.UIScale;
			Resources["UIScale"] = uiScale;
			Resources["UIScaleInversed"] = 1.0 / uiScale;

			col0.MinWidth *= uiScale;
			col1.MinWidth *= uiScale;

			_calculation = calculation;

			AddPropertyEditors();
		}

		void AddPropertyEditors()
		{
			// Only visible properties get editors, and each editor that implements IPropertyEditor
			// is linked to its property before it is added to the panel.
			foreach (var prop in _calculation.getProperties().Where(x => x.IsVisible))
			{
				var editor = CPropertyView.GetPropertyEditor(prop);

				if (editor is IPropertyEditor propEditor)
					propEditor.LinkedProperty = prop;

				propertiesPanel.addPropertyEditor(editor);
			}

			var resultEditor = CPropertyView.GetPropertyEditor(_calculation.ResultProperty);

			if (resultEditor is IPropertyEditor resPropEditor)
				resPropEditor.LinkedProperty = _calculation.ResultProperty;

			resultPanel.addPropertyEditor(resultEditor);
		}

		public void ShowReport()
		{
			// A LaTeX title command with a blank title is put in front of the report body, and the
			// HTML goes to a temp file named after the calculation's default name.
			var data = "\\title{ }" + _calculation.LatexReport;
			var styleFolder = AppPaths.UserDataFolder("Styles");
			var htmlFile = TempFilesBus.GetTempFileName(_calculation.getDefaultName() + ".html");

			// Navigation is queued on the browser's dispatcher; if conversion fails, the browser
			// shows a blank page instead of keeping an earlier report.
			if (LaTeX.CLatexExtentions.ConvertToHtml(data, styleFolder, htmlFile))
				webBrowser.Dispatcher.BeginInvoke(new Action(delegate { webBrowser.Address = htmlFile; }), new object[] { });
			else
				webBrowser.Dispatcher.BeginInvoke(new Action(delegate { webBrowser.Address = "about:blank"; }), new object[] { });
		}

		private void BtnCalc_Click(object sender, RoutedEventArgs e)
		{
			_calculation.Calculate();

			// A new result editor is made after every calculation, so the panel and its
			// stpProperties children are emptied first; otherwise the editors would stack up.
			resultPanel.clear();
			resultPanel.stpProperties.Children.Clear();
			var resultEditor = CPropertyView.GetPropertyEditor(_calculation.ResultProperty);

			if (resultEditor is IPropertyEditor resPropEditor)
				resPropEditor.LinkedProperty = _calculation.ResultProperty;

			resultPanel.addPropertyEditor(resultEditor);

			ShowReport();
		}

		private void SetWebBrowserZoomLevel()
		{
			if(!string.IsNullOrEmpty(webBrowser.Address))
				webBrowser.SetZoomLevel((ConfigBus.UIScale - 1) * 4);
		}

		private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			// Acts only when loading ends; the event can arrive off the UI thread, so the zoom is
			// set through the browser's dispatcher.
			if (!e.IsLoading)
				webBrowser.Dispatcher.Invoke(() => SetWebBrowserZoomLevel());
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
