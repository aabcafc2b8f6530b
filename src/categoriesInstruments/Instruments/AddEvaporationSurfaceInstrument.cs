/*
 * Creates evaporation surfaces, allowed only under an enabled ITechApparateLiquid.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Instruments
{
    public class AddEvaporationSurfaceInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CEvaporationSurface");
            addComponentName("mnuAddEvaporationSurface");
            addComponentName("btnAddEvaporationSurface");
            setToolTip("AddEvaporationSurface");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;
            // The apparatus must also be an IDeactivatableObject. A null object, an apparatus that
            // is not deactivatable, or a disabled one yields no parent.
            if (obj?.getObjectCast<ITechApparateLiquid>() is IDeactivatableObject o && o.IsEnabled)
                return o;


            return null;
        }
    }
}
