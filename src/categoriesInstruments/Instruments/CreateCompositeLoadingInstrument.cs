/*
 * Creates composite loadings under a composite loading manager. findParent reuses the model's
 * first manager, and when the model has none it calls Utils.CreateObject with
 * "CCompositeLoadingManager".
 */
using telrara.Instruments;
using telrara.Objects;
using categories.Controls.Dialogs;
using categories.Properties;
using zennoren.Instruments;

namespace categories.Instruments
{
    public class CreateCompositeLoadingInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCompositeLoading");
            addComponentName("btnCreateCompositeLoading");
            addComponentName("mnuCreateCompositeLoading");
            setToolTip("CreateCompositeLoading");
        }

        protected override IObject castToParent(IObject obj)
        {
            return obj.getObject<BaseClasses.ICompositeLoadingManager>();
        }
        protected override IObject findParent()
        {
            // Only the first manager in the model is used.
            var mgr = Model.getFirstObject<BaseClasses.ICompositeLoadingManager>();
            if (mgr != null)
                return mgr;
            //если не нашлось, тогда надо создать
            return Utils.CreateObject("CCompositeLoadingManager");
        }
    }
}
