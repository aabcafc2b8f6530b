namespace categories.BaseClasses
{
    /// <summary>
    /// Параметр способа определения скорости движения воздуха
    /// в выбранном помещении
    /// </summary>
    public enum AirVelocityOption
    {
        /// <summary>
        /// Введено пользователем
        /// </summary>
        ByUser,
        /// <summary>
        /// Вычисляется
        /// </summary>
        Calculated
    }
}
