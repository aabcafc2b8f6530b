using System;


namespace telrara.Buses
{
    /// <summary>
    /// Ответ пользователя в диалоге.
    /// </summary>
    public enum DialogAnswer
    {
        /// <summary>
        /// None means no user answer, as LogDialogService returns. Callers should not read it as OK
        /// or Cancel.
        /// </summary>
        None   = 0,
        OK     = 1,
        Cancel = 2,
        Yes    = 3,
        No     = 4,
    }

    /// <summary>
    /// Набор кнопок диалога.
    /// </summary>
    public enum DialogButtons
    {
        /// <summary>
        /// The explicit numbers are the values stored or passed across boundaries; renumbering them
        /// changes meaning.
        /// </summary>
        OK          = 0,
        OKCancel    = 1,
        YesNo       = 2,
        YesNoCancel = 3,
    }

    /// <summary>
    /// Иконка диалога.
    /// </summary>
    public enum DialogIcon
    {
        /// <summary>
        /// None is the default icon of DialogBus.Show.
        /// </summary>
        None        = 0,
        Information = 1,
        Warning     = 2,
        Error       = 3,
        Question    = 4,
    }

    /// <summary>
    /// Интерфейс реализации показа сообщений пользователю.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Показать сообщение и получить ответ пользователя.
        /// </summary>
        DialogAnswer Show(string message, string caption, DialogButtons buttons, DialogIcon icon);

        /// <summary>
        /// Показать исключение пользователю.
        /// </summary>
        void ShowError(Exception exception, string caption);
    }
}
