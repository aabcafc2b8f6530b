using System.Collections.Generic;


namespace telrara.Data.Filters
{
    /// <summary>
    /// Интерфейс фильтра измеренных данных.
    /// </summary>
    public interface IDataFilter
    {
        /// <summary>
        /// Takes measured records and returns the list of those that pass the filter.
        /// </summary>
        List<IDataRecord> filter (List<IDataRecord> records);
    }
}
