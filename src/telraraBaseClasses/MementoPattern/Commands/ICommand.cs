using System.Collections.Generic;


namespace MementoPattern.Commands
{
    /// <summary>
    /// Интерфейс отменяемой команды.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Выполнить команду.
        /// </summary>
        void Execute();

        /// <summary>
        /// Создать команду, отменяющую действие данной команды.
        /// </summary>
        ICommand CreateUnexecuteCommand();

        /// <summary>
        /// Получить идентификаторы объектов, затронутых командой.
        /// </summary>
        List<string> GetObjectsIDs();
    }
}
