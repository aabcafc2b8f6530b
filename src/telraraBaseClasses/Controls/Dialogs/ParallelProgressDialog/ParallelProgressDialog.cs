/*
 * Shows one shared progress window that holds a stack of progress bars, one per parallel job, and
 * disables the main window while it is open. ShowDialog replaces any earlier window; NewProgress
 * adds a bar to the current window, or makes a progress that is not shown if no window has been
 * opened; Remove takes a bar off again. Closing the window while bars remain turns the close into
 * a cancellation request. All window work is marshalled to the UI dispatcher, so the methods can
 * be called from worker threads.
 */
using telrara.Helpers;
using telrara.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    using System.ComponentModel;
    using Action = System.Action;

    public class ParallelProgressDialog : IDisposable
    {
        public bool IsCancellationRequested { get; private set; }

        /// <summary>
        /// The one shared window; NewProgress and NewProgressInWindow attach to it.
        /// </summary>
        private static ParallelProgressDialog instance;
        private readonly ParallelProgressWindow progressWindow;

        protected ParallelProgressDialog(string caption, Action cancelAction)
        {
            progressWindow = new ParallelProgressWindow
            {
                Title = caption,
                Owner = Application.Current.MainWindow
            };

            progressWindow.Closing += (sender, e) => OnProgressWindowClosing(e, cancelAction);
        }

        private void OnProgressWindowClosing(CancelEventArgs e, Action cancelAction)
        {
            // While any bar remains, closing is refused: captions switch to the cancellation text,
            // the flag is set and cancelAction runs, and the window stays open until the bars are
            // removed. The taskbar progress is reset in either case.
            if (progressWindow.stackPanelProgresses.Children.Count > 0)
            {
                progressWindow.Dispatcher.Invoke(() => {
                    foreach (var child in progressWindow.stackPanelProgresses.Children)
                    {
                        if (child is ProgressControl pc)
                            pc.lblCaption.Content = Resources.Cancellation + "…";
                    }
                });
                IsCancellationRequested = true;
                cancelAction();
                e.Cancel = true;
            }

            if (TaskbarProgress.IsSupported)
                TaskbarProgress.Reset(Process.GetCurrentProcess().MainWindowHandle);
        }

        public static ParallelProgressDialog ShowDialog(string caption, Action cancelAction)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                // A dialog that is still open is disposed first, which re-enables the main window
                // just before it is disabled again here.
                instance?.Dispose();
                instance = new ParallelProgressDialog(caption, cancelAction);
                instance.progressWindow.Owner = Application.Current.MainWindow;
                instance.progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                instance.progressWindow.Topmost = true;
                Application.Current.MainWindow.IsEnabled = false;
                instance.progressWindow.Show();
                return instance;
            });
        }

        /// <summary>
        /// Close raises Closing, so the window only really closes once every bar has been removed;
        /// otherwise the call becomes a cancellation request as above.
        /// </summary>
        public void Dispose()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.MainWindow.IsEnabled = true;
                progressWindow?.Close();
            });
        }

        public static SingleProgress NewProgress(string caption, int count)
        {
            // Окно прогресса не показано (расчёт без интерфейса): прогресс без отображения
            return instance == null ? new SingleProgress() : NewProgressInWindow(caption, count);
        }

        private static SingleProgress NewProgressInWindow(string caption, int count)
        {
            return Application.Current.Dispatcher.Invoke(() => {
                // The progress keeps a reference to the shared instance, and its control is
                // created and added on the UI thread.
                var progress = new SingleProgress(instance, caption, count);
                instance.progressWindow.stackPanelProgresses.Children.Add(progress.Control);
                return progress;
            });
        }

        public void Remove(SingleProgress progress)
        {
            Application.Current.Dispatcher.Invoke(() => {
                progressWindow.stackPanelProgresses.Children.Remove(progress.Control);
            });
        }
    }
}
