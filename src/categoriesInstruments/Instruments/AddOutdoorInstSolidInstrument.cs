/*
 * Creates "COutdoorInstallationSolid" objects with a Ctrl+Shift+K hint, no parent object, and the
 * inherited substance prompt.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Instruments
{
    public class AddOutdoorInstSolidInstrument : AddLoadingInstrument
	{
		public override void initialize()
		{
			base.initialize();
            addClassName("COutdoorInstallationSolid");
			addComponentName("btnAddOutdoorInstSolid");
			addComponentName("mnuAddOutdoorInstSolid");
			setToolTip("AddOutdoorInstSolid");
			setHotKeyToolTip("Ctrl+Shift+K");
		}

        protected override IObject castToParent(IObject obj)
        {
            return null;
        }

        public override void onCursorChanged()
		{
			// Blocked while the current object resolves to a composite loading manager.
			if (getCurrentObject()?.getObject<ICompositeLoadingManager>() != null)
				setEnabled(false);
			else
				setEnabled(true);
		}
    }
}
