/*
 * One progress bar in a ParallelProgressDialog that worker threads can update. Caption and
 * increment changes are merged so that at most one of each waits on the dispatcher. A windowless
 * instance ignores these updates and Dispose.
 */
using telrara.Helpers;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace telrara.Controls.Dialogs.ParallelProgressDialog
{
    public class SingleProgress : IDisposable
    {
        private readonly ParallelProgressDialog owner;
        private string pendingCaption;
        /// <summary>
        /// Set to 1 while a caption update is queued. Later sets only replace pendingCaption, so
        /// the last value wins.
        /// </summary>
        private int isCaptionUpdateQueued; // 0 или 1
        /// <summary>
        /// The main window handle for taskbar progress is fetched once, on first use.
        /// </summary>
        private static readonly Lazy<IntPtr> mainWindowHandle = new Lazy<IntPtr>(() =>
        {
            using (Process currentProcess = Process.GetCurrentProcess())
                return currentProcess.MainWindowHandle;
        });
        /// <summary>
        /// Increments added since the queued UI update last ran.
        /// </summary>
        private int pendingIncrement;

        public readonly ProgressControl Control;

        /// <summary>
        /// Надпись над прогрессбаром
        /// </summary>
        public string Caption
        {
            get
            {
                // Both the getters and the Count setter use synchronous Invoke, which blocks the
                // caller until the UI thread runs them.
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    return Control.lblCaption.Content as string;
                });
            }
            set
            {
                Volatile.Write(ref pendingCaption, value);

                if (owner != null && Interlocked.Exchange(ref isCaptionUpdateQueued, 1) == 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // The flag is cleared before the caption is read, so a set that arrives
                        // after the read queues a new update.
                        Interlocked.Exchange(ref isCaptionUpdateQueued, 0);
                        Control.lblCaption.Content = Volatile.Read(ref pendingCaption);
                    }));
                }
            }
        }

        /// <summary>
        /// Количество шагов
        /// </summary>
        public double Count
        {
            get
            {
                return (double)
                   Application.Current.Dispatcher.Invoke(() =>
                    {
                        return Control.pBar.Maximum;
                    });
            }
            set
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return Control.pBar.Maximum = value;
                });
            }
        }

        public double Value
        {
            get
            {
                return (double)
                   Application.Current.Dispatcher.Invoke(() =>
                    {
                        return Control.pBar.Value;
                    });
            }
        }

        public bool IsTaskbarProgress { get; set; }

        public SingleProgress(ParallelProgressDialog owner, string caption, int count)
        {
            this.owner = owner;
            Control = new ProgressControl(caption, count);
        }

        /// <summary>
        /// Прогресс без окна (расчёт вне интерфейса)
        /// </summary>
        internal SingleProgress() { }

        /// <summary>
        /// Увеличить прогрессбар 
        /// </summary>
        public void Inc(int n = 1)
        {
            // Interlocked.Add returns the new total, which equals n only when nothing was pending.
            // Only that first call queues a UI update: Inc(1) from 0 queues, a following Inc(2)
            // gives 3 and just adds to what the queued update will apply.
            if (owner != null && Interlocked.Add(ref pendingIncrement, n) == n)
                IncInWindow();
        }

        private void IncInWindow()
        {
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Taking the total and resetting it to 0 in one step makes later increments
                    // queue a fresh update.
                    var val = Interlocked.Exchange(ref pendingIncrement, 0);
                    Control.pBar.Value += val;
                    if (IsTaskbarProgress && TaskbarProgress.IsSupported)
                        TaskbarProgress.SetValue(mainWindowHandle.Value, Control.pBar.Value, Control.pBar.Maximum);
                }));
            }
        }

        /// <summary>
        /// Удаляем прогрессбар из списка
        /// </summary>

        public void Dispose()
        {
            if (owner != null) DisposeInWindow();
        }

        private void DisposeInWindow()
        {
            // Caption and increment updates are queued at Background priority, so this empty
            // synchronous call returns only after those already queued have run, before the owner
            // removes the control.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                //это так, для того, чтобы не было эксепшена, что какой-то контрол уже используется
            }));
            owner.Remove(this);
        }
    }
}
