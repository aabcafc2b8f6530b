/*
 * Runs a CAdditionalCalculation in a window that shows input editors, a result editor and the
 * LaTeX report rendered to HTML in an embedded browser. If the calculation also implements
 * IDynamicPropertiesCalculation, the dialog refreshes it from the model, filters properties
 * through it, and subscribes to its visibility and invalidation events until Closed. Calculate
 * recomputes, rebuilds both panels, re-renders the report and re-evaluates OK. OK needs a non-NaN
 * Result and, for dynamic calculations, no missing required values.
 */
using telrara.Buses;
using telrara.Objects;
using telrara.Controls.PropertyEditors;
using telrara.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using categories.BaseClasses;
using System.Windows.Controls;
using telrara.Common;
using CefSharp;
using LaTeX;

namespace categories.Controls.Dialogs
{
	/// <summary>
	/// Окно расчёта для объектов, унаследованных от CAdditionalCalculation.
	/// Не содержит код, специфичный для какого-либо теплотехнического расчёта.
	/// </summary>
	public partial class LskCalculationDialog : Window
	{
		private readonly CAdditionalCalculation _calculation;
		private readonly IDynamicPropertiesCalculation? _dynamic;
		/// <summary>
		/// Maps each shown property to its editor control so visibility can be toggled without
		/// rebuilding; refilled on every rebuild.
		/// </summary>
		private readonly Dictionary<IProperty, UIElement> _editors = new();

		public LskCalculationDialog(CAdditionalCalculation calculation)
		{
			InitializeComponent();
			Title = calculation.Title;
			Owner = System.Windows.Application.Current.MainWindow;
			var scale = ConfigBus.UIScale;
			Resources["UIScale"] = scale;
			Resources["UIScaleInversed"] = 1 / scale;
			Resources["UIFontSize"] = 12.0 * scale;
			col0.MinWidth *= scale;
			col1.MinWidth *= scale;
			var area = SystemParameters.WorkArea;
			// Example: with a work area 1000 high and scale 1.5, 1000·0.8·1.5 = 1200 is capped to
			// 950. With scale 0.8, Max gives 1, so the height is 800.
			Height = Math.Min(area.Height * 0.80 * Math.Max(scale, 1), area.Height * 0.95);
			Width = Math.Min(area.Width * 0.65 * Math.Max(scale, 1), area.Width * 0.95);
			_calculation = calculation;
			_dynamic = calculation as IDynamicPropertiesCalculation;
			// Refreshing before the editors are built makes them start from the model's current
			// values.
			_dynamic?.RefreshFromModel();
			if (_dynamic != null)
			{
				_dynamic.PropertiesVisibilityChanged += OnPropertiesVisibilityChanged;
				_dynamic.CalculationInvalidated += OnCalculationInvalidated;
			}
			// Unsubscribing stops the calculation from calling back into, and keeping a reference
			// to, a closed window.
			Closed += (_, _) =>
			{
				if (_dynamic != null)
				{
					_dynamic.PropertiesVisibilityChanged -= OnPropertiesVisibilityChanged;
					_dynamic.CalculationInvalidated -= OnCalculationInvalidated;
				}
			};
			AddPropertyEditors();
			AddResultEditor();
			// An existing report is shown on open only if it is not blank.
			if (!string.IsNullOrWhiteSpace(_calculation.LatexReport))
				ShowReport();
			UpdateOkEnabled();
		}

		/// <summary>
		/// ОК доступен, если расчёт выполнен и (для динамических расчётов) все обязательные поля заполнены.
		/// </summary>
		private void UpdateOkEnabled()
		{
			// A NaN result means no valid calculation has been done yet.
			var allowed = !double.IsNaN(_calculation.Result);
			if (allowed && _dynamic != null)
				allowed = _dynamic.GetMissingRequiredValues().Count == 0;
			btnOk.IsEnabled = allowed;
		}

		/// <summary>Видимость свойства в этом диалоге. Для свойств не из диапазона IDynamicPropertiesCalculation
		/// наследуется видимость самого свойства.</summary>
		private bool IsDialogProperty(IProperty property) =>
			_dynamic?.IsDialogProperty(property) ?? property.IsVisible;

		/// <summary>получает панельку для свойств</summary>
		private static StackPanel? GetStack(telrara.Controls.PropertiesCategoryPanel panel) => 
			panel.FindName("stpProperties") as StackPanel;

		private void AddPropertyEditors()
		{
			// A full rebuild: the editor map, the panel and its inner stack are all emptied before
			// the editors are recreated.
			_editors.Clear();
			propertiesPanel.clear();
			GetStack(propertiesPanel)?.Children.Clear();
			// IsDialogProperty decides which editors exist; UpdateEditorsVisibility then collapses
			// those whose property is not visible.
			var dialogProperties = _calculation.getProperties().Where(IsDialogProperty);
			foreach (IProperty property in dialogProperties)
			{
				var layoutRef = CPropertyView.GetPropertyEditor(property);
				if (layoutRef is IPropertyEditor editor)
					editor.LinkedProperty = property;
				propertiesPanel.addPropertyEditor(layoutRef);
				_editors[property] = layoutRef;
			}
			UpdateEditorsVisibility();
		}

		/// <summary>Синхронизирует видимость контролов редактирования с IProperty.IsVisible.
		/// Не пересобирает панель.</summary>
		private void UpdateEditorsVisibility()
		{
			foreach (var kv in _editors)
				kv.Value.Visibility = kv.Key.IsVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>новый список свойств или изменилась видимость, обновляем панели</summary>
		private void OnPropertiesVisibilityChanged()
		{
			// Queues the rebuild on the window's dispatcher instead of running it inside the event
			// handler.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				AddPropertyEditors();
			}));
		}

		/// <summary>Входные данные изменились: результат стал устаревшим.</summary>
		private void OnCalculationInvalidated()
		{
			// OK stays disabled until the next Calculate, because UpdateOkEnabled is not called
			// here. The report view is blanked so a stale result is not shown.
			HasUserInput = true;
			btnOk.IsEnabled = false;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				AddResultEditor();
			}));
			webBrowser.Dispatcher.BeginInvoke(new Action(() => webBrowser.Address = "about:blank"));
		}

		private void AddResultEditor()
		{
			resultPanel.clear();
			GetStack(resultPanel)?.Children.Clear();
			var layoutRef = CPropertyView.GetPropertyEditor(_calculation.ResultProperty);
			if (layoutRef is IPropertyEditor editor)
				editor.LinkedProperty = _calculation.ResultProperty;
			resultPanel.addPropertyEditor(layoutRef);
		}

		public void ShowReport()
		{
			// ConvertToHtml writes into a temp file named after the calculation's default name; on
			// failure the browser shows a blank page.
			var latex = "\\title{ }" + _calculation.LatexReport;
			var pathToUserStyles = AppPaths.UserDataFolder("Styles");
			var tempFile = TempFilesBus.GetTempFileName(_calculation.getDefaultName() + ".html");
			if (latex.ConvertToHtml(pathToUserStyles, tempFile))
				webBrowser.Dispatcher.BeginInvoke(new Action(() => webBrowser.Address = tempFile));
			else
				webBrowser.Dispatcher.BeginInvoke(new Action(() => webBrowser.Address = "about:blank"));
		}

		private void BtnCalc_Click(object sender, RoutedEventArgs e)
		{
			HasUserInput = true;
			// Missing values only produce a warning; Calculate still runs, and UpdateOkEnabled
			// then keeps OK disabled.
			if (_dynamic != null)
			{
				// Синхронизируем входные данные свойств с моделью перед проверкой и расчётом
				_dynamic.RefreshFromModel();
				var missing = _dynamic.GetMissingRequiredValues();
				if (missing.Count > 0)
				{
					MessageBox.Show("Не все необходимые значения заданы. Заполните следующие свойства:\n\n" +
						string.Join("\n", missing.Select(name => "• " + name)),
						Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
			_calculation.Calculate();
			AddPropertyEditors();
			AddResultEditor();
			ShowReport();
			UpdateOkEnabled();
		}

		private void SetWebBrowserZoomLevel()
		{
			if (string.IsNullOrEmpty(webBrowser.Address))
				return;
			// The zoom level is 0 at scale 1, 2 at scale 1.5 and 1 at scale 1.25. It is skipped
			// while no address is set.
			webBrowser.SetZoomLevel((ConfigBus.UIScale - 1) * 4);
		}

		private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			// The zoom is reapplied after each page finishes loading, invoked through the
			// browser's dispatcher.
			if (!e.IsLoading)
				webBrowser.Dispatcher.Invoke(() => SetWebBrowserZoomLevel());
		}

		/// <summary>Пользователь вводил какие-либо значения, пока окно было открыто
		/// (даже если после этого был сброшен на значения по умолчанию и окно закрыто через ОК).</summary>
		public bool HasUserInput { get; private set; }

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
