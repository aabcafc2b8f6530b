/*
 * Creates and restores mementos for one property. The property is identified by model, object id
 * and property name rather than by reference, so each call looks it up afresh. A memento's state
 * is a CObjectPropertyCommand holding the value at creation time, and restoring runs that command.
 */
using telrara.Model;
using telrara.Objects;
using MementoPattern.Commands;

namespace MementoPattern
{
    public class CPropertyOriginator : IOriginator
    {
        string ObjectID { get; set; }
        string PropertyName { get; set; }
        IModel Model { get; set; }

        public CPropertyOriginator(IProperty property)
        {
            Model = property.LinkedObject.Model;
            ObjectID = property.LinkedObject.getId();
            PropertyName = property.Name;
        }

        public IMemento CreateMemento()
        {
            // Stays null when the model, the object or the property cannot be found.
            IMemento memento = null;
            IProperty property = GetProperty();
            if (property != null)
                memento = new CMemento(new CObjectPropertyCommand(property));
            return memento;
        }

        IProperty GetProperty()
        {
            IProperty property = null;
            if (Model != null)
            {
                IObject obj = Model.getObjectById(ObjectID);
                if (obj != null)
                    property = obj.getProperty(PropertyName);
            }
            return property;
        }

        public void SetMemento(IMemento memento)
        {
            // A state that is not an ICommand is ignored; a null memento throws.
            ICommand command = memento.State as ICommand;
            if (command != null)
                command.Execute();
        }
    }
}
