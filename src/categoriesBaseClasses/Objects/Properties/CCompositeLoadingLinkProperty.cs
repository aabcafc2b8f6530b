/*
 * Link property that moves its owning container from the previously linked composite loading's
 * UsingContainers to the newly linked one on each change.
 */
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Objects.Properties
{
    public class CCompositeLoadingLinkProperty : CLinkProperty
    {
        public CCompositeLoadingLinkProperty() : base()
        {

        }

        public CCompositeLoadingLinkProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
            // Only this constructor wires the handler; instances made with the parameterless
            // constructor do not track UsingContainers.
            OnChange = UpdateUsingContainers;
        }

        void UpdateUsingContainers(object c)
        {
            (_lastValue as ICompositeLoading)?.UsingContainers.Remove(LinkedObject as ICompositeLoadingContainer);
            (_value as ICompositeLoading)?.UsingContainers.Add(LinkedObject as ICompositeLoadingContainer);
        }
    }
}
