/*
 * Adds cursor-driven availability to an instrument. When a subclass turns the check on, each
 * cursor change enables the instrument only if a current object exists and castToParent() maps it
 * to a non-null object, which by default is the object itself.
 */
using System.Windows.Controls;

using telrara.Objects;

namespace telrara.Instruments
{
    /// <summary>
    /// Инструмент-кнопка (пункт меню, кнопка панели инструментов). С проверкой курсора доступен,
    /// когда castToParent() текущего объекта не null.
    /// </summary>
    public abstract class CPushButtonInstrument : CInstrument
    {
        private bool _checkCursor;

        public MenuItem LinkedMenuItem { get; private set; }

        protected void setCheckCursor(bool checkCursor)
        {
            _checkCursor = checkCursor;
        }

        protected virtual IObject castToParent(IObject obj)
        {
            return obj;
        }

        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);
            // Keeps the last linked menu item.
            if (control is MenuItem menuItem) LinkedMenuItem = menuItem;
        }

        public override void onCursorChanged()
        {
            if (!_checkCursor) return;
            IObject obj = getCurrentObject();
            setEnabled(obj != null && castToParent(obj) != null);
        }
    }
}
