/*
 * Puts a platform-neutral dialog request on top of WPF message boxes by mapping the button set and
 * icon in and mapping the answer back out. With no WPF application running, the request goes to
 * the log-based service instead. Errors are passed to the error dialog that offers to save the
 * stack trace.
 */
using System;
using System.Windows;
using telrara.Buses;

namespace telrara.Controls.Dialogs
{
    public class WpfDialogService : IDialogService
    {
        public DialogAnswer Show(string message, string caption, DialogButtons buttons, DialogIcon icon)
        {
            // Without an Application there is no dispatcher or window to show a box on, so the
            // request is handled by logging.
            if (Application.Current == null)
                return new LogDialogService().Show(message, caption, buttons, icon);

            // Invoke runs the box on the UI thread and blocks the calling thread until the user
            // answers.
            return Application
                .Current
                .Dispatcher
                .Invoke(() => ToAnswer(MessageBox.Show(message, caption, ToButton(buttons), ToImage(icon))));
        }

        public void ShowError(Exception exception, string caption)
        {
            ErrorMessageDialog.ShowErrorMessageWithStackTrace(exception, caption);
        }

        private static MessageBoxButton ToButton(DialogButtons buttons)
        {
            // Any value not listed, including DialogButtons.OK, falls back to a single OK button.
            return buttons switch
            {
                DialogButtons.OKCancel => MessageBoxButton.OKCancel,
                DialogButtons.YesNo => MessageBoxButton.YesNo,
                DialogButtons.YesNoCancel => MessageBoxButton.YesNoCancel,
                _ => MessageBoxButton.OK,
            };
        }

        private static MessageBoxImage ToImage(DialogIcon icon)
        {
            return icon switch
            {
                DialogIcon.Information => MessageBoxImage.Information,
                DialogIcon.Warning => MessageBoxImage.Warning,
                DialogIcon.Error => MessageBoxImage.Error,
                DialogIcon.Question => MessageBoxImage.Question,
                _ => MessageBoxImage.None,
            };
        }

        private static DialogAnswer ToAnswer(MessageBoxResult result)
        {
            // Any other result, such as MessageBoxResult.None, maps to DialogAnswer.None.
            return result switch
            {
                MessageBoxResult.OK => DialogAnswer.OK,
                MessageBoxResult.Cancel => DialogAnswer.Cancel,
                MessageBoxResult.Yes => DialogAnswer.Yes,
                MessageBoxResult.No => DialogAnswer.No,
                _ => DialogAnswer.None,
            };
        }
    }
}
