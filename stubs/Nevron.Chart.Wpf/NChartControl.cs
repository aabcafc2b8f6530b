// Stand-in for Nevron.Chart.Wpf (chart renderer): a WPF element that holds the chart panels, draws nothing and exports them through the image exporter.
using System;
using System.Windows;
using Nevron.Chart;
using Nevron.GraphicsCore;

namespace Nevron.Chart.Wpf
{
    public class NChartControl : FrameworkElement, IDisposable
    {
        public NPanelCollection Panels { get; } = new NPanelCollection();
        // Диаграммы, легенды и надписи - панели одного списка
        public NPanelCollection Charts => Panels;
        public NPanelCollection Legends => Panels;
        public NPanelCollection Labels => Panels;
        public NBackgroundStyle BackgroundStyle { get; } = new NBackgroundStyle();
        public NImageExporter ImageExporter { get; } = new NImageExporter();

        public void Refresh() { InvalidateVisual(); }

        public void Dispose() { Panels.Clear(); }
    }
}
