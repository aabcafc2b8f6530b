/*
 * Sets up the loading instrument for "CSolidLoading" objects with a Ctrl+K hint; parent and
 * substance handling come from AddLoadingInstrument.
 */
namespace categories.Instruments
{
    public class AddSolidLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CSolidLoading");
            addComponentName("btnAddSolidLoading");
            addComponentName("mnuAddSolidLoading");
            setToolTip("AddSolidLoading");
            setHotKeyToolTip("Ctrl+K");
            setCheckCursor(true);
        }
    }
}
