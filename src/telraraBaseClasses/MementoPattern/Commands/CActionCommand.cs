/*
 * Wraps a delegate as an undoable command whose undo is the command itself.
 */
using telrara.Model;
using System;
using System.Collections.Generic;

namespace MementoPattern.Commands
{
    public class CActionCommand : ICommand
    {
        Action _action;

        IModel Model { get; set; }
        string _object_id = string.Empty;
        string _property_name = string.Empty;
        string _property_value = string.Empty;

        public CActionCommand(Action action)
        {
            _action = action;
        }

        public void Execute()
        {
            if (_action != null)
                _action.Invoke();
        }

        public ICommand CreateUnexecuteCommand()
        {
            // Undo and redo both invoke the same delegate.
            return this;
        }

        public List<string> GetObjectsIDs()
        {
            // Returns a fresh empty list: the command is tied to no model objects.
            return new List<string>();
        }
    }
}
