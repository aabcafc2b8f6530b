using telrara.Info;
using telrara.Model;


namespace telrara.Executors
{
    /// <summary>
    /// Интерфейс запроса к исполнительному модулю.
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// Установить параметр запроса.
        /// </summary>
        void setParameter(string parameterName, object? value);

        /// <summary>
        /// Получить параметр запроса.
        /// </summary>
        T? getParameter<T>(string parameterName);

        /// <summary>
        /// Получить параметр запроса, явно указав значение по умолчанию. Параметр вернётся по умолчанию, если при запросе нет такого параметра.
        /// </summary>
        T? getParameter<T>(string parameterName, T? defaultValue);

        /// <summary>
        /// Определить факт существования параметра.
        /// </summary>
        bool isParameterExists(string parameterName);

        /// <summary>
        /// Код операции запроса.
        /// </summary>
        int OperationCode { get; set; }

        /// <summary>
        /// Состояние модели.
        /// </summary>
        IModel? Model { get; set; }

        /// <summary>
        /// Результат выполнения запроса.
        /// </summary>
        ResultCode ResultCode { get; set; }
    }
}
