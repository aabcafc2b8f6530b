// Stand-in for Nevron.Chart (chart renderer): the chart, series, legend, label and axis objects keep what the charts set; the image exporter writes a blank PNG.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using Nevron.Dom;
using Nevron.GraphicsCore;
using Nevron.GraphicsGL;

namespace Nevron.Chart
{
    public enum BoundsMode { Fit, Stretch }
    public enum SeriesType { Line, Bar }
    public enum StandardAxis { PrimaryX, PrimaryY }
    public enum PieLabelMode { Rim }
    public enum SeriesLegendMode { DataPoints }
    public enum MultiBarMode { Stacked }
    public enum PointShape { Sphere }
    public enum PredefinedLegendStyle { Right }
    public enum ChangeValueType { Percentage }

    /// <summary>Экспорт изображения графика. Заменитель графики не рисует: PNG заданного размера остаётся пустым (белым).</summary>
    public class NImageExporter
    {
        public void SaveToFile(string fileName, NSize size, NResolution resolution, NPngImageFormat format)
        {
            using (var stream = File.Create(fileName))
                SaveToStream(stream, size, resolution, format);
        }

        public void SaveToStream(Stream stream, NSize size, NResolution resolution, NPngImageFormat format)
        {
            // The stub writes a blank image of the given size, while the library's exporter
            // renders the chart.
            NPngRaster.Write(stream, size.Width, size.Height, resolution.DpiX, resolution.DpiY);
        }
    }

    /// <summary>Панели элемента графика: диаграммы, легенды, надписи.</summary>
    public class NPanelCollection : Collection<NPanel>
    {
        public NLegend Add()
        {
            var legend = new NLegend();
            Add(legend);
            return legend;
        }

        public NLabel AddFooter(string text)
        {
            var label = new NLabel { Text = text };
            Add(label);
            return label;
        }
    }

    public class NPanel
    {
        public BoundsMode BoundsMode { get; set; }
        public PanelDockMode DockMode { get; set; }
        public NPointL Location { get; set; }
        public NSizeL Size { get; set; }
        public void Refresh() { }
    }

    public class NLabel : NPanel
    {
        public string Text { get; set; }
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
        public ContentAlignment ContentAlignment { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class NLegendData { public NMarginsL CellMargins { get; set; } }

    public class NLegend : NPanel
    {
        public NColorFillStyle FillStyle { get; set; }
        public NStrokeStyle HorizontalBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle VerticalBorderStyle { get; } = new NStrokeStyle();
        public NLegendData Data { get; } = new NLegendData();
        public PredefinedLegendStyle PredefinedStyle { get; private set; }
        public void SetPredefinedLegendStyle(PredefinedLegendStyle style) { PredefinedStyle = style; }
    }

    public class NChart : NPanel
    {
        public NSeriesCollection Series { get; } = new NSeriesCollection();
    }

    public class NPieChart : NChart { }

    public class NCartesianChart : NChart
    {
        private readonly Dictionary<StandardAxis, NAxis> _axes = new Dictionary<StandardAxis, NAxis>();

        public NAxis Axis(StandardAxis axis)
        {
            if (!_axes.TryGetValue(axis, out var result))
                _axes[axis] = result = new NAxis(axis == StandardAxis.PrimaryY ? new NLinearScaleConfigurator() : new NStandardScaleConfigurator());
            return result;
        }
    }

    public class NAxis
    {
        public NAxis(NStandardScaleConfigurator scaleConfigurator) { ScaleConfigurator = scaleConfigurator; }
        public NStandardScaleConfigurator ScaleConfigurator { get; set; }
        public NRangeAxisView View { get; set; }
    }

    public class NStandardScaleConfigurator
    {
        public NLabel Title { get; } = new NLabel();
        public bool AutoLabels { get; set; } = true;
        public List<string> Labels { get; } = new List<string>();
    }

    public class NLinearScaleConfigurator : NStandardScaleConfigurator { }

    public readonly record struct NRange1DD(double Begin, double End);

    public class NRangeAxisView
    {
        public NRangeAxisView(NRange1DD range, bool fixedBegin, bool fixedEnd) { Range = range; FixedBegin = fixedBegin; FixedEnd = fixedEnd; }
        public NRange1DD Range { get; }
        public bool FixedBegin { get; }
        public bool FixedEnd { get; }
    }

    public class NSeriesCollection : Collection<NSeries>
    {
        public NSeries Add(SeriesType type)
        {
            NSeries series = type == SeriesType.Line ? new NLineSeries() : new NBarSeries();
            Add(series);
            return series;
        }
    }

    public class NDataPoint
    {
        public NDataPoint(double value) { Value = value; }
        public NDataPoint(double value, string label) { Value = value; Label = label; }
        public NDataPoint(double x, double value) { X = x; Value = value; }
        public double Value { get; }
        public double X { get; }
        public string Label { get; }
        public NColorFillStyle FillStyle { get; protected set; }
    }

    public class NPieDataPoint : NDataPoint
    {
        public NPieDataPoint(double value, double detachment, string label, NColorFillStyle fillStyle) : base(value, label) { Detachment = detachment; FillStyle = fillStyle; }
        public double Detachment { get; }
    }

    public class NDataLabelStyle
    {
        public bool Visible { get; set; } = true;
        public string Format { get; set; } = "<value>";
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
        public VertAlign VertAlign { get; set; }
        public NLength ArrowLength { get; set; }
        public NLength ArrowPointerLength { get; set; }
    }

    public class NSeriesLegend
    {
        public NLegend DisplayOnLegend { get; set; }
        public SeriesLegendMode Mode { get; set; }
        public string Format { get; set; }
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
    }

    public class NMarkerStyle
    {
        public bool Visible { get; set; }
        public PointShape PointShape { get; set; }
        public NLength Width { get; set; }
        public NLength Height { get; set; }
    }

    /// <summary>Ряд данных: значения, подписи и заливки точек по индексу.</summary>
    public class NSeries
    {
        public string Name { get; set; }
        public NDataLabelStyle DataLabelStyle { get; } = new NDataLabelStyle();
        public NSeriesLegend Legend { get; } = new NSeriesLegend();
        public NStrokeStyle BorderStyle { get; } = new NStrokeStyle();
        public List<double> Values { get; } = new List<double>();
        public List<double> XValues { get; } = new List<double>();
        public List<object> Labels { get; } = new List<object>();
        public List<NColorFillStyle> FillStyles { get; } = new List<NColorFillStyle>();

        public void AddDataPoint(NDataPoint point)
        {
            Values.Add(point.Value);
            XValues.Add(point.X);
            Labels.Add(point.Label);
            FillStyles.Add(point.FillStyle);
        }
    }

    public class NLineSeries : NSeries
    {
        public bool UseXValues { get; set; }
        public NMarkerStyle MarkerStyle { get; } = new NMarkerStyle();
    }

    public class NBarSeries : NSeries
    {
        public MultiBarMode MultiBarMode { get; set; }
        public double WidthPercent { get; set; }
    }

    public class NPieSeries : NSeries
    {
        public bool ClockwiseDirection { get; set; }
        public double BeginAngle { get; set; }
        public PieLabelMode LabelMode { get; set; }
        public List<double> Detachments { get; } = new List<double>();

        public void AddDataPoint(NPieDataPoint point)
        {
            base.AddDataPoint(point);
            Detachments.Add(point.Detachment);
        }
    }

    public class NTreeMapNode { }

    public class NTreeMapNodeCollection : Collection<NTreeMapNode>
    {
        public void AddChild(NTreeMapNode node) { Add(node); }
    }

    public class NGroupTreeMapNode : NTreeMapNode
    {
        public NGroupTreeMapNode(string label = null) { Label = label; }
        public string Label { get; }
        public NTreeMapNodeCollection ChildNodes { get; } = new NTreeMapNodeCollection();
    }

    public class NValueTreeMapNode : NTreeMapNode
    {
        public NValueTreeMapNode(double value, double changeValue, string label) { Value = value; ChangeValue = changeValue; Label = label; }
        public double Value { get; }
        public double ChangeValue { get; }
        public string Label { get; }
        public ChangeValueType ChangeValueType { get; set; }
    }

    public class NTreeMapChart : NChart
    {
        public NGroupTreeMapNode RootTreeMapNode { get; } = new NGroupTreeMapNode();
    }
}
