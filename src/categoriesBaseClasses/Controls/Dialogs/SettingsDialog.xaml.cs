/*
 * A settings window that edits a ConfigBusBuffer copy of the configuration through data binding
 * and saves it only when OK succeeds. Besides general options, it chooses how the outdoor design
 * temperature is set: a fixed default, a value from a climate SQLite database by region and city,
 * or a value typed by hand. UpdateUI restores the project's stored region and city into the combo
 * boxes, and the selection handlers write choices back and look up the city's temperature. A
 * button can push the chosen temperature into every room and outdoor installation of the open
 * model. The window also previews UI scaling live from a slider or Ctrl+mouse wheel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara;
using telrara.Buses;
using telrara.Common;
using telrara.Model;
using telrara.Objects;
using categories.BaseClasses;
using categories.BaseClasses.ConfigBusBuffers;
using categories.DB.Climate;

namespace categories.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for SettingsDialog.xaml
	/// </summary>
	public partial class SettingsDialog
    {
		/// <summary>
		/// Null until Window_Loaded opens the database, and again after Window_Unloaded. Methods
		/// that use it check for null first.
		/// </summary>
		private CCategoriesClimateDBSQLITE _ClimateDBSQLITE = null;
		private readonly ConfigBusBuffer _configBusBuffer;

		public SettingsDialog()
        {
            InitializeComponent();
			Owner = Application.Current.MainWindow;
			_configBusBuffer = new ConfigBusBuffer();
			_configBusBuffer.initialize();
			DataContext = _configBusBuffer;
			ShowFontScale(_configBusBuffer.Common.UIScale);
			Resources["UIScale"] = _configBusBuffer.Common.UIScale;


		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			gbUpdates.Visibility = Visibility.Collapsed;
			foreach(var t in Enum.GetValues(typeof(EDefaultTemperatureOption)))
        		cbTemperatureOptions.Items.Add(new KeyValuePair<int, string>((int) t,((EDefaultTemperatureOption)t).ToLocalizedString()));

			// Any failure to open or read the database hides the climate selection area instead of
			// stopping the dialog.
			try
			{
				_ClimateDBSQLITE = new CCategoriesClimateDBSQLITE();
				_ClimateDBSQLITE.Open(AppPaths.FromBaseDirectory("data","db"));

				UpdateUI();
			}
			catch (Exception)
			{
				gridDB.Visibility = Visibility.Collapsed;
			}
		}

		private void UpdateUI()
		{
			if (_ClimateDBSQLITE == null)
				return;
		
			// The handlers are detached while the combos are filled and selected in code, so these
			// changes are not written back into the project settings; finally reattaches them even
			// if filling fails.
			cbRegions.SelectionChanged -= CbRegions_SelectionChanged;
			cbCities.SelectionChanged -= CbCities_SelectionChanged;

			try
			{
				FillCombo(cbRegions, _ClimateDBSQLITE.GetRegionsNames());

				if (cbRegions.Items.Count == 0)
				{
					gridDB.Visibility = Visibility.Collapsed;
					return;
				}

				// The extra first item means no region filter. Region handling treats index 0 as
				// an empty region name.
				cbRegions.Items.Insert(0, new ComboBoxItem {Content = "Все регионы" });
				cbRegions.SelectedIndex = 0;

				//установим значения из проекта:
				var sregion = _configBusBuffer.StoredInProject.ClimateRegion;

                if (!string.IsNullOrWhiteSpace(sregion))
					foreach (ComboBoxItem cbi in cbRegions.Items)
						if ((cbi.Content as string) == sregion)
						{
							cbRegions.SelectedItem = cbi;
							break;
						}

				// Cities are listed for the stored region, not for whichever item ended up
				// selected. An unknown stored region therefore leaves the first item selected but
				// may show a different city list.
				FillCombo(cbCities, _ClimateDBSQLITE.GetCitiesNames(sregion));
				cbCities.SelectedIndex = -1;

                if (!String.IsNullOrWhiteSpace(_configBusBuffer.StoredInProject.ClimateCity)) 
					foreach (ComboBoxItem cbi in cbCities.Items)
						if ((cbi.Content as string) == _configBusBuffer.StoredInProject.ClimateCity)
						{
							cbCities.SelectedItem = cbi;
							break;
						}
			}
            finally
			{
				cbRegions.SelectionChanged += CbRegions_SelectionChanged;
				cbCities.SelectionChanged += CbCities_SelectionChanged;
			}
		}

        /// <summary>
        /// Reacts to the stored option, which the binding has already updated. byDefault forces 61
        /// and locks the field; byClimate unlocks the field and shows the region and city pickers,
        /// then takes the stored city's temperature; byReglament only unlocks the field. Any other
        /// value throws.
        /// </summary>
        private void CbTemperatureOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (_configBusBuffer.StoredInProject.DefaultTemperatureOption)
            {
                case (int)EDefaultTemperatureOption.byDefault:
                    {
                        _configBusBuffer.StoredInProject.AtmosphereTemperature = 61;
                        // AtmosphereTemperature is set directly, so the buffer has to announce the
                        // change itself for the bound text to refresh.
                        _configBusBuffer.RaisePropertyChanged("AtmosphereTemperatureString");
                        tbTemp.IsEnabled = false;
                        gridDB.Visibility = Visibility.Collapsed;
                        break;
                    }
                case (int)EDefaultTemperatureOption.byClimate:
                    {
                        tbTemp.IsEnabled = true;
                        gridDB.Visibility = Visibility.Visible;
						if (!string.IsNullOrWhiteSpace(_configBusBuffer.StoredInProject.ClimateCity))
							SetTemperatureByCity(_configBusBuffer.StoredInProject.ClimateCity);
                        break;
                    }
                case (int)EDefaultTemperatureOption.byReglament:
                    {
                        tbTemp.IsEnabled = true;
                        gridDB.Visibility = Visibility.Collapsed;
                        break;
                    }
                default:
                    throw new NotImplementedException();
            }

        }

		/// <summary>
		/// Reads AddedItems[0] without checking the count, so it relies on a selection always being
		/// added. Choosing the first item stores an empty region and lists cities with no region
		/// filter.
		/// </summary>
		private void CbRegions_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedV = e.AddedItems[0] as ComboBoxItem;

			if (selectedV != null)
			{
				var index = cbRegions.Items.IndexOf(selectedV);
				var rname = index > 0 ? selectedV.Content.ToString() : "";
				_configBusBuffer.StoredInProject.ClimateRegion = rname;
				FillCombo(cbCities, _ClimateDBSQLITE.GetCitiesNames(rname));
			}
		}

		/// <summary>
		/// Refilling cbCities clears it and raises this event with nothing added, which the first
		/// check ignores. Otherwise the stored city is cleared first, so it stays empty if no valid
		/// item ends up selected.
		/// </summary>
		private void CbCities_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (e.AddedItems.Count==0) return;
			var sname = string.Empty;
			_configBusBuffer.StoredInProject.ClimateCity = sname;

			if (cbCities.SelectedIndex < 0)
				return;

			var selectedV = e.AddedItems[0] as ComboBoxItem;

			if (selectedV != null)
			{
				sname = selectedV.Content.ToString();
				_configBusBuffer.StoredInProject.ClimateCity = sname;
				SetTemperatureByCity(sname);
			}
		}

		/// <summary>
		/// A missing "Temperature" entry or a NaN value leaves the current temperature unchanged.
		/// </summary>
		private void SetTemperatureByCity(string city_name)
		{
			if (_ClimateDBSQLITE == null)
				return;

			var values = _ClimateDBSQLITE.GetClimate(city_name);

			if (values.TryGetValue("Temperature", out var temp) && !double.IsNaN(temp))
			{
				_configBusBuffer.StoredInProject.AtmosphereTemperature = temp;
				_configBusBuffer.RaisePropertyChanged("AtmosphereTemperatureString");
			}
		}

		/// <summary>
		/// Setting index 0 raises the region handler, which stores an empty region and reloads the
		/// full city list; the city selection is then cleared.
		/// </summary>
		private void ResetRegionAndCity(object sender, KeyEventArgs e)
		{
            cbRegions.SelectedIndex = 0;
			cbCities.SelectedIndex = -1;
        }

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			_ClimateDBSQLITE?.Dispose();
			_ClimateDBSQLITE = null;
		}

		/// <summary>
		/// When isCanClose is false, a click only sets it to true and nothing is saved; saving
		/// happens on a later click.
		/// </summary>
		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			if (_configBusBuffer.isCanClose) SaveAndClose(); else _configBusBuffer.isCanClose = true;
		}

		/// <summary>
		/// The saved-settings message goes out after the window closes, so listeners see the
		/// configuration that was just saved.
		/// </summary>
		private void SaveAndClose()
		{
			_configBusBuffer.Save();
			DialogResult = true;
			Close();
			MessageBus.sendMessage((int)categories.Info.CategoriesMessageCode.SETTINGS_SAVED, null);
		}

		/// <summary>
		/// Escape closes without saving and leaves DialogResult unset. Return only moves focus to
		/// OK; it does not click it.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
			else
            if (e.Key == Key.Return)
            {
                btnOK.Focus();
            }
        }

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (sender is Slider slider)
			{
				ShowFontScale(slider.Value);
				Resources["UIScale"] = slider.Value;
			}
		}

		/// <summary>
		/// The scale is shown as a whole percentage, so 1.25 appears as 125%.
		/// </summary>
		private void ShowFontScale(double value) => 
			lblScale.Content = telrara.Properties.Resources.UiScaling_withMouse + $"{(int)(value * 100)}%";

		/// <summary>
		/// Does nothing when ParameterBus holds no model. After the user confirms, it sets T on
		/// every room and Tatm on every outdoor installation. Liquefied-gas apparatuses also get
		/// PanTemp, but only when that property is a CDoubleProperty.
		/// </summary>
		private void BtnSetForAll_Click(object sender, RoutedEventArgs e)
		{
			var model = ParameterBus.getParameter<IModel>("Model");
			if (model == null) return;
			double temp = _configBusBuffer.StoredInProject.AtmosphereTemperature;
			var msg = $"Установить расчетную температуру {temp} {telrara.Properties.Resources.muDegree}";
			msg += Environment.NewLine + $"для всех помещений и наружных установок?";
			if (MessageBox.Show(msg, "FireCategories", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
			    MessageBoxResult.Yes)
			{
				model.getObjectsCast<IRoom>().ForEach(x => x.T = temp);
				foreach (var outdoorInstallation in model.getObjectsCast<IOutdoorInstallation>())
				{
					outdoorInstallation.Tatm = temp;
					if (outdoorInstallation is ITechApparateLiquefiedGas gasInst)
					{
						var prop = gasInst.getProperty("PanTemp") as CDoubleProperty;
						prop?.setValue(temp);
					}
				}

				MessageBox.Show("Выполнено.", "FireCategories", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Names are wrapped in ComboBoxItem so later code can match a selection by comparing
		/// Content as a string.
		/// </summary>
		private static void FillCombo(ComboBox combo, List<string> names)
		{
			combo.Items.Clear();

			foreach (var s in names)
				combo.Items.Add(new ComboBoxItem() { Content = s });
	    }

        /// <summary>
        /// Ctrl+wheel moves the scale in steps of 0.1, kept between 1 and 2; for example, 1.95 plus
        /// one notch gives 2.05, which becomes 2. Marking the event handled stops the window from
        /// also scrolling.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                double val = Math.Max(Math.Min(sliderScale.Value + Math.Sign(e.Delta) * 0.1, 2), 1);
                sliderScale.Value = val;
                e.Handled = true;
            }
        }
    }
}
