/*
 * Shared base for the loading instruments. It decides where a new loading may go and ensures that
 * each created object with a substance ends up with one. castToParent accepts an enabled placement
 * or any composite loading. afterObjectCreate first tries to reuse an existing substance, then
 * asks the user, and deletes the object if the user cancels.
 */
using telrara.Info;
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Single.Dialogs;
using categories.Properties;

namespace categories.Instruments
{
    public abstract class AddLoadingInstrument : CCreateObjectInstrument
    {
        protected override IObject castToParent(IObject obj)
        {
            if (obj is CGroupObject) //////// обработка группового выделения
                return null;
            if (obj?.getObjectCast<IPlacement>() is IPlacement placementObj && placementObj.IsEnabled)
            {
                return placementObj;
            }

            // Composite loadings are accepted without any enabled check.
            if (obj?.getObjectCast<ICompositeLoading>() is ICompositeLoading composite)
            {
                return composite;
            }
            return null;
        }

        protected override void afterObjectCreate(IObject obj)
        {
            if (obj is IObjectWithSubstance lObject && !lObject.TrySelectSubstanceFromExisting())
            {
                // The dialog receives the object's runtime type name and an empty second argument.
                if (DBManagerSingleWindow.Show_dialog_for_select_substance(lObject.GetType().Name, "", out IBurnableSubstance selectedItem))
                {
                    lObject.Substance = selectedItem;
                    // Listeners are told that a property changed only after the substance is
                    // assigned.
                    telrara.Buses.MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED);
                }
                else
                {
                    // Cancelling leaves no object without a substance: the creation is flagged as
                    // cancelled and the object is deleted without a confirmation prompt.
                    _CreatingCancelled = true;
                    var query = new telrara.Executors.CQuery((int)QueryCode.DELETE_OBJECT, "Object", obj);
                    query.setParameter("IsShowQueryDialog", false);
                    telrara.Buses.MessageBus.sendQuery(query);
                }

            }
        }
    }
}
