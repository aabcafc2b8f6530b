/*
 * Carries one request between a sender and the executors. The operation code picks the executors,
 * and the named parameter table serves both as input and as the place where executors put results,
 * which the sender reads after the synchronous send returns.
 */
using System.Collections.Generic;

using telrara.Info;
using telrara.Model;

namespace telrara.Executors
{
    /// <summary>
    /// Запрос к исполнительным модулям: код операции и именованные параметры (входные и выходные).
    /// </summary>
    public class CQuery : IQuery
    {
        private readonly Dictionary<string, object?> _parameters = new Dictionary<string, object?>();

        public CQuery(int operationCode)
        {
            OperationCode = operationCode;
        }

        public CQuery(int operationCode, string parameterName, object? value) : this(operationCode)
        {
            setParameter(parameterName, value);
        }

        public void setParameter(string parameterName, object? value)
        {
            // Setting an existing name overwrites its value, and every access to the table takes
            // the same lock.
            lock (_parameters) _parameters[parameterName] = value;
        }

        public T? getParameter<T>(string parameterName)
        {
            return getParameter<T>(parameterName, default);
        }

        public T? getParameter<T>(string parameterName, T? defaultValue)
        {
            // Returns defaultValue when the name is missing or its value is not a T, including a
            // stored null; e.g. a stored int 5 read as string gives defaultValue.
            lock (_parameters)
                return _parameters.TryGetValue(parameterName, out object? value) && value is T t ? t : defaultValue;
        }

        public bool isParameterExists(string parameterName)
        {
            lock (_parameters) return _parameters.ContainsKey(parameterName);
        }

        public int OperationCode { get; set; }

        public IModel? Model { get; set; }

        public ResultCode ResultCode { get; set; }
    }
}
