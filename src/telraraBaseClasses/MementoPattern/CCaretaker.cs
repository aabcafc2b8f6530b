/*
 * Holds a memento together with the originator able to restore it.
 */
namespace MementoPattern
{
    public class CCaretaker : ICaretaker
    {
        public IMemento Memento { get; set; }
        public IOriginator Originator{ get; set; }
    }
}
