/*
 * A progress window whose XAML sizes are multiplied by ConfigBus.UIScale after loading, with the
 * factor exposed as the "UIScale" resource; the cancel button closes it.
 */
using telrara.Buses;
using System.Windows;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    public partial class ParallelProgressWindow : Window
    {
        public ParallelProgressWindow()
        {
            InitializeComponent();
            double scale = ConfigBus.UIScale;
            Width *= scale;
            Height *= scale;
            MinWidth *= scale;
            MinHeight *= scale;
            Resources["UIScale"] = scale;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
