/*
 * Creates "CNonburnableOutdoor" objects through the plain creation base, so no substance prompt
 * follows and the base parent rule applies. On each cursor change, the instrument is disabled
 * while the current object resolves to a composite loading manager and enabled otherwise.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Controls.Single.Dialogs;
using categories.Properties;

namespace categories.Instruments
{
    /// <summary>
    /// Действия для создания негорючей установки под наружи
    /// </summary>
    public class AddNonburnableOutdoorInstrument : CCreateObjectInstrument
    {
        #region Methods

        #region CInstrument
        public override void initialize()
        {
            base.initialize();
            addClassName("CNonburnableOutdoor");
            addComponentName("btnAddNonburnableOutdoor");
            addComponentName("mnuAddNonburnableOutdoor");
            setToolTip("AddNonburnableOutdoor");
        }

        #endregion

        public override void onCursorChanged()
        {
            // With no current object, the null check fails and the instrument is enabled.
            if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
                setEnabled(false);
            else
                setEnabled(true);
        }


        #endregion
    }
}
