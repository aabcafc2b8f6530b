namespace categories.BaseClasses
{
    /// <summary>
    /// Each member needs matching cases in RoomFeatureExtentions, whose methods throw for values
    /// they do not list.
    /// </summary>
    public enum RoomFeature
    {
        /// <summary>
        /// Нет
        /// </summary>
        None,
        /// <summary>
        /// Венткамера (вытяжка)
        /// </summary>
        Ventilation,
        /// <summary>
        /// Обслуживание автомобилей
        /// </summary>
        CarService,
        /// <summary>
        /// Стоянка автомобилей
        /// </summary>
        CarParking,
        /// <summary>
        /// Венткамера (приток)
        /// </summary>
        SupplyVentilation
    }
}
