/*
 * Remembers an object's parent id at construction and restores that parent on Execute, resolving
 * both ids through the model each time.
 */
using telrara.Model;
using telrara.Objects;
using System.Collections.Generic;

namespace MementoPattern.Commands
{
    public class CObjectReparentCommand : ICommand
    {
        IModel Model { get; set; }
        string _object_id = string.Empty;
        string _parent_id = string.Empty;

        public CObjectReparentCommand(IObject obj)
        {
            _object_id = obj.getId();
            _parent_id = obj.getParentId();
            Model = obj.Model;
        }

        public void Execute()
        {
            IObject obj = Model.getObjectById(_object_id);
            IObject parent = Model.getObjectById(_parent_id);
            // If either the object or the stored parent no longer exists, nothing changes.
            if ((obj != null)&&(parent != null))
                obj.setParent(parent);
        }
        public ICommand CreateUnexecuteCommand()
        {
            // Snapshots the current parent, so it must be created before Execute moves the object.
            IObject obj = Model.getObjectById(_object_id);
            if (obj != null)
                return new CObjectReparentCommand(obj);

            return null;
        }

        public List<string> GetObjectsIDs()
        {
            return new List<string> { _object_id };
        }
    }
}
