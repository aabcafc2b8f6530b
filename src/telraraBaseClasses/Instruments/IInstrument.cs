using telrara.Model;


namespace telrara.Instruments
{
    /// <summary>
    /// Интерфейс инструмента.
    /// </summary>
    public interface IInstrument
    {
        void initialize();

        /// <summary>
        /// Состояние модели.
        /// </summary>
        IModel? Model { get; set; }

        /// <summary>
        /// Привязать инструмент к управляющему элементу.
        /// </summary>
        void linkWithControl(object control);

        /// <summary>
        /// Получить названия управляющих элементов, привязанных к инструменту.
        /// </summary>
        string[] getComponentNames();

        /// <summary>
        /// Получить текст подсказки инструмента.
        /// </summary>
        string getToolTip();

        /// <summary>
        /// A separate tooltip text for the hot key, next to getToolTip.
        /// </summary>
        string getHotKeyToolTip();

        /// <summary>
        /// Инструмент, покрывший намеченный с помощью него объект, делает его выбранным.
        /// </summary>
        void select();

        /// <summary>
        /// Событие изменения текущего курсора.
        /// </summary>
        void onCursorChanged();

        /// <summary>
        /// Обновить состояние инструмента.
        /// </summary>
        void UpdateState();
        /// <summary>
        /// setEnabled and getEnabled expose the enabled state; UpdateState is the separate refresh
        /// of the instrument.
        /// </summary>
        void setEnabled(bool isEnabled);
        bool getEnabled();
    }
}
