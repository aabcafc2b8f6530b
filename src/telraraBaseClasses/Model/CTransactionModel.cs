/*
 * Adds undo and redo on top of CModel using two stacks of title–caretaker pairs. record pushes a
 * step onto the undo stack and clears redo, or, while a transaction is open, appends the step to
 * the open composite. Undo pops a step, executes it, and pushes the resulting inverse step onto
 * redo; Redo does the reverse. The _replaying flag stops changes made during replay from being
 * recorded as new steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MementoPattern;
using MementoPattern.Commands;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary>
    /// Модель с отменой и повтором действий. Каждый шаг - хранитель (CCaretaker) с командой, возвращающей прежнее состояние,
    /// или составной хранитель (CCaretakerComposite) для транзакции BeginTransaction/EndTransaction.
    /// </summary>
    public class CTransactionModel : CModel, ITransactionModel
    {
        /// <summary>
        /// The string key is the title that GetUndoList and GetRedoList show.
        /// </summary>
        private readonly Stack<KeyValuePair<string, ICaretaker>> _undo = new(), _redo = new();
        private CCaretakerComposite? _transaction;
        private string _transactionTitle = string.Empty;
        /// <summary>
        /// Nesting depth of transactions. Only the outermost BeginTransaction creates a composite,
        /// and only the matching EndTransaction commits it.
        /// </summary>
        private int _depth;
        private bool _replaying;

        /// <summary>
        /// Запомнить состояние ДО изменения: IProperty - значение свойства, IObject - родителя объекта,
        /// List&lt;IObject&gt; - удаляемые объекты (отмена создаёт их заново), ICommand - готовая команда отмены.
        /// </summary>
        public void OnMemento(object? obj)
        {
            switch (obj)
            {
                // The cases are tested in order, so an object that is both an ICommand and an
                // IProperty is recorded as a ready-made command.
                case ICommand command: record(command, "Действие"); break;
                case IProperty property: record(new CObjectPropertyCommand(property), $"{property.LinkedObject?.Name}: {property.DisplayName}"); break;
                case IObject o: record(new CObjectReparentCommand(o), $"Перемещение: {o.Name}"); break;
                // The list is expanded with descendants, excluding protected objects, and recorded
                // as a creation command, so undo recreates exactly what removeObjects will delete.
                case List<IObject> objects: record(new CCreateObjectCommand(GetRemovingObjects(objects)), "Удаление объектов"); break;
            }
        }

        /// <summary>
        /// Запомнить созданные объекты (отмена удаляет их).
        /// </summary>
        public void SetMemento(List<IObject> objects)
        {
            var all = new List<IObject>();
            foreach (IObject o in objects) { all.Add(o); o.getAllChilds(all); }
            // What is stored is the inverse of creating these objects, so undo deletes them
            // together with their children.
            record(new CCreateObjectCommand(all).CreateUnexecuteCommand(), "Создание объектов");
        }

        internal void record(ICommand command, string title)
        {
            // Null commands and anything recorded during Undo or Redo are ignored.
            if (_replaying || command == null) return;
            var caretaker = new CCaretaker { Memento = new CMemento(command) };
            if (_transaction != null)
            {
                _transaction.Add(caretaker);
                // A transaction takes the title of its first recorded step.
                if (_transactionTitle.Length == 0) _transactionTitle = title;
                return;
            }
            _undo.Push(new(title, caretaker));
            // Any new action makes the redo history invalid.
            _redo.Clear();
        }

        public void BeginTransaction()
        {
            if (_depth++ > 0) return;
            _transaction = new CCaretakerComposite();
            _transactionTitle = string.Empty;
        }

        public void EndTransaction()
        {
            // An EndTransaction without a matching BeginTransaction is ignored, and inner ends
            // only lower the depth.
            if (_depth == 0 || --_depth > 0) return;
            CCaretakerComposite transaction = _transaction!;
            _transaction = null;
            // An empty transaction adds no step and leaves the redo stack untouched.
            if (transaction.GetCaretakers().Count == 0) return;
            _undo.Push(new(_transactionTitle, transaction));
            _redo.Clear();
        }

        public void Undo() => replay(_undo, _redo);

        public void Redo() => replay(_redo, _undo);

        private void replay(Stack<KeyValuePair<string, ICaretaker>> from, Stack<KeyValuePair<string, ICaretaker>> to)
        {
            if (from.Count == 0) return;
            KeyValuePair<string, ICaretaker> step = from.Pop();
            _replaying = true;
            // The inverse step keeps the same title. The finally block resets _replaying even if a
            // command throws.
            try { to.Push(new(step.Key, execute(step.Value))); }
            finally { _replaying = false; }
            setChanged();
        }

        /// <summary>
        /// Выполняет команды хранителя (составного - начиная с последней) и возвращает хранителя обратного действия.
        /// </summary>
        private static ICaretaker execute(ICaretaker caretaker)
        {
            if (caretaker is ICaretakerComposite composite)
            {
                var reverse = new CCaretakerComposite();
                // Each child is executed through recursion and its inverse is collected, so nested
                // composites are inverted at every level.
                foreach (ICaretaker c in composite.GetCaretakers().ToList()) reverse.Add(execute(c));
                return reverse;
            }
            var command = (ICommand)caretaker.Memento.State;
            // The inverse is built before Execute, so it captures the state from before the
            // command runs.
            ICommand back = command?.CreateUnexecuteCommand()!;
            command?.Execute();
            return new CCaretaker { Memento = new CMemento(back) };
        }

        public List<string> GetUndoList() => _undo.Select(x => x.Key).ToList();

        public List<string> GetRedoList() => _redo.Select(x => x.Key).ToList();

        /// <summary>
        /// Очистить стеки отмены и повтора (новый или открытый проект).
        /// </summary>
        public void ResetUndoRedoStacks()
        {
            _undo.Clear();
            _redo.Clear();
        }

        public override void clear()
        {
            base.clear();
            // Clearing the model also drops its history, because those steps refer to objects that
            // are gone.
            ResetUndoRedoStacks();
        }
    }

    /// <summary>
    /// using (CStartTransactionModel.Transaction(model)) { ... } - все изменения внутри отменяются одним шагом.
    /// </summary>
    public static class CStartTransactionModel
    {
        /// <summary>
        /// For a model that is not an ITransactionModel, the returned token does nothing when
        /// disposed.
        /// </summary>
        public static IDisposable Transaction(IModel? model)
        {
            var transactionModel = model as ITransactionModel;
            transactionModel?.BeginTransaction();
            return new CEndTransaction(transactionModel);
        }

        private sealed class CEndTransaction : IDisposable
        {
            private ITransactionModel? _model;
            public CEndTransaction(ITransactionModel? model) => _model = model;
            /// <summary>
            /// Setting _model to null makes Dispose end the transaction only once, even if it is
            /// called twice.
            /// </summary>
            public void Dispose() { _model?.EndTransaction(); _model = null; }
        }
    }
}
