/*
 * Serves model-level queries: it clears the model, moves the cursor and forwards undo and redo to
 * a transactional model. It also keeps the project's data records in a dictionary that other
 * modules fetch and replace through GET_ALL_DATA and SET_ALL_DATA. It pauses or resumes the
 * model's timed autosave when the autosave state message carries a bool.
 */
using System.Collections.Generic;
using System.Linq;

using telrara.Buses;
using telrara.Data;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

namespace telrara.Executors
{
    /// <summary>
    /// Запросы к модели и к записям данных проекта, которые посылают последовательности «новый проект» и «открыть проект»:
    /// очистка модели, текущий объект, записи данных, отмена и повтор.
    /// </summary>
    public class telraraModelExecutor : CExecutor
    {
        /// <summary>
        /// Keyed by string, with a list of records per key. GET_ALL_DATA hands out this same
        /// instance, so REMOVE_ALL_RECORDS swaps in a new dictionary rather than clearing it, and
        /// earlier holders keep the old contents.
        /// </summary>
        private Dictionary<string, List<IDataRecord>> _data = new Dictionary<string, List<IDataRecord>>();

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)QueryCode.CLEAR_MODEL);
            addOperationCode((int)QueryCode.REMOVE_ALL_RECORDS);
            addOperationCode((int)QueryCode.GET_ALL_DATA);
            addOperationCode((int)QueryCode.SET_ALL_DATA);
            addOperationCode((int)QueryCode.SET_CURRENT_OBJECT);
            addOperationCode((int)QueryCode.SET_CURSOR_TO_DEFAULT_OBJECT);
            addOperationCode((int)QueryCode.UNDO);
            addOperationCode((int)QueryCode.REDO);
            addOperationCode((int)QueryCode.RESET_UNDO_REDO_STACKS);
            MessageBus.subscribeToMessage((int)MessageCode.AUTOSAVE_SET_AUTOSAVE_STATE, state =>
            {
                // Only a boxed bool has an effect: true resumes, false pauses, and any other
                // payload is ignored.
                if (state is true) _model.ResumeTimeAutoSaveProject();
                else if (state is false) _model.PauseTimeAutoSaveProject();
            });
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;
            switch ((QueryCode)query.OperationCode)
            {
                case QueryCode.CLEAR_MODEL:
                    // The cursor is dropped before clearing, so it no longer refers to an object
                    // of the cleared model when ON_AFTER_MODEL_CLEAR subscribers run.
                    _model.Cursor.Object = null;
                    _model.clear();
                    MessageBus.sendMessage((int)MessageCode.ON_AFTER_MODEL_CLEAR);
                    break;
                case QueryCode.REMOVE_ALL_RECORDS:
                    _data = new Dictionary<string, List<IDataRecord>>();
                    break;
                case QueryCode.GET_ALL_DATA:
                    query.setParameter("Data", _data);
                    break;
                case QueryCode.SET_ALL_DATA:
                    // A missing, null or non-dictionary parameter leaves the current dictionary in
                    // place.
                    _data = query.getParameter("Data", _data) ?? new Dictionary<string, List<IDataRecord>>();
                    break;
                case QueryCode.SET_CURRENT_OBJECT:
                    _model.Cursor.Object = query.getParameter<IObject>("Object");
                    break;
                case QueryCode.SET_CURSOR_TO_DEFAULT_OBJECT:
                    List<IObject> objects = _model.getAllObjects();
                    // Prefers the first object that reports itself as default-selected, then the
                    // first object at all; an empty model leaves the cursor at null.
                    _model.Cursor.Object = objects.FirstOrDefault(o => o.isDefaultSelectedObject()) ?? objects.FirstOrDefault();
                    break;
                case QueryCode.UNDO:
                case QueryCode.REDO:
                    // Models without transaction support ignore both codes, and no views are
                    // refreshed.
                    if (_model is not ITransactionModel transactionModel) break;
                    if (query.OperationCode == (int)QueryCode.UNDO) transactionModel.Undo(); else transactionModel.Redo();
                    MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS);
                    break;
                case QueryCode.RESET_UNDO_REDO_STACKS:
                    (_model as CTransactionModel)?.ResetUndoRedoStacks();
                    break;
            }
        }
    }
}
