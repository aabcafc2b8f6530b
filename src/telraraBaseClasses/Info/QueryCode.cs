namespace telrara.Info
{
    /// <summary>
    /// Коды запросов системы.
    /// </summary>
    public enum QueryCode
    {
        CREATE_OBJECT = 1,
        NEW_PROJECT,
        CLEAR_MODEL,
        CREATE_DEFAULT_OBJECTS,
        GET_COMPONENT_BY_NAME,
        ADD_DATA_RECORD,
        ADD_DATA_RECORDS,
        GET_RECORDS,
        REMOVE_ALL_RECORDS,
        SET_CURRENT_OBJECT,
        GET_CURRENT_OBJECT,
        SET_CURSOR_TO_VALID_OBJECT,         // переместить курсор на любой объект, если иное не указано
        DELETE_OBJECT,
        RESET_OBJECTS_ORDER,
        SAVE_PROJECT,
        SAVE_AS_PROJECT,
        OPEN_PROJECT,
        RESTORE_POINTERS,
        GET_RELATIVE_TIME_VALUE_GREATER,
        GET_RELATIVE_TIME_VALUE_LOWER,
        LOCALIZE_WINDOW,                    // localizes any window
        ADD_RESOURCE_MANAGER,               // adds new ResourceManager
        EXECUTE_AFTER_LOAD,                 // executes objects AfterLoad method
        CHECK_MODEL_CHANGES_SAVED,
        GET_ALL_DATA,                       // Получает выборки данных для конструирования карт ДН
        SET_ALL_DATA,                       //  устанавливает все данные для конструирования карт ДН
        DUBLICATE_DATA_SECTION,
        SET_CURSOR_TO_DEFAULT_OBJECT,
        REMOVE_RECORDS,                     // Удаляет записи для указанного источника данных
        SET_LONG_OPERATION_START,
        SET_LONG_OPERATION_END,
        CHECK_UPDATES,                      // Проверяет обновления ПО
        FOCUS_OBJECT,                       // Активирует объект, разворачивая ветки категорий
        OPEN_FILE,                          // Открывает указанный файл в приложении по умолчанию
        UNDO,                               // Отменяет последнее действие
        REDO,                               // Повторяет последнюю отмененную операцию
        GET_UNDO_LIST,                      // Получить список доступных для отмены операций
        GET_REDO_LIST,                      // Получить список доступных для повтора операций
        RESET_UNDO_REDO_STACKS              // Очищает стеки отмены и повтора
    }
}
