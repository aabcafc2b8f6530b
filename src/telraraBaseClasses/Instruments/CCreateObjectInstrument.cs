using System.Collections.Generic;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

namespace telrara.Instruments
{
    /// <summary>
    /// Инструмент создания объекта: запрос CREATE_OBJECT с именем класса и родителем
    /// (castToParent() текущего объекта, иначе findParent()), затем afterObjectCreate() и активация нового объекта.
    /// </summary>
    public abstract class CCreateObjectInstrument : CPushButtonInstrument
    {
        private readonly List<string> _classNames = new List<string>();
        protected bool _CreatingCancelled;

        protected void addClassName(string className)
        {
            if (!_classNames.Contains(className)) _classNames.Add(className);
        }

        protected void clearClassNames()
        {
            _classNames.Clear();
        }

        protected virtual IObject findParent()
        {
            return null;
        }

        // родитель из текущего объекта задают инструменты, создающие вложенные объекты; иначе объект верхнего уровня
        protected override IObject castToParent(IObject obj)
        {
            return null;
        }

        protected virtual void afterObjectCreate(IObject obj)
        {
        }

        public override void select()
        {
            base.select();
            if (!_isEnabled || _classNames.Count == 0) return;

            IObject current = getCurrentObject();
            IObject parent = (current != null ? castToParent(current) : null) ?? findParent();

            IObject obj;
            // создание и настройка после него (выбор вещества, отказ с удалением) отменяются одним шагом
            using (CStartTransactionModel.Transaction(_model))
            {
                CQuery query = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", _classNames[0]);
                if (parent != null) query.setParameter("Parent", parent);
                MessageBus.sendQuery(query);

                obj = query.getParameter<IObject>("Object");
                if (obj == null) return;

                _CreatingCancelled = false;
                afterObjectCreate(obj);
            }
            if (!_CreatingCancelled) MessageBus.sendQuery((int)QueryCode.FOCUS_OBJECT, "Object", obj);
        }
    }
}
