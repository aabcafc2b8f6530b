/*
 * Opens the report settings dialog by sending a query on the message bus, but only after a licence
 * check passes. If the check fails, the tool shows the licence error box and closes the main
 * window, which it takes from the parameter bus.
 */
namespace categories.Instruments
{
    using System.Windows;
    using categories.Info;
    using telrara.Buses;
    using telrara.Instruments;
    using telrara.Objects;
    using telrara.Properties;
    using categories.Controls.Dialogs;
    using categories.Model;
    using telrara.Executors;

    /// <summary>
    /// Класс инструмента создания отчета
    /// </summary>
    public class ReportCreateInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuCreateReport");
            addComponentName("btnReportCreate");
            setToolTip("CreateReport");
            setHotKeyToolTip("Ctrl+P");
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            base.select();

            // Either condition blocks the report. For example, a passing check with 0 days left
            // still counts as expired.
            if (!Enigma_IDE64.EP_CheckupIsEnigmaOk() || Enigma_IDE64.EP_RegKeyDaysLeft() <= 0)
            {
                MessageBox.Show(
                    Resources.LicenseHasExpiredError,
                    Properties.Resources.AboutCategories,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                var main = ParameterBus.getParameter<Window>("MainWindow");

                // With no main window on the parameter bus, the user only sees the error box and
                // the tool returns.
                if (main == null) 
                {
                    return;
                }    
                
                main.Close();

                return;
            }    

            // Reached only when the licence check passes.
            MessageBus.sendQuery((int)CategoriesQueryCode.SHOW_REPORT_SETTINGS_DIALOG);
        }

        #endregion
    }
}
