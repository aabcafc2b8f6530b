/*
 * The control shows a caption label above a progress bar that runs from 0 to count and starts
 * empty. Both are public readonly fields, so owners such as ProgressDialog change their content
 * and values directly.
 */
using System.Windows.Controls;

namespace telrara.Controls
{
    /// <summary>
    /// Подпись и полоса прогресса одной задачи.
    /// </summary>
    public class ProgressControl : UserControl
    {
        public readonly Label lblCaption;
        public readonly ProgressBar pBar;

        public ProgressControl(string caption, int count)
        {
            lblCaption = new Label { Content = caption, Padding = new System.Windows.Thickness(0, 4, 0, 2) };
            pBar = new ProgressBar { Height = 16, Minimum = 0, Maximum = count, Value = 0 };
            var panel = new StackPanel();
            panel.Children.Add(lblCaption);
            panel.Children.Add(pBar);
            Content = panel;
        }
    }
}
