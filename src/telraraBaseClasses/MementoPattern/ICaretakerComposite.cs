using System.Collections.Generic;


namespace MementoPattern
{
    /// <summary>
    /// Интерфейс составного хранителя снимков состояния.
    /// </summary>
    public interface ICaretakerComposite : ICaretaker
    {
        /// <summary>
        /// Добавить хранителя.
        /// </summary>
        void Add(ICaretaker caretakers);

        /// <summary>
        /// Получить вложенных хранителей.
        /// </summary>
        Stack<ICaretaker> GetCaretakers();
    }
}
