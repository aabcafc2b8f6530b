/*
 * Sets up creation of "COutdoorInstallationGas" objects with a Ctrl+Shift+G hint. It keeps the
 * substance prompt from AddLoadingInstrument but drops its placement and composite-loading parent
 * rule. Cursor changes toggle availability.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Instruments
{
    /// <summary>
    /// Действия для создания установок "наружу" газообразных горючих веществ,
    /// истекающих из емкости под давлением
    /// </summary>
    public class AddOutdoorInstGasInstrument : AddLoadingInstrument
    {

        #region Methods

        #region CInstrument
        public override void initialize()
        {
            base.initialize();
            addClassName("COutdoorInstallationGas");
            addComponentName("btnAddOutdoorInstGas");
            addComponentName("mnuAddOutdoorInstGas");
            setToolTip("AddOutdoorInstGas");
            setHotKeyToolTip("Ctrl+Shift+G");
        }

        protected override IObject castToParent(IObject obj)
        {
            // always returns null
            return null;
        }
        #endregion

        public override void onCursorChanged()
        {
            // Creation is blocked while the current object resolves to a composite loading
            // manager; with no current object the instrument stays enabled.
            if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
                setEnabled(false);
            else
                setEnabled(true);
        }
        #endregion
    }
}
