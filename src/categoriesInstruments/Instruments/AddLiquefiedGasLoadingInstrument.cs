/*
 * Sets up the loading instrument for "CLiquefiedGasLoading" objects, without a hotkey hint; parent
 * and substance handling come from AddLoadingInstrument.
 */
namespace categories.Instruments
{
    public class AddLiquefiedGasLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CLiquefiedGasLoading");
            addComponentName("btnAddLiquefiedGasLoading");
            addComponentName("mnuAddLiquefiedGasLoading");
            setToolTip("AddLiquefiedGasLoading");
            setCheckCursor(true);
        }
    }
}
