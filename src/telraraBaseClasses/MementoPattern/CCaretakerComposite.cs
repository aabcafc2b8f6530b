/*
 * Collects caretakers in a stack, so the last one added is on top; GetCaretakers returns the live
 * stack, not a copy.
 */
using telrara.Model;
using System;
using System.Collections.Generic;

namespace MementoPattern
{
    public class CCaretakerComposite : ICaretakerComposite, ICaretaker
    {
        /// <summary>
        /// The composite stores no memento or originator of its own; both properties throw
        /// InvalidOperationException on get and on set.
        /// </summary>
        public IMemento Memento
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }
        public IOriginator Originator 
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        Stack<ICaretaker> _caretakers = new Stack<ICaretaker>();

        public CCaretakerComposite()
        {
        }

        public CCaretakerComposite(ICaretaker caretaker)
        {
            // Null is accepted and pushed like any other caretaker.
            _caretakers.Push(caretaker);
        }

        public CCaretakerComposite(Stack<ICaretaker> caretakers)
        {
            _caretakers = new Stack<ICaretaker>();

            StackHelper.PushStack(_caretakers, caretakers);
        }

        public void Add(ICaretaker caretakers)
        {
            _caretakers.Push(caretakers);
        }

        public Stack<ICaretaker> GetCaretakers()
        {
            return _caretakers;
        }
    }
}
