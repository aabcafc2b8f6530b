using telrara.Objects;


namespace telrara.Model
{
    /// <summary>
    /// Интерфейс курсора.
    /// </summary>
    public interface ICursor
    {
        /// <summary>
        /// Объект, на который указывает курсор.
        /// </summary>
        IObject? Object { get; set; }
    }
}
