/*
 * Creates placements only inside rooms that still accept them, and returns no parent for a group
 * selection.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;

namespace categories.Instruments
{
    public class AddPlacementInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CPlacement");
            addComponentName("btnAddPlacement");
            addComponentName("mnuAddPlacement");
            setToolTip("AddPlacement");
            setHotKeyToolTip("Ctrl+Shift+R");
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;
            // All conditions must hold: the room is enabled, is not a ventilation room, and its
            // user-set category is still rcUnknown. A room the user has already categorised yields
            // no parent.
            if (obj?.getObjectCast<IRoom>() is IRoom room && room.IsEnabled && !room.RoomFeature.IsVentilationRoom() && room.CategoryByUser == TRoomCategory.rcUnknown)
            {
                return room;
            }
            return null;
        }
    }
}
