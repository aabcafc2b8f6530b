namespace MementoPattern
{
    /// <summary>
    /// Интерфейс объекта, состояние которого сохраняется в снимках.
    /// </summary>
    public interface IOriginator
    {
        /// <summary>
        /// Создать снимок текущего состояния.
        /// </summary>
        IMemento CreateMemento();

        /// <summary>
        /// Восстановить состояние из снимка.
        /// </summary>
        void SetMemento(IMemento memento);
    }
}
