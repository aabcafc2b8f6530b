/*
 * Shows the selected custom chart in a linked CustomChartPanel and keeps it current. A refresh
 * runs on each cursor change and on each UPDATE_OBJECT_REPORT message, and the work is posted to
 * the panel's dispatcher, where the chart is either bound and rendered or the panel is hidden.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using categories.Charts;
using categories.BaseClasses;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace categories.Views
{
    public class CCustomChartView : telrara.Views.CCursorView
    {
        protected CustomChartPanel _customChartPanel;

        public override void initialize()
        {
            base.initialize();
            addComponentName("customChartPanel");
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_OBJECT_REPORT, OnUpdateMessage);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void linkWithControl(object control)
        {
            if (control is CustomChartPanel)
                _customChartPanel = control as CustomChartPanel;
        }

        public override void update()
        {
            // Until a panel is linked, the null-conditional call makes this do nothing. The
            // current object is read inside the posted delegate, so it is the selection at the
            // moment the delegate runs.
            _customChartPanel?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                ICustomChart? obj = getCurrentObject() as ICustomChart;
                // A disabled chart counts as no chart. The DataContext is cleared along with
                // hiding the panel, so no old chart stays bound.
                if (obj is null || !obj.IsEnabled)
                {
                    _customChartPanel.Visibility = Visibility.Hidden;
                    _customChartPanel.DataContext = null;
                    return;
                }
                _customChartPanel.Visibility = Visibility.Visible;
                _customChartPanel.SetChartAsDataContext(obj);
                _customChartPanel.RenderChart();
            }));
        }

        public override void onCursorChanged()
        {
            update();
        }

        private void OnUpdateMessage(object? arg)
        {
            update();
        }
    }
}
