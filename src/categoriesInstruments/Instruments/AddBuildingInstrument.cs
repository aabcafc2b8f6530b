/*
 * Sets up the creation instrument for "CBuilding" objects, bound to a button and a menu item, with
 * a Ctrl+B hint and cursor checking turned off.
 */
using telrara.Instruments;
using telrara.Objects;

namespace categories.Instruments
{
    public class AddBuildingInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CBuilding");
            addComponentName("btnAddBuilding");
            addComponentName("mnuAddBuilding");
            setToolTip("AddBuilding");
            setHotKeyToolTip("Ctrl+B");
            setCheckCursor(false);
        }
    }
}
