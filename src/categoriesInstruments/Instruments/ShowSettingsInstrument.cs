/*
 * Opens the settings dialog from the settings menu item. Each select creates a new dialog and
 * waits until the user closes it.
 */
namespace categories.Instruments
{
    using System.Windows;
    using System.Windows.Controls;
    using telrara.Instruments;
    using telrara.Objects;
    using telrara.Properties;
    using categories.Controls.Dialogs;

    /// <summary>
    /// Класс инструмента для показа настроек
    /// </summary>
    public class ShowSettingsInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuSettings");
            setToolTip("Settings");
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            base.select();
            // A new dialog is built on every select, and this class keeps no reference to it after
            // it closes.
            SettingsDialog dlg = new SettingsDialog();
            dlg.ShowDialog();
        }
        #endregion
    }
}
