/*
 * Draws an ICustomChart's points as a line with sphere markers on a Cartesian chart whose Y axis
 * is fixed to 0..100. It also adds a red reference line at Y = 5 running from the first point's X
 * to the last point's. Render fills a given control on that control's thread. SaveToPng renders
 * into a new 1200 by 800 control and exports it as a PNG at 192 dpi.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using categories.BaseClasses;
using System.Drawing;

namespace categories.Charts
{
    public static class CCustomChartRenderer
    {
        public static void Render(NChartControl renderControl, ICustomChart source)
        {
            // A null control or source returns without drawing anything.
            if (renderControl == null || source == null)
                return;

            if (renderControl.Dispatcher.CheckAccess() == false)
            {
                renderControl.Dispatcher.Invoke(new Action(() => { Render(renderControl, source); }));
                return;
            }

            // Clearing first lets Render be called again on the same control without stacking a
            // second chart.
            renderControl.Panels.Clear();

            // create cartesian chart
            NCartesianChart cartesianChart = new NCartesianChart();
            renderControl.Charts.Add(cartesianChart);
            cartesianChart.BoundsMode = BoundsMode.Stretch;

            IReadOnlyList<KeyValuePair<double, double>> points = source.Points;
            // With no points the Cartesian chart stays empty, and the reference line, which reads
            // points[0], is never built.
            if (points.Count > 0)
            {
                NLineSeries lineSeries1 = (NLineSeries)cartesianChart.Series.Add(SeriesType.Line);
                lineSeries1.UseXValues = true;
                foreach (var point in points)
                    lineSeries1.AddDataPoint(new NDataPoint(point.Key, point.Value));
                lineSeries1.DataLabelStyle.Visible = false;
                lineSeries1.MarkerStyle.Visible = true;
                lineSeries1.MarkerStyle.PointShape = PointShape.Sphere;
                lineSeries1.MarkerStyle.Width = new NLength(10, NGraphicsUnit.Pixel);
                lineSeries1.MarkerStyle.Height = new NLength(10, NGraphicsUnit.Pixel);

                NLinearScaleConfigurator scaleX = new NLinearScaleConfigurator();
                scaleX.Title.Text = source.AxisXTitle;
                cartesianChart.Axis(StandardAxis.PrimaryX).ScaleConfigurator = scaleX;
                cartesianChart.Axis(StandardAxis.PrimaryY).ScaleConfigurator.Title.Text = source.AxisYTitle;

                // set range view
                cartesianChart.Axis(StandardAxis.PrimaryY).View = new NRangeAxisView(new NRange1DD(0, 100), true, false);

                NLineSeries lineSeries2 = (NLineSeries)cartesianChart.Series.Add(SeriesType.Line);
                lineSeries2.UseXValues = true;
                // The line's X span is the first and last point's keys, so it covers the data
                // range only when the points are in key order.
                lineSeries2.AddDataPoint(new NDataPoint(points[0].Key, 5));
                lineSeries2.AddDataPoint(new NDataPoint(points[points.Count - 1].Key, 5));
                lineSeries2.DataLabelStyle.Visible = false;
                lineSeries2.BorderStyle.Color = Color.Red;
            }

            renderControl.Refresh();
        }

        public static void SaveToPng(ICustomChart source, string fileName)
        {
            if (Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { SaveToPng(source, fileName); }));
                return;
            }

            // Render runs on this same thread here, so its dispatcher check passes.
            NChartControl chartControl = new NChartControl() {Width = 1200, Height = 800};
            chartControl.BackgroundStyle.FrameStyle.Visible = false;
            Render(chartControl, source);
            chartControl.ImageExporter.SaveToFile(fileName, new NSize((int)chartControl.Width, (int)chartControl.Height), new NResolution(192, 192), new NPngImageFormat());
        }
    }
}
