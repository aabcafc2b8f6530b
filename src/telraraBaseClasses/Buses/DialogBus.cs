using System;


namespace telrara.Buses
{
    /// <summary>
    /// Стандартная реализация <see cref="IDialogService"/>, используемая по умолчанию
    /// (например, в консольных утилитах и тестах): пишет отчёт в лог без ожидания ответа пользователя.
    /// </summary>
    public class LogDialogService : IDialogService
    {
        /// <inheritdoc/>
        public DialogAnswer Show(string message, string caption, DialogButtons buttons, DialogIcon icon)
        {
            // Only a warning is logged. Returning None means callers waiting for OK or Yes treat
            // the message as not confirmed.
            LogBus.Logger.Warn("Сообщение без интерфейса (" + caption + "): " + message);
            return DialogAnswer.None;
        }

        /// <inheritdoc/>
        public void ShowError(Exception exception, string caption)
        {
            // The caption is used as the log message for the exception.
            LogBus.Logger.Error(exception, caption);
        }
    }

    /// <summary>
    /// Статический объект - шина данных диалогов. Позволяет основному коду показывать сообщения
    /// и ошибки пользователю без прямой зависимости от UI-фреймворка: перед запуском приложения
    /// необходимо установить <see cref="Service"/> в конкретную реализацию <see cref="IDialogService"/>
    /// (например, через WPF <c>MessageBox</c>).
    /// </summary>
    public static class DialogBus
    {
        /// <summary>
        /// Реализация диалога, через которую происходит показ сообщений.
        /// По умолчанию - <see cref="LogDialogService"/>, который не предполагает участия пользователя.
        /// </summary>
        public static IDialogService Service
        {
            get => _service;
            // Assigning null restores a new LogDialogService, so _service is never null.
            set => _service = value ?? new LogDialogService();
        }

        /// <summary>
        /// Показать диалоговое окно по умолчанию в данный момент, когда система в состоянии
        /// взаимодействия с пользователем.
        /// </summary>
        /// <param name="message">Сообщение, выводимое пользователю.</param>
        /// <param name="caption">Заголовок окна.</param>
        /// <param name="buttons">Визуализированные результаты действий окна.</param>
        /// <param name="icon">Иконка окна.</param>
        public static DialogAnswer Show(string message, string caption, DialogButtons buttons = DialogButtons.OK,
            DialogIcon icon = DialogIcon.None)
        {
            // Without arguments, only an OK button and no icon are requested.
            return _service.Show(message, caption, buttons, icon);
        }

        /// <summary>
        /// Показать исключение пользователю.
        /// </summary>
        /// <param name="exception">Исключение, возникшее при работе программы.</param>
        /// <param name="caption">Заголовок окна.</param>
        public static void ShowError(Exception exception, string caption)
        {
            _service.ShowError(exception, caption);
        }

        /// <summary>
        /// Stays the log-only service until the application assigns its own.
        /// </summary>
        private static IDialogService _service = new LogDialogService();
    }
}
