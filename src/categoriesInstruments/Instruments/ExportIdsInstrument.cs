namespace categories.Instruments
{
    using categories.Info;
    using telrara.Buses;
    using telrara.Executors;
    using telrara.Instruments;
    using telrara.Objects;
    using categories.Model;

    /// <summary>
    /// Класс инструмента для экспорта результатов в IDS
    /// </summary>
    public class ExportIdsInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuExportIds");
            addComponentName("btnExportIds");
            setToolTip("Экспорт результатов в IDS...");
            setCheckCursor(true);
        }
        /// <summary>
        /// Получить объект, с которым может работать инструмент
        /// </summary>
        /// <param name="obj">Выделенный объект</param>
        /// <returns>Объект, или <c>NULL</c> если расчёт ещё не выполнен</returns>
        protected override IObject castToParent(IObject obj)
        {
            // IDS export is available only once the model is calculated. The selected object
            // itself is not checked.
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

            // The IDS file is produced by whoever answers this query, with no parameters.
            MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.EXPORT_IDS_FILE));
        }
        #endregion
    }
}
