namespace telrara.Views
{
    /// <summary>
    /// Представление текущего объекта: обновляется при смене курсора.
    /// </summary>
    public abstract class CCursorView : CView
    {
        public override void onCursorChanged()
        {
            update();
        }
    }
}
