namespace categories.Instruments
{
    using categories.Info;
    using telrara.Buses;
    using telrara.Executors;
    using telrara.Instruments;
    using telrara.Objects;
    using categories.Model;

    /// <summary>
    /// Класс инструмента для экспорта результатов в Excel
    /// </summary>
    public class ExportExcelInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuExportExcel");
            addComponentName("btnExportExcel");
            setToolTip("Экспорт результатов в Excel...");
            setCheckCursor(true);
        }
        /// <summary>
        /// Получить объект, с которым может работать инструмент
        /// </summary>
        /// <param name="obj">Выделенный объект</param>
        /// <returns>Объект, или <c>NULL</c> если расчёт ещё не выполнен</returns>
        protected override IObject castToParent(IObject obj)
        {
            // Excel export requires a finished calculation. Otherwise the selection is ignored and
            // passed through unchanged.
            if (!(this._model as CCategoriesModel).IsCalculated)
            {
                return null;
            }

            return obj;
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            base.select();

            // Writing the Excel file belongs to the query handler; nothing about the selection is
            // sent with it.
            MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.EXPORT_EXCEL_FILE));
        }
        #endregion
    }
}
