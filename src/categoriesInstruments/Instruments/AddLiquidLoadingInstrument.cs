/*
 * Sets up the loading instrument for "CLiquidLoading" objects with a Ctrl+H hint; parent and
 * substance handling come from AddLoadingInstrument.
 */
namespace categories.Instruments
{
    public class AddLiquidLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CLiquidLoading");
            addComponentName("btnAddLiquidLoading");
            addComponentName("mnuAddLiquidLoading");
            setToolTip("AddLiquidLoading");
            setHotKeyToolTip("Ctrl+H");
            setCheckCursor(true);
        }
    }
}
