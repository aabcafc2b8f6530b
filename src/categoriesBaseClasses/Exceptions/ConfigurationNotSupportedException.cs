/*
 * NotSupportedException that carries a caller-supplied message and records the object it concerns
 * in SourceObject for ICategoriesException handlers.
 */
using telrara.Objects;
using System;

namespace categories.Exceptions
{
    public class ConfigurationNotSupportedException : NotSupportedException, ICategoriesException
    {
        public IObject SourceObject { get; protected set; }

        public ConfigurationNotSupportedException(string message, IObject obj)
            : base(message)
        {
            SourceObject = obj;
        }
    }
}
