namespace telrara.Common
{
    /// <summary>
    /// Прогресс работы инструмента. Позволяет индикатору выполнения верно отображать ход операции.
    /// Стадия - один последовательный проход по коллекции элементов (записи данных, окна, дефекты и т. п.).
    /// Метод Advance вызывается после завершения обработки каждого элемента.
    /// </summary>
    public interface IOperationProgress
    {
        /// <summary>
        /// count is the number of elements in the stage. With count 10, ten Advance() calls
        /// complete it.
        /// </summary>
        void BeginStage(string caption, int count);
        void Advance(int n = 1);
    }
}
