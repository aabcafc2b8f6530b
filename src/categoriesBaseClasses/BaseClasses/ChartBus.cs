namespace categories.BaseClasses
{
    /// <summary>
    /// Класс-шина для доступа к рендереру графиков.
    /// </summary>
    public static class ChartBus
    {
        /// <summary>
        /// Рендерер графиков.
        /// </summary>
        public static IChartRenderer Renderer 
        { 
            // Stays null until a renderer is assigned; IsAvailable reports false until then.
            get; set; 
        }

        /// <summary>
        /// Доступна ли отрисовка графиков.
        /// </summary>
        public static bool IsAvailable => Renderer != null;
    }
}
