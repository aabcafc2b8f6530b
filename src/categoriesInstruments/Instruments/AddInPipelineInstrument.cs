/*
 * Creates an inbound pipeline under an enabled apparatus and picks the pipeline class from the
 * apparatus kind at selection time. initialize registers all three class names. select clears
 * them, keeps only the one that matches the current object, and then calls the base select.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Instruments
{
    public class AddInPipelineInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CInPipelineGas");
            addClassName("CInPipelineLiquid");
            addClassName("CInPipelineDust");

            addComponentName("mnuAddInPipeline");
            addComponentName("btnAddInPipeline");
            setToolTip("AddInPipeline");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;

            // Any enabled, deactivatable ITechApparate qualifies as a parent; the narrowing by
            // kind happens in select.
            if (obj?.getObjectCast<ITechApparate>() is IDeactivatableObject tt && tt.IsEnabled)
                return tt;

            return null;
        }

        /// <summary>
        /// base.select is reached only inside a matching branch. An apparatus of no listed kind
        /// ends the method without calling it and leaves the class list untouched.
        /// </summary>
        public override void select()
        {
            // A disabled instrument or a missing current object does nothing.
            if (!_isEnabled)
                return;

            var obj = getCurrentObject();
            if (obj == null)
                return;

            // Gas is tested before liquid and dust, so an apparatus that casts to several kinds
            // takes the first match. For example, a liquefied-gas apparatus that also casts to
            // ITechApparateGas gets "CInPipelineLiquid".
            if (obj.getObjectCast<ITechApparateGas>() != null)
            {
                clearClassNames();
                if (obj.getObjectCast<ITechApparateLiquefiedGas>() != null)
                {
                    addClassName("CInPipelineLiquid");
                }
                else
                {
                    addClassName("CInPipelineGas");
                }
                base.select();
                return;
            }
            if (obj.getObjectCast<ITechApparateLiquid>() != null)
            {
                clearClassNames();
                addClassName("CInPipelineLiquid");
                base.select();
                return;
            }
            if (obj.getObjectCast<ITechApparateDust>() != null)
            {
                clearClassNames();
                addClassName("CInPipelineDust");
                base.select();
                return;
            }
        }
    }
}
