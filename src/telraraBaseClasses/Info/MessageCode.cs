namespace telrara.Info
{
    /// <summary>
    /// Коды сообщений системы.
    /// </summary>
    public enum MessageCode
    {
        QUERY = 1,
        UPDATE_ALL_VIEWS,                   // пересоздаёт объекты представлений - медленно
        UPDATE_TREE_VIEW,                   // обновляет объекты представлений - быстрее
        REFRESH_TREE_VIEW,                  // обновляет объекты представлений без пересоздания
        REFRESH_TREE_VIEW_ITEMS,            // refreshes the tree item without recreating it
        LOCK_UPDATE_ALL_VIEWS,              // temporary disable update views feature
        UPDATE_OBJECT_REPORT,
        SAVE_DIAGRAMM_SCREENSHOT,
        SAVE_CHART,
        UPDATE_INSTRUMENTS,
        CURSOR_CHANGED,
        OBJECT_PROPERTY_CHANGED,            // Выбранный объект изменил значения свойств
        UPDATE_PROPERTY_VIEW,               // updates property view
        EXPAND_ALL_CHILDREN_TREE_VIEW_SELECTEDITEM, // expands all children tree view selectedItem
        COLLAPSE_ALL_CHILDREN_TREE_VIEW_SELECTEDITEM, // collapses all children tree view selectedItem
        EXPAND_ALL_TREE_VIEW_ITEMS,         // expands all objects in tree view
        EXPAND_FROM_CURRENT_TREE_VIEW_ITEMS, // expands objects from current in tree view
        COLLAPSE_ALL_TREE_VIEW_ITEMS,       // collapse all objects in tree view
        FONT_SIZE_CHANGED,
        GET_NEXT_OBJECT_IN_TREE_VIEW,       // Выбирает следующий или предыдущий объект в layoutDocumentComponents из currentObject
        PROJECT_OPEN_FINISHED,              // Сообщение об окончании загрузки проекта
        PROJECT_SAVE_STARTED,               // Обработчик сообщения выполняется ПЕРЕД сохранением данных в файл
        PROJECT_SAVE_FINISHED,              // Обработчик сообщения выполняется ПОСЛЕ сохранением данных в файл
        EXECUTE_INSTRUMENT_FUNCTION,        // runs instrument with supplied function
        SHOW_PROGRESS,                      // Попросить WPF показать точку прогресса в контейнере. *Маркер прогресса уже должен существовать в контейнере
        CANCEL_CURRENT_OPERATION,           // Отменяет текущую выполняемую операцию
        LONG_OPERATION_LIVE_MESSAGE,        // Текстовое сообщение в статусбар обработки протоколов
        LOG_VIEW_MESSAGE,                   // Текстовое сообщение в журнал событий
        LOG_LAST_STRING_MESSAGE,            // Текстовое сообщение, перезаписывающее последнюю строку в журнале событий
        LOG_VIEW_COMMAND,                   // Команда журнала событий, сейчас clear
        UPDATE_INCIDENTS_TREE_VIEW,         // Обновление дерева дефектов
        ON_AFTER_MODEL_CLEAR,               // Обработчик очистки модели
        SET_MEMENTO,
        UPDATE_WINDOW_TITLE,                // Обновить заголовок главного окна
        SELECT_OBJECT_IN_GUI,               // Выделить объект в интерфейсе (null - снять выделение)
        AUTOSAVE_SET_AUTOSAVE_STATE,        // Включить (true) или приостановить (false) автосохранение проекта
    }
}
