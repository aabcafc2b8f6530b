/*
 * Creates "COutdoorInstallationLiquefiedGas" objects with a Ctrl+Alt+G hint, no parent object, and
 * the inherited substance prompt.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Instruments
{
    public class AddOutdoorInstLiquefiedGasInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("COutdoorInstallationLiquefiedGas");
            addComponentName("btnAddOutdoorInstLiquefiedGas");
            addComponentName("mnuAddOutdoorInstLiquefiedGas");
            setToolTip("AddOutdoorInstLiquefiedGas");
            setHotKeyToolTip("Ctrl+Alt+G");
        }

        public override void onCursorChanged()
        {
            // Disabled only while the current object resolves to a composite loading manager.
            if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
                setEnabled(false);
            else
                setEnabled(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            return null;
        }
    }
}
