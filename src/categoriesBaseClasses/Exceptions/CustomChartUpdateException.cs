/*
 * Exception that carries either a default resource message or a caller-supplied one, and records
 * the affected object in SourceObject for ICategoriesException handlers.
 */
using telrara.Objects;
using System;

namespace categories.Exceptions
{
    [Serializable]
    public class CustomChartUpdateException : Exception, ICategoriesException
    {
        public IObject SourceObject { get; protected set; }

        public CustomChartUpdateException(IObject obj)
           : base(Properties.Resources.CustomChartUpdateException)
        {
            SourceObject = obj;
        }

        public CustomChartUpdateException(string message, IObject obj)
            : base(message)
        {
            SourceObject = obj;
        }
    }
}
