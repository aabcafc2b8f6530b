using telrara.Objects;


namespace telrara.Data
{
    /// <summary>
    /// Интерфейс источника данных.
    /// </summary>
    public interface IDataSource : IObject
    {
        /// <summary>
        /// DataSourceId is a separate property from the object identifier returned by getId.
        /// </summary>
        string DataSourceId { get; set; }
    }
}
