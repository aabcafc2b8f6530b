/*
 * Sets up the loading instrument for "CDustLoading" objects; the parent choice and the substance
 * prompt after creation come from AddLoadingInstrument.
 */
namespace categories.Instruments
{
    public class AddDustLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CDustLoading");
            addComponentName("btnAddDustLoading");
            addComponentName("mnuAddDustLoading");
            setToolTip("AddDustLoading");
            setHotKeyToolTip("Ctrl+J");
            setCheckCursor(true);
        }
    }
}
