/*
 * Base for modules that serve queries. A subclass registers its operation codes in initialize().
 * The query controller reads them through getOperationCodes() to route queries and calls the
 * overridden execute() for each matching one. The model comes from the controller or, if none is
 * set, from the parameter bus.
 */
using System.Collections.Generic;

using telrara.Buses;
using telrara.Model;

namespace telrara.Executors
{
    /// <summary>
    /// Базовый исполнительный модуль: регистрирует коды операций, которые он обрабатывает.
    /// </summary>
    public abstract class CExecutor : IExecutor
    {
        protected IModel _model;
        private readonly List<int> _operationCodes = new List<int>();

        public virtual void initialize()
        {
            if (_model == null) _model = ParameterBus.getParameter<IModel>("Model", null);
        }

        protected void addOperationCode(int operationCode)
        {
            // Duplicates are skipped, so the controller lists an executor once per code.
            if (!_operationCodes.Contains(operationCode)) _operationCodes.Add(operationCode);
        }

        public int[] getOperationCodes()
        {
            return _operationCodes.ToArray();
        }

        public virtual void execute(IQuery query)
        {
        }

        public IModel? Model
        {
            get { return _model; }
            set { _model = value; }
        }
    }
}
