/*
 * Lets the user delete the current object. castToParent enables the tool only for non-null objects
 * whose isCanBeDeleted is true. select re-checks the object with isCanBeDeletedByUser, then sends
 * a DELETE_OBJECT query on the message bus, asking for a confirmation dialog and a cursor change
 * after deleting, and refreshes all views.
 */
namespace categories.Instruments
{
    using telrara.Info;
    using telrara.Buses;
    using telrara.Executors;
    using telrara.Instruments;
    using telrara.Objects;

    /// <summary>
    /// Класс инструмента удаления объекта
    /// </summary>
    public class DeleteObjectInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("btnDeleteObject");
            addComponentName("mnuDeleteObject");
            setToolTip("Delete");
            setHotKeyToolTip("Delete");
            setCheckCursor(true);
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            base.select();
            IObject obj = getCurrentObject();

            if (obj == null)
            {
                return;
            }

            // This is a separate check from the isCanBeDeleted used in castToParent, so an object
            // can enable the button and still be skipped here without any message.
            if (!obj.isCanBeDeletedByUser())
            {
                return;
            }

            CQuery query = new CQuery((int)QueryCode.DELETE_OBJECT);
            query.setParameter("Object", obj);
            query.setParameter("IsShowQueryDialog", true);
            query.setParameter("IsChangeCursorAfterDeleting", true);
            MessageBus.sendQuery(query);

            // Views are refreshed once the query returns, whatever the query handler did with the
            // object.
            MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS);
        }
        /// <summary>
        /// Получить объект, с которым может работать инструмент
        /// </summary>
        /// <param name="obj">Выделенный объект</param>
        /// <returns>Объект, или <c>NULL</c> если объект нельзя удалить</returns>
        protected override IObject castToParent(IObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Returning null here disables the tool for the current selection.
            if (!obj.isCanBeDeleted())
            {
                return null;
            }

            return obj;
        }
        #endregion
    }
}
