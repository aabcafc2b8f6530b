namespace telrara.Common
{
    /// <summary>
    /// Список цветов объектов (параметр конфигурации "ObjectColors"; ConfigBus.loadConfig). Категории его не задают.
    /// </summary>
    public class CObjectColorList { }
}
