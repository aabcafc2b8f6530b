/*
 * Creates a new model object of the class named in the query and returns it to the caller through
 * the query's Object parameter. The factory is built once in initialize, and execute needs it, so
 * initialize must run first. Parent and name are applied while change notifications are off. The
 * finished object is then handed to the transaction model as a memento.
 */
using System;
using System.Collections.Generic;

using telrara.Objects;
using telrara.Data;
using telrara.Info;
using telrara.Model;

namespace telrara.Executors
{
    public class telraraCreateObjectExecutor : CExecutor
    {
        private CObjectFactory _objectFactory;

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)QueryCode.CREATE_OBJECT);

            _objectFactory = new CObjectFactory();
            _objectFactory.initialize();
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;

            string classname = query.getParameter("ClassName", string.Empty);
            // ClassName defaults to an empty string when the query lacks it. The factory's result
            // is written back under Object even when it is null, in which case no parent, name or
            // memento is set.
            IObject Object = _objectFactory.createObject(classname);
            if (Object != null)
            {
                // Выключаем уведомления на время установки родителя и имени
                Object.IsChangeNotificationEnabled = false;

                if( query.isParameterExists("Parent") )
                {
                    IObject parent = query.getParameter<IObject>("Parent");
                    Object.setParent(parent);                
                }
                if (query.isParameterExists("Name"))
                {
                    string name = query.getParameter<string>("Name");
                    Object.setName(name);
                }

                // Notifications are switched back on only after both optional setters have run.
                // The object then goes to the transaction model, if the model implements
                // ITransactionModel.
                Object.IsChangeNotificationEnabled = true;
                (_model as ITransactionModel)?.SetMemento(new List<IObject> { Object });
            }

            query.setParameter("Object", Object);
        }

        private void loadTypes()
        {
        }
    }
}
