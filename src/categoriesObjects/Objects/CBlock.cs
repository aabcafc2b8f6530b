/*
 * Models a block that can be switched on or off and ordered among its siblings. initialize
 * registers hidden IsEnabled and Order properties. Setting IsEnabled pushes the value down to each
 * deactivatable child, then sends one property-changed message. When the block is attached to a
 * parent, it takes on a disabled parent's state, and if it has no order yet it is placed after the
 * highest-ordered sibling.
 */
using telrara.Buses;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using System.Linq;

namespace categories.Objects
{
    public class CBlock : CObject, IBlock
    {
        /// <summary>
        /// -1 means "no order assigned yet". afterSetParent replaces it once a parent exists.
        /// </summary>
        private int _order = -1;
        protected bool _IsEnabled = true;
        public string ImageName { get { return "Block.png"; } }

        public override string getDefaultName()
        {
            return Resources.Block;
        }

        public override IObject castToParent(IObject obj)
        {
            return obj.getObject<IBlock>();
        }

        public override void initialize()
        {
            base.initialize();

            CBoolProperty isEnabled = new CBoolProperty("IsEnabled", this, ref _IsEnabled);
            isEnabled.IsVisible = false;
            isEnabled.isAffectsTheResult = true;
            addProperty(isEnabled);

            CIntProperty porder = new CIntProperty("Order", this, ref _order);
            porder.Category = "Order";
            porder.DisplayName = "Order";
            porder.IsVisible = false;
            addProperty(porder);
        }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;

                foreach (IDeactivatableObject iobject in getChildsCast<IDeactivatableObject>())
                {
                    // Each child's notification flag is saved, turned off while its IsEnabled is
                    // set, and then restored. This leaves the child's own setting as it was.
                    bool isChangeNotificationEnabled = iobject.IsChangeNotificationEnabled;
                    iobject.IsChangeNotificationEnabled = false;
                    iobject.IsEnabled = value;
                    iobject.IsChangeNotificationEnabled = isChangeNotificationEnabled;
                }

                if (IsChangeNotificationEnabled)
                {
                    MessageBus.sendMessage((int)telrara.Info.MessageCode.OBJECT_PROPERTY_CHANGED, getProperty("IsEnabled")); // Если на текущем объекте вообще что-то изменилось, значит IsEnabled изменилось и это нужно пересчитать, а все дочерние объекты должны среагировать на уровне моделей и пересчитаться раньше текущего вычсисления.
                }
            }
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

			CheckDeactivatedAfterSetParent();

            if (_order == -1 && _parent != null)
            {
                // The new order is one past the largest order among the parent's IOrderedObject
                // children. For example, siblings ordered 0, 3 and 1 give 4.
                Order = _parent.getChildsCast<IOrderedObject>().Max(x => x.Order) + 1;
            }
        }

        public void CheckDeactivatedAfterSetParent()
        {
            // Only a disabled parent has an effect here; an enabled parent never switches the
            // block back on.
            IDeactivatableObject pdobj = _parent as IDeactivatableObject;
            if (pdobj != null && !pdobj.IsEnabled)
            {
                // This writes the field rather than the IsEnabled setter, so no cascade to
                // children and no message follows.
                _IsEnabled = false;
            }
        }
    }
}
