namespace categories.Instruments
{
    using categories.Info;
    using telrara.Buses;
    using telrara.Executors;
    using telrara.Instruments;

    /// <summary>
    /// Класс инструмента для импорта из IFC файла.
    /// </summary>
    public class ImportIfcInstrument : CPushButtonInstrument
    {
        #region Методы
        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuImportIfc");
            // Import does not depend on the selection, so the cursor check is turned off.
            setCheckCursor(false);
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            base.select();

            // The file choice and the import itself belong to the receiver of this query.
            MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.IMPORT_IFC_FILE));
        }
        #endregion
    }
}
