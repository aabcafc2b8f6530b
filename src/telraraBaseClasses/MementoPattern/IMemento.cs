namespace MementoPattern
{
    /// <summary>
    /// Интерфейс снимка состояния.
    /// </summary>
    public interface IMemento
    {
        /// <summary>
        /// Сохранённое состояние.
        /// </summary>
        object State { get; set; }
    }
}
