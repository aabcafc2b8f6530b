/*
 * Creates a composite loading container, then asks the user which composite loading it wraps.
 * Parent rules and setup come from AddLoadingInstrument, but afterObjectCreate is replaced here
 * and does not call the base version, so no substance prompt runs. Confirming links the chosen
 * loading; cancelling discards the new container.
 */
using telrara.Info;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using CC = categories.Properties;

namespace categories.Instruments
{
    public class AddCompositeLoadingInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCompositeLoadingContainer");
            addComponentName("btnAddCompositeLoading");
            addComponentName("mnuAddCompositeLoading");
            setToolTip("AddCompositeLoading");
            setCheckCursor(true);
        }

        protected override void afterObjectCreate(IObject obj)
        {
            // Objects other than a container are left untouched.
            if (!(obj is ICompositeLoadingContainer loadingContainer))
            {
                return;
            }

            if (SelectCompositeLoadingDialog.GetSelected(loadingContainer, out ICompositeLoading compositeLoading))
            {
                // On confirm, the container is linked to the chosen loading and takes its name.
                loadingContainer.CompositeLoading = compositeLoading;
                loadingContainer.setName(compositeLoading.Name);
            }
            else
            {
                // On cancel, the creation is flagged as cancelled and the container is removed by
                // a DELETE_OBJECT query with its confirmation dialog suppressed.
                _CreatingCancelled = true;
                var query = new telrara.Executors.CQuery((int)QueryCode.DELETE_OBJECT, "Object", obj);
                query.setParameter("IsShowQueryDialog", false);
                telrara.Buses.MessageBus.sendQuery(query);
            }
        }
    }
}
