using System.Windows;

namespace FireCategories
{
    /// <summary>
    /// Приложение "Категории".
    /// </summary>
    public partial class App : Application
    {
    }
}
