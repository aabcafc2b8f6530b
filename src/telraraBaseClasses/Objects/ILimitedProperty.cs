namespace telrara.Objects
{
    /// <summary>
    /// Интерфейс свойства с ограничением на значения.
    /// </summary>
    public interface ILimitedProperty : IProperty
    {
        /// <summary>
        /// Минимально допустимое значение свойства.
        /// </summary>
        double MinValue { get; set; }

        /// <summary>
        /// Максимально допустимое значение свойства.
        /// </summary>
        double MaxValue { get; set; }

        /// <summary>
        /// Получить проверенное значение свойства.
        /// </summary>
        double Value { get; }

        /// <summary>
        /// Установить значение без привязки к данному классу ограничения.
        /// </summary>
        /// <param name="value">Значение.</param>
        bool setValueWithoutCheck(object? value);
    }
}
