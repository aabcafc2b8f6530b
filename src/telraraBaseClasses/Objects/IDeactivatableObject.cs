namespace telrara.Objects
{
    /// <summary>
    /// Интерфейс активируемого/деактивируемого объекта.
    /// </summary>
    public interface IDeactivatableObject : IObject
    {
        /// <summary>
        /// Влияет на получение границ схемы.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
