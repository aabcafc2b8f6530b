/*
 * Creates custom charts under a room or a vapor or dust apparatus, and binds each new chart's
 * input object to that parent. castToParent picks the parent from the current object, and
 * afterObjectCreate calls it again to fill InputParameterObject.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Properties;

namespace categories.Instruments
{
    public class AddCustomChartInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCustomChart");
            addComponentName("btnAddCustomChart");
            addComponentName("mnuAddCustomChart");
            setToolTip("AddCustomChart");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj == null)
                return null;
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;
            // The order sets priority: a room wins over a vapor apparatus, which wins over a dust
            // apparatus; null when none resolves.
            return obj.getObject<IRoom>() ?? obj.getObject<ITechApparateVapor>() ?? obj.getObject<ITechApparateDust>();
        }

        protected override void afterObjectCreate(IObject obj)
        {
            IObject parentObj = castToParent(getCurrentObject());

            // With no resolvable parent, InputParameterObject is left as it was.
            if (obj is ICustomChart chart && parentObj != null)
            {
                chart.InputParameterObject = parentObj;
            }
        }
    }
}
