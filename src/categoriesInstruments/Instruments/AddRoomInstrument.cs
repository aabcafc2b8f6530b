/*
 * Creates rooms inside the block of an enabled building reached from the current object; group
 * selections get no parent.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Instruments
{
    public class AddRoomInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CRoom");
            addComponentName("btnAddRoom");
            addComponentName("mnuAddRoom");
            setToolTip("AddRoom");
            setHotKeyToolTip("Ctrl+R");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is CGroupObject) //////// обработка группового выделения
                return null;

            // The building check gates the result, but the parent returned is the block cast of
            // the same object, so the result can still be null.
            if (obj?.getObjectCast<IBuilding>() is IBuilding building && building.IsEnabled)
            {
                return obj.getObjectCast<IBlock>();
            }
            return null;
        }
    }
}
