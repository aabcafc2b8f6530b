/*
 * Logs an exception and then shows a short error message with a two-line preview of the stack
 * trace, asking whether to save the full log. If the user agrees and picks a file, it writes the
 * message followed by the stack traces of the exception and of each nested inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using telrara.Buses;
using telrara.Properties;
using DialogResult = System.Windows.Forms.DialogResult;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace telrara.Controls.Dialogs
{
	public static class ErrorMessageDialog
	{
		public static void ShowErrorMessageWithStackTrace(Exception exception, string caption)
		{
			// Logging happens at once, whatever the user later answers.
			LogBus.Error(exception, caption);

			// Takes the first two non-empty stack trace lines and adds "..." after them; a trace
			// of ten lines shows lines one and two, then "...".
			var stackTracePreview = string.Join($"{Environment.NewLine}",
				exception.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Take(2).Concat(new[] { "..." }));

			var message = string.Join(Environment.NewLine, exception.Message,
				Resources.Log + ":", stackTracePreview, Environment.NewLine, Resources.SaveLogToFileQuestion);

			// The message box is queued on the UI dispatcher, so the caller returns before the
			// user answers, and any thread can call this.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
				{
					var dialog = new SaveFileDialog
					{
						FileName = "ErrorLog",
						DefaultExt = ".txt",
						Filter = "(.txt)|*.txt"
					};

					if (dialog.ShowDialog() == DialogResult.OK)
					{
						var logLines = new List<string>{ exception.Message, Resources.Log + ":" };
						StackTraceToStringList(exception, ref logLines);

						File.WriteAllLines(dialog.FileName, logLines);
					}
				}
			}), new object[] { });
		}

        /// <summary>
        /// Recursion walks the inner exception chain: each level adds its stack trace, then a
        /// header line naming the inner exception's type and message, then that inner exception's
        /// own entries.
        /// </summary>
        private static void StackTraceToStringList(Exception ex, ref List<string> lines)
        {
            lines.Add(ex.StackTrace);
            if (ex.InnerException != null)
            {
                lines.Add($"Inner exception ({ex.InnerException.GetType().Name}): {ex.InnerException.Message}");
                StackTraceToStringList(ex.InnerException, ref lines);
            }
        }
    }
}
