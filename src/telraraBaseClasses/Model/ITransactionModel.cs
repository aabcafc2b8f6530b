using System.Collections.Generic;


namespace telrara.Model
{
    /// <summary>
    /// Интерфейс транзакционной модели.
    /// </summary>
    public interface ITransactionModel
    {
        void OnMemento(object? obj);

        void Undo();

        void Redo();

        /// <summary>
        /// Получает перечень действий, доступных для отмены
        /// </summary>
        List<string> GetUndoList();

        /// <summary>
        /// Получает перечень действий, доступных для повтора
        /// </summary>
        List<string> GetRedoList();

        /// <summary>
        /// BeginTransaction and EndTransaction bracket a group of changes, so every Begin needs a
        /// matching End.
        /// </summary>
        void BeginTransaction();

        void EndTransaction();

        void SetMemento(List<telrara.Objects.IObject> objects);
    }
}
