/*
 * A static wrapper around a single modal ProgressDialog, shared by the whole program through
 * static fields. StartProgress opens the dialog on the application dispatcher and blocks there
 * until it closes. Other calls then move the main and sub bars or close the dialog. The main bar
 * is driven by a step counter measured against a total count, both reset each time StartProgress
 * runs. Every method other than StartProgress quietly does nothing when no dialog is open.
 */
using System;
using System.Windows;
using telrara;
using telrara.Controls;
using telrara.Model;
using Application = System.Windows.Application;

namespace categories.Controls.Dialogs
{
    public static class CategoriesProgressDialog
    {

        /// <summary>
        /// Null whenever no dialog is showing. Both StartProgress and CloseDialog set it back to
        /// null.
        /// </summary>
        private static ProgressDialog _dialog;
        private static int _count;
        private static int _progress;

        /// <summary>
        /// When called from a worker thread, the call is re-sent through the dialog's dispatcher so
        /// the message box is shown on the UI thread with the progress window as its owner.
        /// </summary>
        public static void ShowMesage(string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon)
        {
            if (_dialog == null)
                return;

            if (!_dialog.Dispatcher.CheckAccess())
                _dialog.Dispatcher.Invoke(new Action<string, string, MessageBoxButton, MessageBoxImage>(ShowMesage),
                    messageBoxText, caption, button, icon);
            else
                MessageBox.Show(_dialog, messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// Invoke does not return until ShowDialog finishes, so the caller stays blocked while the
        /// dialog is open. The counters are reset before it is shown so old values do not carry
        /// over.
        /// </summary>
        public static void StartProgress(string title, string message, int count, bool isBtnCancelVisible, bool isSubProgressVisible, IModel model, Action action)
        {
           Application.Current.Dispatcher.Invoke(() =>
            {
                _dialog = new ProgressDialog(isBtnCancelVisible, isSubProgressVisible, action)
                {
                    Title = title
                };
                _dialog.setMessage(message);

                _count = count;
                _progress = 0;

                _dialog.setProgress(0);
                _dialog.ShowDialog();
                _dialog = null;
            });
        }

        /// <summary>
        /// Percent is progress over count; for example, with count 40 and five calls of
        /// IncProgress(2), the bar shows 25.
        /// </summary>
        public static void IncProgress(int n = 1)
        {
            _progress += n;
            _dialog?.setProgress(_progress/(double) _count*100);
        }

        public static void StartSubProgress(string message, int count)
        {
            _dialog?.StartSubProgress(message, count);
        }

        public static void IncSubProgress(int n = 1)
        {
            _dialog?.IncSubProgress(n);
        }

        /// <summary>
        /// The setter turns a percentage back into steps using integer maths. For example, Percent
        /// = 50 with count 7 stores 350/100 = 3 steps, so the bar shows about 42.9, not 50.
        /// </summary>
        public static int Percent{get{return (int) (_progress/(double) _count*100);} 
            set
            {
                _progress = value*_count/100;
                _dialog?.setProgress(_progress/(double) _count*100);
            }
        }

        public static void CloseDialog()
        {
            if (_dialog == null)
                return;

            // The null check runs outside the dispatcher, and the dialog is closed on the UI
            // thread. Closing also lets the blocked ShowDialog in StartProgress return.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _dialog.Close();
                _dialog = null;
            }));
        }

        public static void KillCurrentAction()
        {
            _dialog?.KillCurrentAction();
        }

    }
}
