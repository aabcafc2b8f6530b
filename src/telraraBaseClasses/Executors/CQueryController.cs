/*
 * Routes QUERY messages to executors. initialize() fetches the model, registers each executor
 * under each of its operation codes and subscribes to the bus. onQuery() then runs every executor
 * registered for the query's code, in registration order, on the sending thread. Dispose() ends
 * the subscription; executors added later through addExecutor() are served as well.
 */
using System;
using System.Collections.Generic;

using telrara.Buses;
using telrara.Info;
using telrara.Model;
using telrara.Modules;

namespace telrara.Executors
{
    /// <summary>
    /// Контроллер запросов: находит исполнительные модули и передаёт каждый запрос (сообщение QUERY)
    /// синхронно тем из них, которые зарегистрировали код его операции.
    /// </summary>
    public class CQueryController : IDisposable
    {
        private readonly Dictionary<int, List<IExecutor>> _executors = new Dictionary<int, List<IExecutor>>();
        private IModel? _model;
        private object? _subscription;

        public void initialize()
        {
            initialize(CModuleLoader.createInstances<IExecutor>());
        }

        public void initialize(IEnumerable<IExecutor> executors)
        {
            _model = ParameterBus.getParameter<IModel>("Model", null);
            foreach (IExecutor executor in executors) addExecutor(executor);
            _subscription = MessageBus.subscribeToMessage((int)MessageCode.QUERY, onQuery);
        }

        public void addExecutor(IExecutor executor)
        {
            // The model is assigned before initialize(), so CExecutor.initialize() keeps it
            // instead of looking it up again.
            executor.Model = _model;
            executor.initialize();
            foreach (int code in executor.getOperationCodes())
            {
                // One executor can sit in several lists, one per code it reports.
                if (!_executors.TryGetValue(code, out List<IExecutor>? list)) _executors[code] = list = new List<IExecutor>();
                list.Add(executor);
            }
        }

        public IReadOnlyList<IExecutor> getExecutors(int operationCode)
        {
            // An unknown code yields an empty list rather than null, so onQuery() only has to
            // check Count.
            return _executors.TryGetValue(operationCode, out List<IExecutor>? list) ? list : Array.Empty<IExecutor>();
        }

        /// <summary>
        /// Перестать принимать запросы.
        /// </summary>
        public void Dispose()
        {
            if (_subscription != null) MessageBus.unsubscribeFromMessage((int)MessageCode.QUERY, _subscription);
            _subscription = null;
        }

        private void onQuery(object? message)
        {
            if (message is not IQuery query) return;
            // A query sent without a model gets the controller's model, which executors can then
            // read from the query.
            if (query.Model == null) query.Model = _model;
            IReadOnlyList<IExecutor> executors = getExecutors(query.OperationCode);
            if (executors.Count == 0)
            {
                LogBus.Warn($"Нет исполнителя для запроса {query.OperationCode}");
                return;
            }
            foreach (IExecutor executor in executors) executor.execute(query);
        }
    }
}
