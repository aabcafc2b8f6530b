/*
 * Creates "COutdoorInstallationDust" objects with the substance prompt of the loading base but no
 * parent object, since castToParent here returns null for any input.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Instruments
{
    public class AddOutdoorInstDustInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("COutdoorInstallationDust");
            addComponentName("btnAddOutdoorInstDust");
            addComponentName("mnuAddOutdoorInstDust");
            setToolTip("AddOutdoorInstDust");
            setHotKeyToolTip("Ctrl+Shift+J");
        }

        protected override IObject castToParent(IObject obj)
        {
            return null;
        }

        public override void onCursorChanged()
        {
            // Disabled while the current object resolves to a composite loading manager; a null
            // current object enables it.
            if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
                setEnabled(false);
            else
                setEnabled(true);
        }
    }
}
