/*
 * This WPF panel recalculates the ICustomChart held as its DataContext when the update button is
 * clicked, reports failures in a message box, and draws the stored chart through
 * CCustomChartRenderer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using telrara.Buses;
using telrara.Objects;
using categories.Exceptions;

namespace categories.Charts
{
    /// <summary>
    /// Interaction logic for CustomChartPanel.xaml
    /// </summary>
    public partial class CustomChartPanel : UserControl
    {
        private categories.BaseClasses.ICustomChart _chart = null;

        public CustomChartPanel()
        {
            InitializeComponent();
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The handler reads DataContext, not _chart, and does nothing when DataContext is not
            // an ICustomChart.
            var chart = DataContext as categories.BaseClasses.ICustomChart;
            if (chart == null) return;

            try
            {
                chart.Calc();
                // The message is sent only after Calc succeeds.
                MessageBus.sendMessage(7, null);
            }
            catch (CustomChartUpdateException ex)
            {
                // An update exception is shown as a warning, with a caption taken from the
                // "ProgramShortName" parameter; when the exception carries a source object, that
                // object is then sent in a query.
                MessageBox.Show(ex.Message, ParameterBus.getParameter<string>("ProgramShortName", "FireCategories"), MessageBoxButton.OK, MessageBoxImage.Warning);

                if (ex.SourceObject != null)
                    MessageBus.sendQuery(33, "Object", ex.SourceObject);
            }
            catch (Exception ex)
            {
                // Any other exception is shown as an error instead.
                MessageBox.Show(ex.Message, ParameterBus.getParameter<string>("ProgramShortName", "FireCategories"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void SetChartAsDataContext(categories.BaseClasses.ICustomChart chart)
        {
            DataContext = chart;
            _chart = chart;
        }

        public void RenderChart()
        {
            // _chart stays null until SetChartAsDataContext is called.
            CCustomChartRenderer.Render(chartControl, _chart);
        }
    }
}
