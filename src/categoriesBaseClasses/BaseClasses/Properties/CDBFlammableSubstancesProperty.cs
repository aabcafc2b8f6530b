/*
 * Link property to a burnable substance that keeps the substance's UsingObjects set in step with
 * the selection. On each change, the linked object leaves the previous substance's set and joins
 * the new one, and then the object's property conditions are refreshed.
 */
using telrara.Objects;

namespace categories.BaseClasses.Properties
{
    public class CDBFlammableSubstancesProperty : CLinkProperty
    {
        public CDBFlammableSubstancesProperty()
        {
        }

        public CDBFlammableSubstancesProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
            OnChange = (object _) =>
            {
                if (_lastValue is IBurnableSubstance last)
                    last.UsingObjects.Remove(LinkedObject as IObjectWithSubstance);

                if (_value is IBurnableSubstance now)
                    now.UsingObjects.Add(LinkedObject as IObjectWithSubstance);

                linkedObject.UpdatePropertiesCondition();
            };
        }

        public CDBFlammableSubstancesProperty(string name, IObject linkedObject, string fieldName, System.Action<CDBFlammableSubstancesProperty> init)
            : this(name, linkedObject, fieldName) => init?.Invoke(this);

        public override string ToFormattedString()
        {
            return getValue()?.ObviousName ?? string.Empty;
        }
    }
}
