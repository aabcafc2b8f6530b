using telrara.Model;


namespace telrara.Executors
{
    /// <summary>
    /// Интерфейс исполнительного модуля.
    /// </summary>
    public interface IExecutor : Modules.ITelraraModule
    {
        /// <summary>
        /// Получить поддерживаемые коды операций исполнительного модуля.
        /// </summary>
        int[] getOperationCodes();

        /// <summary>
        /// Выполнить запрос к исполнительному модулю.
        /// </summary>
        /// <param name="query">Запрос.</param>
        void execute(IQuery query);

        /// <summary>
        /// Состояние модели.
        /// </summary>
        IModel? Model { get; set; }
    }
}
