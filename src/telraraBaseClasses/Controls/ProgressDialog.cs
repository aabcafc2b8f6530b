/*
 * The dialog is fixed-width, with a message, a 0–100 main bar, an optional sub-task bar and an
 * optional cancel button. Each setter can be called from any thread because it goes through
 * invoke. When an action is given, it starts on a pool thread after the first render. The dialog
 * closes when the action ends, whether it failed or not, and a failure is logged. _isClosed guards
 * every self-close, so a cancel followed by a finishing action does not close twice.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using telrara.Buses;
using telrara.Info;

namespace telrara.Controls
{
    /// <summary>
    /// Окно прогресса длительной операции. Если задано действие, оно выполняется в фоновом потоке,
    /// пока окно показано, и окно закрывается по его завершении.
    /// </summary>
    public class ProgressDialog : Window
    {
        private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        private readonly ProgressBar _progress = new ProgressBar { Height = 18, Maximum = 100 };
        /// <summary>
        /// The sub-progress starts with count 1, and StartSubProgress resets its caption and range.
        /// </summary>
        private readonly ProgressControl _subProgress = new ProgressControl(string.Empty, 1);
        private readonly Action? _action;
        private bool _isClosed;

        public ProgressDialog(bool isBtnCancelVisible, bool isSubProgressVisible, Action? action)
        {
            _action = action;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // The owner is set only to a loaded main window other than this dialog, so CenterOwner
            // has a window to center on.
            if (Application.Current?.MainWindow is Window owner && owner != this && owner.IsLoaded) Owner = owner;

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_message);
            panel.Children.Add(_progress);
            _subProgress.Visibility = isSubProgressVisible ? Visibility.Visible : Visibility.Collapsed;
            panel.Children.Add(_subProgress);
            var cancel = new Button { Content = "Отмена", MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsCancel = true };
            cancel.Visibility = isBtnCancelVisible ? Visibility.Visible : Visibility.Collapsed;
            cancel.Click += (s, e) =>
            {
                // Cancel broadcasts CANCEL_CURRENT_OPERATION and then stops waiting. Stopping the
                // work is left to whoever handles that message.
                MessageBus.sendMessage((int)MessageCode.CANCEL_CURRENT_OPERATION);
                KillCurrentAction();
            };
            panel.Children.Add(cancel);
            Content = panel;

            Closed += (s, e) => _isClosed = true;
            // Starting after ContentRendered means the window is visible before the work begins.
            ContentRendered += (s, e) => runAction();
        }

        private void runAction()
        {
            if (_action == null) return;
            // The continuation runs off the UI thread, so closing goes through invoke.
            Task.Run(_action).ContinueWith(t =>
            {
                if (t.IsFaulted) LogBus.Error(t.Exception!, "Ошибка длительной операции");
                invoke(() => { if (!_isClosed) Close(); });
            });
        }

        private void invoke(Action action)
        {
            if (Dispatcher.CheckAccess()) action();
            else Dispatcher.BeginInvoke(action);
        }

        public void setMessage(string message)
        {
            // invoke runs the action at once on the UI thread and posts it through the Dispatcher
            // from any other thread.
            invoke(() => _message.Text = message);
        }

        public void setProgress(double percent)
        {
            // Out-of-range values are clamped, so 120 shows 100 and -5 shows 0.
            invoke(() => _progress.Value = Math.Max(0, Math.Min(100, percent)));
        }

        public void StartSubProgress(string message, int count)
        {
            invoke(() =>
            {
                _subProgress.lblCaption.Content = message;
                // A count of 0 or less becomes 1, so the bar keeps a positive range.
                _subProgress.pBar.Maximum = Math.Max(1, count);
                _subProgress.pBar.Value = 0;
            });
        }

        public void IncSubProgress(int n = 1)
        {
            // There is no clamp here. The ProgressBar keeps Value within its Minimum and Maximum.
            invoke(() => _subProgress.pBar.Value += n);
        }

        /// <summary>
        /// Прекратить ожидание текущего действия: окно закрывается, действие дорабатывает в фоне.
        /// </summary>
        public void KillCurrentAction()
        {
            invoke(() => { if (!_isClosed) Close(); });
        }
    }
}
