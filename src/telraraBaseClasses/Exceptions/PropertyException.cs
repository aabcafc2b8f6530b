using System;

using telrara.Objects;

namespace telrara.Exceptions
{
    /// <summary>
    /// Ошибка, связанная со свойством объекта (диалог ошибок переходит к Property.LinkedObject).
    /// </summary>
    public class PropertyException : Exception
    {
        public PropertyException(string message, IProperty property) : base(message) => Property = property;

        public IProperty Property { get; }
    }

    /// <summary>
    /// Значение свойства не задано.
    /// </summary>
    public class PropertyIsNotDefinedException : PropertyException
    {
        public PropertyIsNotDefinedException(IProperty property)
            : base($"Не задано значение свойства «{property?.DisplayName}» объекта «{property?.LinkedObject?.Name}»", property) { }
    }
}
