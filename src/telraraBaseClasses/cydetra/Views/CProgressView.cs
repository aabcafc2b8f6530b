/*
 * Shows progress messages from the message bus in one shared dialog and closes it after each
 * message's timeout. initialize must run first, because it creates the close timer and subscribes
 * onMessage to SHOW_PROGRESS. Both onMessage and the timer's close path re-invoke themselves on
 * the main window's dispatcher, so dialog calls run on that thread. If there is no main window,
 * both return without acting.
 */
using telrara.Buses;
using telrara.Controls;
using telrara.Info;
using telrara.Utils;
using telrara.Views;
using System;
using System.Windows;
using Timer = System.Timers.Timer;

namespace cydetra.Views
{
    public abstract class CProgressView : CView
    {
        ProgressDialog _dialog;
        Timer _closeTimer;

        public override void initialize()
        {
            base.initialize();

            _closeTimer = new Timer();
            _closeTimer.Elapsed += _closeTimer_Elapsed; ;

            MessageBus.subscribeToMessage((int)MessageCode.SHOW_PROGRESS, onMessage);
        }

        void _closeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread; disabling the timer first stops it from
            // repeating.
            _closeTimer.Enabled = false;
            closeDialog();
        }

        void closeDialog()
        {
            if (_dialog == null) return;

            var win = ParameterBus.getParameter<Window>("MainWindow");
            if (win == null) return;

            if (!win.Dispatcher.CheckAccess())
            {
                win.Dispatcher.Invoke(new Action(closeDialog));
                return;
            }

            _dialog.Close();
            _dialog = null;
        }

        public override void linkWithControl(object control)
        {
        }

        public void onMessage(object arg)
        {
            var progress = arg as IProgressInfo;
            if (progress == null) return;

            var win = ParameterBus.getParameter<Window>("MainWindow");
            if (win == null) return;
            if (!win.Dispatcher.CheckAccess())
            {
                win.Dispatcher.Invoke(new Action<object>(onMessage), arg);
                return;
            }

            // Each message stops the pending countdown, so a new message restarts it.
            _closeTimer.Enabled = false;
            if (_dialog == null) _dialog = new ProgressDialog(false, false, null);
            _dialog.Title = progress.Title;
            _dialog.setMessage(progress.Message);
            _dialog.setProgress(progress.Procent);

            // A timeout of zero or less closes the dialog at once; this also keeps Interval
            // positive, which Timer requires.
            if (progress.Timeout <= 0)
            {
                closeDialog();
                return;
            }

            // Timeout is in seconds: 3 gives 3000 ms.
            _closeTimer.Interval = progress.Timeout * 1000;
            _closeTimer.Enabled = true;

            _dialog.Show();
        }
    }
}
