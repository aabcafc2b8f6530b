/*
 * Wraps any object as memento state; State can be reassigned later.
 */
namespace MementoPattern
{
    public class CMemento : IMemento
    {
        public object State { get; set;  }
        public CMemento(object state)
        {
            State = state;
        }
    }
}
