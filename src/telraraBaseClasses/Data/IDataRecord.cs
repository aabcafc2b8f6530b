/*
 * Contract for one cloneable measured-value record, holding its source, tag, parameter name,
 * absolute and relative time, and numeric value.
 */
using System;


namespace telrara.Data
{
    /// <summary>
    /// Интерфейс записи измеренных данных.
    /// </summary>
    public interface IDataRecord : ICloneable
    {
        public string   SourceID     { get; set; }
        public string   Tag          { get; set; }
        public DateTime MeasureTime  { get; set; }
        public string   ParameterName { get; set; }
        public double   RelativeTime { get; set; }
        public double   Value        { get; set; }
    }
}
