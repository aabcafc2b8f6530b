/*
 * Builds a stacked-bar Nevron Cartesian chart with four fixed series, В4, В3, В2 and В1, placed
 * over four labelled X positions. It then marks in orange the one bar that matches the category of
 * the assigned Room and adds the room's largest placement gsum to that bar's label. The chart is
 * hosted either in the NChartControl passed in or in a 1200x800 control the class creates itself.
 * Refresh rebuilds the series from Room, SaveToStream and SaveToPng export the control as PNG, and
 * Dispose releases the control. Each of these public methods re-invokes itself synchronously on
 * the control's dispatcher when called from another thread, so the Nevron objects are touched only
 * on that thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Nevron;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using categories.BaseClasses;
using System.Drawing;
using categories.Properties;
using telrara.Properties;
using telrara.Objects;

namespace categories.Charts
{
    public class CRoomLoadingChart : IDisposable
    {
        private NChartControl _chartControl;
        /// <summary>
        /// Created once and refilled on every Refresh; the same instance is added to whichever
        /// control hosts it.
        /// </summary>
        private readonly NCartesianChart _chart;

        /// <summary>
        /// Any argument that is not an NChartControl, null included, makes the class create and own
        /// a new control.
        /// </summary>
        public CRoomLoadingChart(object chartControl)
        {
            _chart = new NCartesianChart();
            _chart.BoundsMode = BoundsMode.Fit;

            _chartControl = chartControl as NChartControl;
            if (_chartControl == null)
            {
                CreateChartControl();
            }
            else
            {
                _chartControl.Charts.Add(_chart);
            }
        }

        private void CreateChartControl()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // WPF controls belong to the thread that creates them, so creation is moved to the
                // application's UI thread; Invoke blocks until it finishes, so _chartControl is
                // set before the constructor returns.
                Application.Current.Dispatcher.Invoke(() => { CreateChartControl(); });
                return;
            }

            _chartControl = new NChartControl();
            _chartControl.Width = 1200;
            _chartControl.Height = 800;
            // The panels are cleared so that the control shows only this chart.
            _chartControl.Panels.Clear();

            _chartControl.BackgroundStyle.FrameStyle.Visible = false;
            _chartControl.Charts.Add(_chart);
        }

        public IRoom Room { get; set; }

        public void Refresh()
        {
            if (!_chartControl.Dispatcher.CheckAccess())
            {
                _chartControl.Dispatcher.Invoke(() => { Refresh(); });
                return;
            }

            UpdateChart();
            _chart.Refresh();
        }

        public void SaveToStream(Stream stream)
        {
            if (!_chartControl.Dispatcher.CheckAccess())
            {
                _chartControl.Dispatcher.Invoke(new Action <Stream>(SaveToStream), stream);
                return;
            }

            // The export is 1.2 times the control size; for the 1200x800 control this class
            // creates, that is 1440x960 pixels at 250 dpi. The (int) cast drops any fraction.
            var imgWidth = _chartControl.Width * 1.2;
            var imgHeight = _chartControl.Height * 1.2;
            _chartControl.ImageExporter.SaveToStream(stream, new NSize((int)imgWidth, (int)imgHeight), new NResolution(250, 250), new NPngImageFormat());
        }

        public void SaveToPng(string filename)
        {
            if (!_chartControl.Dispatcher.CheckAccess())
            {
                _chartControl.Dispatcher.Invoke(new Action<string>(SaveToPng), filename);
                return;
            }

            var imgWidth = _chartControl.Width * 1.2;
            var imgHeight = _chartControl.Height * 1.2;
            _chartControl.ImageExporter.SaveToFile(filename, new NSize((int)imgWidth, (int)imgHeight), new NResolution(250, 250), new NPngImageFormat());
        }

        private void UpdateChart()
        {
            // Clearing first keeps repeated Refresh calls from adding duplicate series; with no
            // Room, the chart stays empty.
            _chart.Series.Clear();

            if (Room == null)
                return;

            #region В4
            // Every series is stacked, so values at the same X index pile into one column in the
            // order В4, В3, В2, В1, and zero points add no height.
            var в4 = (NBarSeries)_chart.Series.Add(SeriesType.Bar);
            в4.Name = "В4";
            в4.MultiBarMode = MultiBarMode.Stacked;
            в4.DataLabelStyle.TextStyle = new NTextStyle(new NFontStyle("Calibri", 9));
            в4.DataLabelStyle.VertAlign = VertAlign.Top;
            в4.DataLabelStyle.Format = "<label>";
            // В4 puts 180 at indexes 0 and 1 and zero at 2 and 3.
            в4.AddDataPoint(new NDataPoint(180, "В4"));
            в4.AddDataPoint(new NDataPoint(180, "В4"));
            в4.AddDataPoint(new NDataPoint(0));
            в4.AddDataPoint(new NDataPoint(0));
            в4.WidthPercent = 100;
            #endregion

            #region В3
            var в3 = (NBarSeries)_chart.Series.Add(SeriesType.Bar);
            в3.Name = "В3";
            в3.MultiBarMode = MultiBarMode.Stacked;
            в3.DataLabelStyle.TextStyle = new NTextStyle(new NFontStyle("Calibri", 9));
            в3.DataLabelStyle.VertAlign = VertAlign.Top;
            в3.DataLabelStyle.Format = "<label>";
            // В3 puts 1220 at index 0, zero at 1, and 180 at 2 and 3.
            в3.AddDataPoint(new NDataPoint(1220, "В3"));
            в3.AddDataPoint(new NDataPoint(0));
            в3.AddDataPoint(new NDataPoint(180, "В3"));
            в3.AddDataPoint(new NDataPoint(180, "В3"));
            в3.WidthPercent = 100;
            #endregion

            #region В2
            var в2 = (NBarSeries)_chart.Series.Add(SeriesType.Bar);
            в2.Name = "В2";
            в2.MultiBarMode = MultiBarMode.Stacked;
            в2.DataLabelStyle.TextStyle = new NTextStyle(new NFontStyle("Calibri", 9));
            в2.DataLabelStyle.VertAlign = VertAlign.Top;
            в2.DataLabelStyle.Format = "<label>";
            // В2 and В1 supply only indexes 0 and 1.
            в2.AddDataPoint(new NDataPoint(800, "В2"));
            в2.AddDataPoint(new NDataPoint(1220, "В2"));
            в2.WidthPercent = 100;
            #endregion

            #region В1
            var в1 = (NBarSeries)_chart.Series.Add(SeriesType.Bar);
            в1.Name = "В1";
            в1.MultiBarMode = MultiBarMode.Stacked;
            в1.DataLabelStyle.TextStyle = new NTextStyle(new NFontStyle("Calibri", 9));
            в1.DataLabelStyle.VertAlign = VertAlign.Top;
            в1.DataLabelStyle.Format = "<label>";
            в1.AddDataPoint(new NDataPoint(800, "В1"));
            в1.AddDataPoint(new NDataPoint(800, "В1"));
            в1.WidthPercent = 100;
            #endregion

            var configurator = (NStandardScaleConfigurator)_chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator;
            // With automatic labels turned off, the four texts label X positions 0 to 3 in the
            // order they are added.
            configurator.AutoLabels = false;
            configurator.Labels.Add("Б.1 СП12");
            configurator.Labels.Add("Q ≥ 0,64·gт·H²");
            configurator.Labels.Add("S > 10 м²");
            configurator.Labels.Add("L < Lпр.");

            var standardScaleConfigurator = (NStandardScaleConfigurator)_chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;
            standardScaleConfigurator.Title.Text = categories.Properties.Resources.SpecificLoading;

            // Because the maximum starts at 0, a room with no placements, or with no positive
            // gsum, shows 0.
            double maxGsum = 0.0;
            foreach (var placement in Room.getChildsCast<categories.BaseClasses.IPlacement>())
	        {
                if (placement.gsum > maxGsum)
                    maxGsum = placement.gsum;
	        }

            // The "0." format rounds to a whole number, so a gsum of 1234.6 appears as " (1235
            // …)".
            var addStr = string.Format(" ({0:0.} {1:%s})", maxGsum, telrara.Properties.Resources.muMJPerM2);
            // Only one series gets the suffix and the orange fill, chosen by Room.Category; any
            // other category leaves every bar unmarked.
            if (Room.Category == TRoomCategory.rcV4)
            {
                в4.Labels[0] = в4.Labels[0]?.ToString() + addStr;
                в4.FillStyles[0] = new NColorFillStyle(Color.Orange);
            }    
            else if (Room.Category == TRoomCategory.rcV3)
            {
                // The default is index 0. isAnyPlacementSquareOver10 is tested before
                // isLPlacementsSmall, so when both are true the index is 2.
                int index = 0;
                if (Room.isAnyPlacementSquareOver10)
                    index = 2;
                else if (Room.isLPlacementsSmall)
                    index = 3;

                // The new label always starts from the text of point 0, whichever index is marked.
                в3.Labels[index] = в3.Labels[0]?.ToString() + addStr;
                в3.FillStyles[index] = new NColorFillStyle(Color.Orange);
            }
            else if (Room.Category == TRoomCategory.rcV2)
            {
                // The index becomes 1 at the first placement that has gsum ≤ 1400 and
                // isQ_above_064gH. For example, placements with gsum 1500 (Q true) and 1200 (Q
                // true) give 1 at the second placement; with no match it stays 0.
                int index = 0;
                foreach (var placement in Room.getChildsCast<categories.BaseClasses.IPlacement>())
                {
                    if (placement.gsum <= 1400)
                    {
                        if (placement.isQ_above_064gH)
                        {
                            index = 1;
                            break;
                        }
                    }
                }

                в2.Labels[index] = в2.Labels[0]?.ToString() + addStr;
                в2.FillStyles[index] = new NColorFillStyle(Color.Orange);
            }
            else if (Room.Category == TRoomCategory.rcV1)
            {
                // This is the same search as for В2, but with a limit of 2200.
                int index = 0;
                foreach (var placement in Room.getChildsCast<categories.BaseClasses.IPlacement>())
                {
                    if (placement.gsum <= 2200)
                    {
                        if (placement.isQ_above_064gH)
                        {
                            index = 1;
                            break;
                        }
                    }
                }
                
                // Unlike the В3 and В2 cases, this label starts from the text of the marked point
                // itself.
                в1.Labels[index] = в1.Labels[index]?.ToString() + addStr;
                в1.FillStyles[index] = new NColorFillStyle(Color.Orange);
            }
        }

        public void Dispose()
        {
            // A control supplied by the caller is disposed here too, not only one this class
            // created.
            _chartControl?.Dispose();
        }
    }
}
