/*
 * Creates an outbound pipeline under an enabled vapor apparatus and picks a gas or liquid class
 * from the current object at selection time. initialize registers both names; select clears the
 * list and keeps the matching one before calling the base select.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Instruments
{
    public class AddOutPipelineInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("COutPipelineGas");
            addClassName("COutPipelineLiquid");
            addComponentName("mnuAddOutPipeline");
            addComponentName("btnAddOutPipeline");
            setToolTip("AddOutPipeline");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;
            // The parent must be reached through ITechApparateVapor, be an IDeactivatableObject,
            // and be enabled.
            if (obj?.getObjectCast<ITechApparateVapor>() is IDeactivatableObject tt && tt.IsEnabled)
                return tt;
            return null;
        }

        public override void select()
        {
            if (!_isEnabled)
                return;

            IObject obj = getCurrentObject();
            if (obj == null)
                return;
            // Gas is tested first, and a liquefied-gas apparatus counts as liquid. An object that
            // casts to both ITechApparateGas and ITechApparateLiquefiedGas gets
            // "COutPipelineLiquid".
            if (obj.getObjectCast<ITechApparateGas>() != null)
            {
                clearClassNames();
                if (obj.getObjectCast<ITechApparateLiquefiedGas>() != null)
                {
                    addClassName("COutPipelineLiquid");
                }
                else
                {
                    addClassName("COutPipelineGas");
                }
                base.select();
                return;
            }
            // An object that is neither gas nor liquid, such as a dust apparatus, never reaches
            // base.select, so the instrument does nothing.
            if (obj.getObjectCast<ITechApparateLiquid>() != null)
            {
                clearClassNames();
                addClassName("COutPipelineLiquid");
                base.select();
            }
        }
    }
}
