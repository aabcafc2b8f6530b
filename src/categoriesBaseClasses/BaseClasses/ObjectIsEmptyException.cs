/*
 * Exception that carries the object found to be empty. The single-object constructor uses the
 * standard resource message, while the message-only constructor leaves SourceObject null.
 */
using telrara.Objects;
using categories.Exceptions;
using System;

namespace categories.BaseClasses
{
    public class ObjectIsEmptyException : Exception, ICategoriesException
    {
        public IObject SourceObject { get; protected set; }

        public ObjectIsEmptyException(IObject obj) : base(categories.Properties.Resources.ObjectIsEmptyException)
        {
            this.SourceObject = obj;
        }

        public ObjectIsEmptyException(string message, IObject obj) : base(message)
        {
            this.SourceObject = obj;
        }

        public ObjectIsEmptyException(string message) : base(message) { }
    }
}
