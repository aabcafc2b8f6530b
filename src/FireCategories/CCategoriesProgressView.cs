namespace cydetra.Views
{
    /// <summary>
    /// Окно прогресса сохранения, открытия проекта и загрузки обновлений (сообщение SHOW_PROGRESS).
    /// </summary>
    internal class CCategoriesProgressView : CProgressView
    {
        public override bool isCreatable()
        {
            return true;
        }
    }
}
