/*
 * Sets up the loading instrument for "CGasLoading" objects; the parent choice and the substance
 * prompt come from AddLoadingInstrument.
 */
namespace categories.Instruments
{
    public class AddGasLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CGasLoading");
            addComponentName("btnAddGasLoading");
            addComponentName("mnuAddGasLoading");
            setToolTip("AddGasLoading");
            setHotKeyToolTip("Ctrl+G");
            setCheckCursor(true);
        }
    }
}
