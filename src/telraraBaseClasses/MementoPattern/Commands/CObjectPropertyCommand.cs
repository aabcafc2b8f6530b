/*
 * Records one property's value as its storage string and writes it back on Execute, finding the
 * property again through the model by object id and name.
 */
using telrara.Model;
using telrara.Objects;
using System.Collections.Generic;

namespace MementoPattern.Commands
{
    public class CObjectPropertyCommand : ICommand
    {
        IModel Model { get; set; }
        string _object_id = string.Empty;
        string _property_name = string.Empty;
        string _property_value = string.Empty;

        public CObjectPropertyCommand(IProperty property)
        {
            _object_id = property.LinkedObject.getId();
            _property_name = property.Name;
            // The value is fixed here; Execute always writes this same string.
            _property_value = property.ToStorageString();
            Model = property.LinkedObject.Model;
        }

        public void Execute()
        {
            IProperty property = GetProperty();
            // A deleted object or a missing property makes Execute do nothing.
            if (property != null)
            {
                property.setValue(_property_value);
                property.onValueChangedByUser();
            }
        }
        public ICommand CreateUnexecuteCommand()
        {
            // Captures the value present now, so call this before Execute in order to revert it;
            // returns null if the property is gone.
            IProperty property = GetProperty();
            if (property != null)
                return new CObjectPropertyCommand(property);

            return null;
        }

        IProperty GetProperty()
        {
            IProperty property = null;
            IObject obj = Model.getObjectById(_object_id);
            if (obj != null)
                property = obj.getProperty(_property_name);
            return property;
        }

        public List<string> GetObjectsIDs()
        {
            return new List<string> { _object_id };
        }
    }
}
