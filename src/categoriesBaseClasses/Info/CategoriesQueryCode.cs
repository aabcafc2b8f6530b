namespace categories.Info {


    /// <summary>
    /// Категорийные сообщения
    /// </summary>
    public enum CategoriesMessageCode {
        /// <summary>
        /// Following members count up from here, so REPORT_CREATION_FINISHED is 4097 and
        /// SETTINGS_SAVED is 4098.
        /// </summary>
        First = 4096,                   //начало индексов сообщений, чтобы не пересекаться с системными
        REPORT_CREATION_FINISHED,       //Формирование отчета завершено,
        SETTINGS_SAVED,                 //Настройки программы сохранены
    }

    /// <summary>
    /// Категорийные запросы
    /// </summary>
    public enum CategoriesQueryCode {
        /// <summary>
        /// CREATE_REPORT is 4097 and each following member adds one, so
        /// CREATE_ROOM_FROM_DESCRIPTION is 4105 and Last is 4109. Inserting a member shifts every
        /// value after it.
        /// </summary>
        First = 4096,                   //начало индексов запросов, чтобы не пересекаться с системными
        CREATE_REPORT,                  //индекс запроса на создание отчета
        CREATE_REPORT_TITLEPAGE,        //индекс запроса на создание титульной страницы отчета
        CREATE_REPORT_PREVIEW,          //индекс запроса на создание отчета (предпросмотр)
        IMPORT_IFC_FILE,                //индекс запроса на импорт IfcModel
        EXPORT_BCF_FILE,                //индекс запроса на сохранение в BCF
        EXPORT_EXCEL_FILE,              //индекс запроса на сохранение в Excel
        EXPORT_IDS_FILE,                //индекс запроса на сохранение в IDS
        CREATE_OBJECT_TREE_CONTEXT_MENU,//индекс запроса на добавление пунктов меню в дерево объектов
        CREATE_ROOM_FROM_DESCRIPTION,   //индекс запроса на создание помещения из описания
        SHOW_REPORT_SETTINGS_DIALOG,    //индекс запроса на открытие диалога настроек отчета
        UPDATE_CALCULATION,             //индекс запроса на пересчет по условию
        EXPORT_DYNAMO_FILE,             //индекс запроса на сохранение в Dynamo
        /// <summary>
        /// New codes go before Last so that it stays the upper bound of the range.
        /// </summary>
        Last,                           //конец индексов запросов, чтобы не пересекаться с системными
    }
}
