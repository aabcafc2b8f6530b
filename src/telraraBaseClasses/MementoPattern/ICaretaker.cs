namespace MementoPattern
{
    /// <summary>
    /// Интерфейс хранителя снимка состояния.
    /// </summary>
    public interface ICaretaker
    {
        /// <summary>
        /// Хранимый снимок состояния.
        /// </summary>
        IMemento Memento { get; set; }
    }
}
