/*
 * Creates "COutdoorInstallationLiquid" objects with a Ctrl+Shift+H hint. The parent is always
 * null, but the substance prompt of AddLoadingInstrument still runs after creation.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Instruments
{
    public class AddOutdoorInstLiquidInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("COutdoorInstallationLiquid");
            addComponentName("btnAddOutdoorInstLiquid");
            addComponentName("mnuAddOutdoorInstLiquid");
            setToolTip("AddOutdoorInstLiquid");
            setHotKeyToolTip("Ctrl+Shift+H");
        }

        protected override IObject castToParent(IObject obj)
        {
            return null;
        }

        public override void onCursorChanged()
        {
            // A null current object leaves the instrument enabled.
            if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
                setEnabled(false);
            else
                setEnabled(true);
        }
    }
}
