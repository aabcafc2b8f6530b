namespace telrara.Info
{
    /// <summary>
    /// Код результата выполнения запроса.
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// Неизвестный результат выполнения запроса.
        /// </summary>
        RESULT_UNKNOWN,

        /// <summary>
        /// Успешное выполнение запроса.
        /// </summary>
        RESULT_SUCCESS,

        /// <summary>
        /// Неуспешное выполнение запроса.
        /// </summary>
        RESULT_FAILURE
    }
}
