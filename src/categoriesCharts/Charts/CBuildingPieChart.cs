/*
 * Builds a pie chart of a building's floor area by room category and exports it as a PNG. The
 * constructor takes or creates an NChartControl and lays out one pie chart, a right-hand legend
 * and a footer label once. Refresh then rebuilds the pie's single series from Building and redraws
 * it, so Building must be set before Refresh for anything to show. UpdateChart asks the building
 * for an area, a share and a flag per category, then picks a layout: every category as its own
 * slice, or the leading categories merged into one detached slice at the first threshold met.
 * Refresh, both save methods and the layout step re-run themselves on the dispatcher thread when
 * called from another thread.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows;
using Nevron.Chart;
using Nevron.Chart.Wpf;
using Nevron.GraphicsCore;
using categories.BaseClasses;

namespace categories.Charts
{
    public class CBuildingPieChart : IDisposable
    {
        public CBuildingPieChart(object chartControl)
        {
            // _pieChart is created before CreateChartControl because that method adds it to the
            // control's chart collection.
            _pieChart = new NPieChart();

            // An argument of any other type becomes null here, and CreateChartControl then makes a
            // fresh 1200 by 800 control instead of using it.
            _chartControl = chartControl as NChartControl;
            CreateChartControl();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the chart control whether it was passed in or created here, so a control passed
        /// to the constructor must not be used after this object is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_chartControl != null)
                _chartControl.Dispose();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Read only by UpdateChart; while it is null, Refresh leaves the pie empty.
        /// </summary>
        public IBuilding Building { get; set; }

        #endregion

        #region Public Methods

        public void Refresh()
        {
            // Invoke is synchronous, so the caller waits while the chart is rebuilt on the
            // control's thread, where the re-entered call passes this check.
            if (_chartControl.Dispatcher.CheckAccess() == false)
            {
                _chartControl.Dispatcher.Invoke(new Action(Refresh));
                return;
            }

            // UpdateChart replaces the series before the redraw; calling only _pieChart.Refresh
            // would redraw the old data.
            UpdateChart();
            _pieChart.Refresh();
        }

        public void SaveToStream(Stream stream)
        {
            if (_chartControl.Dispatcher.CheckAccess() == false)
            {
                _chartControl.Dispatcher.Invoke(new Action<Stream>(SaveToStream), stream);
                return;
            }

            // Exports at 1.2 times the control size: a 1200 by 800 control gives a 1440 by 960 PNG
            // at 300 dpi, and the int casts drop any fraction.
            double scale = 1.2;
            double width = _chartControl.Width * scale;
            double height = _chartControl.Height * scale;
            _chartControl.ImageExporter.SaveToStream(stream, new NSize((int)width, (int)height), new NResolution(300, 300), new NPngImageFormat());
        }

        public void SaveToPng(string filename)
        {
            if (_chartControl.Dispatcher.CheckAccess() == false)
            {
                _chartControl.Dispatcher.Invoke(new Action<string>(SaveToPng), filename);
                return;
            }

            // Same size, resolution and format as SaveToStream, but written to a file path.
            double scale = 1.2;
            double width = _chartControl.Width * scale;
            double height = _chartControl.Height * scale;
            _chartControl.ImageExporter.SaveToFile(filename, new NSize((int)width, (int)height), new NResolution(300, 300), new NPngImageFormat());
        }

        private void CreateChartControl()
        {
            // Uses the application dispatcher rather than the control's, because when this runs
            // from the constructor the control may not exist yet.
            if (Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { CreateChartControl(); }));
                return;
            }

            // These sizes apply only to a control created here; a supplied control keeps its own
            // Width and Height, which the export methods then scale.
            const int pieChartWidth = 1200;
            const int pieChartHeight = 800;

            // create the Nevron Chart control
            if (_chartControl == null)
            {
                _chartControl = new NChartControl();
                _chartControl.Width = pieChartWidth;
                _chartControl.Height = pieChartHeight;
            }
            // Clearing the panels first means a supplied control starts with only the pie, legend
            // and footer added below.
            _chartControl.Panels.Clear();
            _chartControl.BackgroundStyle.FrameStyle.Visible = false;

            // add the pie chart element to the chart control
            _chartControl.Charts.Add(_pieChart);
            // Places the pie 15% from the left and 5% from the top, 35% wide and 80% high, leaving
            // the right side free for the right-docked legend.
            _pieChart.BoundsMode = BoundsMode.Fit;
            _pieChart.Location = new NPointL(new NLength(15, NRelativeUnit.ParentPercentage), new NLength(5, NRelativeUnit.ParentPercentage));
            _pieChart.Size = new NSizeL(new NLength(35, NRelativeUnit.ParentPercentage), new NLength(80, NRelativeUnit.ParentPercentage));

            // The legend is kept in a field because UpdateChart attaches each new series to it
            // through DisplayOnLegend.
            _chartLegend = _chartControl.Legends.Add();
            // Alpha 124 of 255 makes the white legend fill about half transparent; the zero-width
            // borders hide its frame.
            _chartLegend.FillStyle = new NColorFillStyle(Color.FromArgb(124, 255, 255, 255));
            _chartLegend.HorizontalBorderStyle.Width = new NLength(0);
            _chartLegend.VerticalBorderStyle.Width = new NLength(0);
            _chartLegend.SetPredefinedLegendStyle(PredefinedLegendStyle.Right);
            _chartLegend.Data.CellMargins = new NMarginsL(new NLength(6, NGraphicsUnit.Pixel), new NLength(3, NGraphicsUnit.Pixel), new NLength(6, NGraphicsUnit.Pixel), new NLength(3, NGraphicsUnit.Pixel));

            // Created once here; UpdateChart only switches its visibility.
            _footer = _chartControl.Labels.AddFooter(Properties.Resources.BuildingChartFooter);
            _footer.TextStyle.FontStyle = new NFontStyle("Calibri", 8.0f, System.Drawing.FontStyle.Italic);
            _footer.ContentAlignment = ContentAlignment.TopCenter;
            // 50 + 35 puts the footer's top centre at half the width and 85% of the height, right
            // below the pie, which ends at 85% (5% top plus 80% height).
            _footer.Location = new NPointL(new NLength(50, NRelativeUnit.ParentPercentage), new NLength(50 + 35, NRelativeUnit.ParentPercentage));
        }
        
        /// <summary>
        /// Rebuilds the single pie series from Building: queries nine categories, builds one
        /// optional slice per category plus a remainder slice, then lets the first matching branch
        /// decide which slices are added and whether the footer shows.
        /// </summary>
        private void UpdateChart()
        {
            // clear all series from the pie chart
            _pieChart.Series.Clear();

            // Returning here after the clear leaves an empty pie rather than the previous
            // building's slices.
            if (Building == null)
                return;

            // if there are no rooms - return
            if (Building.GetEnabledRooms().Any() == false)
                return;

            // create pie series
            NPieSeries pieSeries = new NPieSeries();
            _pieChart.Series.Add(pieSeries);
            pieSeries.ClockwiseDirection = true;
            pieSeries.BeginAngle = 90; // начать сектора от вертикали вверх
            // Rim mode draws each label outside the pie with 10-unit arrows; the label text is
            // just the slice name.
            pieSeries.LabelMode = PieLabelMode.Rim;
            pieSeries.DataLabelStyle.ArrowLength = new NLength(10);
            pieSeries.DataLabelStyle.ArrowPointerLength = new NLength(10);
            pieSeries.DataLabelStyle.Format = "<label>";
            pieSeries.DataLabelStyle.TextStyle = new NTextStyle(new NFontStyle("Calibri", 9.0f));
            pieSeries.Legend.DisplayOnLegend = _chartLegend;
            // DataPoints mode gives one legend row per slice, showing name, percent and area with
            // the unit text from resources.
            pieSeries.Legend.Mode = SeriesLegendMode.DataPoints;
            pieSeries.Legend.Format = "<label>: <percent> (<value> " + telrara.Properties.Resources.muM2 + ")";
            pieSeries.Legend.TextStyle = new NTextStyle(new NFontStyle("Calibri", 8.0f));

            // А
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcA, out double squareCategoryA, out double shareCategoryA, out bool notEnabledCategoryA);
            // Б
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcB, out double squareCategoryB, out double shareCategoryB, out bool notEnabledCategoryB);
            // В1
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV1, out double squareCategoryB1, out double shareCategoryB1, out bool notEnabledCategoryB1);
            // В2
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV2, out double squareCategoryB2, out double shareCategoryB2, out bool notEnabledCategoryB2);
            // В3
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV3, out double squareCategoryB3, out double shareCategoryB3, out bool notEnabledCategoryB3);
            // В4
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcV4, out double squareCategoryB4, out _, out _);
            // Г
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcG, out double squareCategoryC, out double shareCategoryC, out _);
            // Д
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcD, out double squareCategoryD, out _, out _);
            // ПОМ
            Building.GetRoomsOfCategoryInfo(r => r.Category == TRoomCategory.rcUnknown, out double squareUnknownPomRoom, out _, out _);

            // А+Б
            double squareCategoryAB = squareCategoryA + squareCategoryB;
            // А+Б+В1+В2+В3
            double squareCategoryAB123 = squareCategoryA + squareCategoryB + squareCategoryB1 + squareCategoryB2 + squareCategoryB3;
            // А+Б+В1+В2+В3+Г
            double squareCategoryAB123C = squareCategoryAB123 + squareCategoryC;

            // доля А+Б
            double shareCategoryAB = shareCategoryA + shareCategoryB;
            // доля А+Б+В1+В2+В3
            double shareCategoryAB123 = shareCategoryAB + shareCategoryB1 + shareCategoryB2 + shareCategoryB3;
            // доля А+Б+В1+В2+В3+Г
            double shareCategoryAB123C = shareCategoryAB123 + shareCategoryC;

            // явно есть фактическое разделение на категории А и Б
            bool notEnabledCategoryAB = notEnabledCategoryA && notEnabledCategoryB;
            // явно есть фактическое разделение на категории B1, B2 и B3
            bool notEnabledCategoryB1_2_3 = notEnabledCategoryAB && notEnabledCategoryB1 && notEnabledCategoryB2 && notEnabledCategoryB3;

            // категория А
            NPieDataPoint pieDataPointCategoryA = squareCategoryA > 0 ? new NPieDataPoint(squareCategoryA, 0, (notEnabledCategoryA ? "А*" : "А"), new NColorFillStyle(Color.Red)) : null;
            // категория Б
            NPieDataPoint pieDataPointCategoryB = squareCategoryB > 0 ? new NPieDataPoint(squareCategoryB, 0, (notEnabledCategoryB ? "Б*" : "Б"), new NColorFillStyle(Color.Red)) : null;
            // категория В1
            NPieDataPoint pieDataPointCategoryB1 = squareCategoryB1 > 0 ? new NPieDataPoint(squareCategoryB1, 0, (notEnabledCategoryB1 ? "В1*" : "В1"), new NColorFillStyle(Color.Orange)) : null;
            // категория В2
            NPieDataPoint pieDataPointCategoryB2 = squareCategoryB2 > 0 ? new NPieDataPoint(squareCategoryB2, 0, (notEnabledCategoryB2 ? "В2*" : "В2"), new NColorFillStyle(Color.Orange)) : null;
            // категория В3
            NPieDataPoint pieDataPointCategoryB3 = squareCategoryB3 > 0 ? new NPieDataPoint(squareCategoryB3, 0, (notEnabledCategoryB3 ? "В3*" : "В3"), new NColorFillStyle(Color.Orange)) : null;
            // категория В4
            NPieDataPoint pieDataPointCategoryB4 = squareCategoryB4 > 0 ? new NPieDataPoint(squareCategoryB4, 0, "В4", new NColorFillStyle(Color.Orange)) : null;
            // категория Г
            NPieDataPoint pieDataPointCategoryC = squareCategoryC > 0 ? new NPieDataPoint(squareCategoryC, 0, "Г", new NColorFillStyle(Color.ForestGreen)) : null;
            // категория Д
            NPieDataPoint pieDataPointCategoryD = squareCategoryD > 0 ? new NPieDataPoint(squareCategoryD, 0, "Д", new NColorFillStyle(Color.CornflowerBlue)) : null;
            // ПОМ
            NPieDataPoint pieDataPointCategoryPom = squareUnknownPomRoom > 0 ? new NPieDataPoint(squareUnknownPomRoom, 0, Properties.Resources.Unknown, new NColorFillStyle(Color.DimGray)) : null;
            // ПРОЧИЕ
            double squareOther = Building.Square - squareCategoryA - squareCategoryB - squareCategoryB1 - squareCategoryB2 - squareCategoryB3 - squareCategoryB4 - squareCategoryC - squareCategoryD - squareUnknownPomRoom;
            // Each slice exists only when its area is positive; otherwise its point is null and
            // the branches below skip it. The second constructor argument is the detachment, 0 for
            // these single slices. A label gets an asterisk when that category's flag from
            // GetRoomsOfCategoryInfo is set. The remainder is Building.Square minus all nine
            // queried areas: 1000 total with 700 categorised gives a 300 slice, while a zero or
            // negative remainder adds none.
            NPieDataPoint pieDataPointOther = squareOther > 0 ? new NPieDataPoint(squareOther, 0, Properties.Resources.OtherRooms, new NColorFillStyle(Color.CadetBlue)) : null;

            // Each of these flags needs both a set category flag and an existing slice, so a
            // flagged category with no area does not turn on the footer in branches that use them.
            bool hasFactCategoryDivistion = false;
            bool factCategoryDivistionA = pieDataPointCategoryA != null && notEnabledCategoryA;
            bool factCategoryDivistionB = pieDataPointCategoryB != null && notEnabledCategoryB;
            bool factCategoryDivistionB1 = pieDataPointCategoryB1 != null && notEnabledCategoryB1;
            bool factCategoryDivistionB2 = pieDataPointCategoryB2 != null && notEnabledCategoryB2;
            bool factCategoryDivistionB3 = pieDataPointCategoryB3 != null && notEnabledCategoryB3;

            // The branches are tried in order and the first match decides the layout. Each
            // condition joins a small threshold (share above 0.05 or a small area), which counts
            // only while the relevant flag is clear, with a large threshold (share above 0.25 or a
            // large area), which applies regardless, because && binds tighter than ||. A building
            // of unknown category skips merging and gets every slice separately.
            if (Building.Category == TBuildingCategory.bcUnknown)
            {
                if (pieDataPointCategoryA != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryA);
                if (pieDataPointCategoryB != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB);
                if (pieDataPointCategoryB1 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB1);
                if (pieDataPointCategoryB2 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB2);
                if (pieDataPointCategoryB3 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB3);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryC != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryC);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                hasFactCategoryDivistion = factCategoryDivistionA || factCategoryDivistionB || factCategoryDivistionB1 || factCategoryDivistionB2 || factCategoryDivistionB3;
            }
            else if ((shareCategoryA > 0.05 || squareCategoryA > 200.0) && notEnabledCategoryA == false || (shareCategoryA > 0.25 || squareCategoryA > 1000.0))                                  // если отдельно стоит категория  А, то выделим её отдельным кусочком
            {
                // A is added first so that Detachments[0] addresses its slice and pulls it out by
                // 10. As a worked case, a share of 0.03 with an area of 250 and a clear flag
                // passes on 250 > 200, but with the flag set it would need a share above 0.25 or
                // an area above 1000.
                pieSeries.AddDataPoint(pieDataPointCategoryA);
                pieSeries.Detachments[0] = 10;
                if (pieDataPointCategoryB != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB);
                if (pieDataPointCategoryB1 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB1);
                if (pieDataPointCategoryB2 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB2);
                if (pieDataPointCategoryB3 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB3);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryC != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryC);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                // Like the unknown and fallback branches, the footer follows each category's own
                // flag-and-slice test.
                hasFactCategoryDivistion = factCategoryDivistionA || factCategoryDivistionB || factCategoryDivistionB1 || factCategoryDivistionB2 || factCategoryDivistionB3;
            }
            else if ((shareCategoryAB > 0.05 || squareCategoryAB > 200.0) && notEnabledCategoryAB == false || (shareCategoryAB > 0.25 || squareCategoryAB > 1000.0))                                // если отдельно стоят категории А и Б, то выделим их одним кусочком
            {
                // A and Б go into one slice detached by 10, and their single slices are not added,
                // so their areas appear only here; the asterisk needs both flags set.
                NPieDataPoint pieDataPointCategoryAB = new NPieDataPoint(squareCategoryAB, 10, (notEnabledCategoryAB ? "(А + Б)*" : "А + Б"), new NColorFillStyle(Color.Red));
                pieSeries.AddDataPoint(pieDataPointCategoryAB);
                if (pieDataPointCategoryB1 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB1);
                if (pieDataPointCategoryB2 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB2);
                if (pieDataPointCategoryB3 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB3);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryC != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryC);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                // Uses notEnabledCategoryAB directly, so the footer shows when both flags are set
                // even if neither category has area.
                hasFactCategoryDivistion = notEnabledCategoryAB || factCategoryDivistionB1 || factCategoryDivistionB2 || factCategoryDivistionB3;
            }
            else if ((shareCategoryAB123 > 0.05 && squareCategoryAB > 0.0 && notEnabledCategoryB1_2_3 == false) ||
                     (shareCategoryAB123 > 0.1 && squareCategoryAB == 0.0 && notEnabledCategoryB1_2_3 == false) ||
                     (shareCategoryAB123 > 0.25 || squareCategoryAB123 > 3500.0))                                                                                                                            // если отдельно стоят категории В1, В2 и В3, то выделим их одним кусочком
            {
                // The lower share threshold is 0.05 when A or Б has area and 0.1 when neither
                // does. With A and Б at zero and В1..В3 at a share of 0.08 over 2000 area, no test
                // passes, so the next branch is tried. The label drops the A + Б part when their
                // area is zero.
                string strNameCategoryAB123 = (squareCategoryAB > 0.0) ? "А + Б + В1..В3" : "В1..В3";
                // notEnabledCategoryB1_2_3 is true only when the A, Б, В1, В2 and В3 flags are all
                // set, so the asterisk wraps the whole merged label.
                if (notEnabledCategoryB1_2_3)
                    strNameCategoryAB123 = "(" + strNameCategoryAB123 + ")*";
                NPieDataPoint pieDataPointCategoryAB123 = new NPieDataPoint(squareCategoryAB123, 10, strNameCategoryAB123, new NColorFillStyle(Color.Orange));
                pieSeries.AddDataPoint(pieDataPointCategoryAB123);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryC != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryC);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                // The footer follows the same combined flag that decided the asterisk.
                hasFactCategoryDivistion = notEnabledCategoryB1_2_3;
            }
            else if (shareCategoryAB123C > 0.05 && notEnabledCategoryB1_2_3 == false || (shareCategoryAB123C > 0.25 || squareCategoryAB123C > 5000.0)) // если  г о р о с т ь  - пренебрегаем смешанными типами
            {
                // Merges A through Г into one detached green slice, so Г is not added separately;
                // В4, Д, unknown and remaining rooms stay separate. A share of 0.2 with the
                // combined flag set and an area of 4000 fails all three tests and falls through to
                // the else.
                NPieDataPoint pieDataPointCategoryAB123C = new NPieDataPoint(squareCategoryAB123C, 10,
                    notEnabledCategoryB1_2_3 ? "(А + Б + В1..В3)* + Г" : "А + Б + В1..В3 + Г", new NColorFillStyle(Color.ForestGreen));
                pieSeries.AddDataPoint(pieDataPointCategoryAB123C);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                hasFactCategoryDivistion = notEnabledCategoryB1_2_3;
            }
            else // иначе - рисуем всё как есть
            {
                // No threshold met: every nonempty category is drawn separately with no detached
                // slice, the same as in the unknown-category branch.
                if (pieDataPointCategoryA != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryA);
                if (pieDataPointCategoryB != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB);
                if (pieDataPointCategoryB1 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB1);
                if (pieDataPointCategoryB2 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB2);
                if (pieDataPointCategoryB3 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB3);
                if (pieDataPointCategoryB4 != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryB4);
                if (pieDataPointCategoryC != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryC);
                if (pieDataPointCategoryD != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryD);
                if (pieDataPointCategoryPom != null)
                    pieSeries.AddDataPoint(pieDataPointCategoryPom);
                if (pieDataPointOther != null)
                    pieSeries.AddDataPoint(pieDataPointOther);

                hasFactCategoryDivistion = factCategoryDivistionA || factCategoryDivistionB || factCategoryDivistionB1 || factCategoryDivistionB2 || factCategoryDivistionB3;
            }

            // Set on every pass that reaches the branches, so the footer shows only when the
            // chosen layout marked a flagged category.
            _footer.Visible = hasFactCategoryDivistion;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Replaced by a new control in CreateChartControl when the constructor's argument was not
        /// an NChartControl; Refresh and both save methods dereference it.
        /// </summary>
        NChartControl _chartControl;
        /// <summary>
        /// Kept for the whole lifetime of this object; UpdateChart replaces only its series.
        /// </summary>
        readonly NPieChart _pieChart;
        NLegend _chartLegend;
        NLabel _footer;

        #endregion
    }
}
