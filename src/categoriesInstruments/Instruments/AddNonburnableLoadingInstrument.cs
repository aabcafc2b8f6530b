/*
 * Sets up the loading instrument for "CNonburnableLoading" objects; it inherits the parent rules
 * and post-creation substance handling of AddLoadingInstrument.
 */
using CC = categories.Properties;

namespace categories.Instruments
{
    public class AddNonburnableLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CNonburnableLoading");
            addComponentName("mnuAddNonburnableLoading");
            addComponentName("btnAddNonburnableLoading");
            setToolTip("AddNonburnableLoading");
            setCheckCursor(true);
        }

    }
}
