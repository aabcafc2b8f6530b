/*
 * Push-button instrument that requests a room built from a description inside the block of the
 * current building. castToParent finds that block, and select sends a CREATE_ROOM_FROM_DESCRIPTION
 * query carrying it as ParentBlock.
 */
using categories.Info;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using System;

namespace categories.Instruments
{
    public class AddRoomFromDescriptionInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnAddRoomFromDescription");
            addComponentName("mnuAddRoomFromDescription");

            setToolTip(Resources.AddRoomFromDescription);
            setCheckCursor(true);
        }

        protected override IObject castToParent(IObject obj)
        {
            // Only an enabled building unlocks the result, and the value returned is the block
            // cast of the same object, which may itself be null.
            if (obj?.getObjectCast<IBuilding>() is IBuilding building && building.IsEnabled)
            {
                return obj.getObjectCast<IBlock>();
            }

            return null;
        }

        public override void select()
        {
            // The cursor object is read from the model; without a block, no query is sent.
            var ownerBlock = castToParent(_model.Cursor.Object);
            if (ownerBlock == null)
                return;

            MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.CREATE_ROOM_FROM_DESCRIPTION, "ParentBlock", ownerBlock));
        }
    }
}
