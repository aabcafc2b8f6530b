using System.Collections.Concurrent;


namespace telrara.Buses
{
    /// <summary>
    /// Статический объект - шина данных мгновенно активных в памяти параметров программы.
    /// </summary>
    public class ParameterBus
    {
        /// <summary>
        /// Установить значение указанного параметра.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        /// <param name="value">Значение параметра.</param>
        public static void setParameter(string parameterName, object? value)
        {
            // Same contract as ConfigBus.setParameter, but values are never saved to a file. A
            // blank name is ignored.
            if (string.IsNullOrWhiteSpace(parameterName)) return;

            _parameters[parameterName] = value;
        }

        /// <summary>
        /// Получить значение указанного параметра. Если параметр не существует, то возвращается значение по умолчанию.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        /// <param name="defaultValue">Значение по умолчанию.</param>
        public static T? getParameter<T>(string parameterName, T? defaultValue)
        {
            // A stored null counts as present. A stored value of another type makes the cast
            // throw.
            if (_parameters.TryGetValue(parameterName, out object? value) == false) return defaultValue;
            return (T?)value;
        }

        /// <summary>
        /// Получить значение указанного параметра.
        /// </summary>
        /// <param name="parameterName">Название параметра.</param>
        public static T? getParameter<T>(string parameterName)
        {
            // Throws KeyNotFoundException when the parameter does not exist.
            return (T?)_parameters[parameterName];
        }

        /// <summary>
        /// Активно используемые переменные трансферта параметров. 
        /// </summary>
        protected static ConcurrentDictionary<string, object?> _parameters = [];
    }
}
