/*
 * Modal dialog for report settings, from which the user exports either the calculation report or
 * the title page to a .docx file. Its controls bind to a ConfigBusBuffer that the constructor
 * creates and initializes. Each export calls Save on the buffer, asks for a file path and checks
 * that the folder is writable. Once it is, the dialog closes with DialogResult true and sends a
 * message-bus query carrying the file name. Popup menu items open or restore the title-page
 * template and the report stylesheet, unchecking their toggle buttons first. Cancel closes with
 * DialogResult false.
 */
namespace categories.Controls.Dialogs
{
    using BaseClasses;
    using System;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ReportSettingsDialog.xaml
    /// </summary>
    public partial class ReportSettingsDialog : Window
    {
        /// <summary>
        /// Buffer of configuration values that serves as the DataContext; it is initialized before
        /// binding and saved by both export handlers.
        /// </summary>
        private readonly ConfigBusBuffer configBusBuffer;

        /// <param name="isPrintReportEnabled">Возможность печати расчетной части.</param>
        public ReportSettingsDialog(bool isPrintReportEnabled)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The main window is taken from the parameter bus and made the owner, so CenterOwner
            // centers the dialog over it.
            Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow");
            configBusBuffer = new ConfigBusBuffer();
            configBusBuffer.initialize();
            DataContext = configBusBuffer;

            // Without a calculation the report cannot be printed: the title-page tab is selected,
            // the report tab is hidden and the print-report button is disabled with a tooltip
            // asking the user to run the calculation first.
            if (!isPrintReportEnabled)
            {
                settingsControl.tabTitlePage.IsSelected = true;
                settingsControl.tabReport.Visibility = Visibility.Hidden;
                btnPrintReport.IsEnabled = isPrintReportEnabled;
                btnPrintReport.ToolTip = "Выполните расчёт";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the configured UI scale into the window resource UIScale when the window
            // loads.
            Resources["UIScale"] = telrara.Buses.ConfigBus.UIScale;
        }

        private void BtnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before the file prompt, so they stay saved even when the user
            // then cancels it.
            configBusBuffer.Save();

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = "",
                FileName = "",
                DefaultExt = ".docx",
                Filter = "Word 2007-2013 documents|*.docx"
            };
            // The prompt repeats while the user picks a folder without write access; cancelling
            // ends the loop, leaves the dialog open and sends no query.
            while (saveFileDialog.ShowDialog() == true)
            {
                string dir = new System.IO.FileInfo(saveFileDialog.FileName).DirectoryName;
                if (!Utils.HasFolderWritePermission(dir))
                {
                    MessageBox.Show($"У Вас нет доступа для создания файла в указанной директории{Environment.NewLine}{dir}.{Environment.NewLine}Выберите другую папку для сохранения.",
                                    "Нет доступа к папке", MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }
                // Closes the dialog before sending query 4097 with the chosen path; the return
                // leaves the loop so the prompt is not shown again.
                DialogResult = true;
                Close();
                telrara.Buses.MessageBus.sendQuery(4097, "FileName", saveFileDialog.FileName);
                return;
            }
        }

        private void BtnEditTitlePageTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Unchecks the toggle that opened the actions popup before opening the title-page
            // template through the shell bus.
            btnTitlePageActions.IsChecked = false;
            string filename = Utils.GetTitlePageTemplateFilename();
            telrara.Buses.ShellBus.OpenFile(filename);
        }

        private void BtnRestoreDefaultTitlePageTemplate_Click(object sender, RoutedEventArgs e)
        {
            btnTitlePageActions.IsChecked = false;
            // Any answer but Yes leaves the template untouched.
            if (MessageBox.Show("Заменить текущий шаблон шаблоном по умолчанию?",
                                "Вернуть шаблон по умолчанию", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                Utils.RestoreDefaultTitlePageTemplate();
                MessageBox.Show("Установлен шаблон по умолчанию",
                                "Вернуть шаблон по умолчанию", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // A failed restore is reported with the exception message and a hint that the
                // template may be open in an editor.
                MessageBox.Show($"Не удалось заменить шаблон: {ex.Message}{Environment.NewLine}"
                                + "Если файл шаблона открыт в редакторе, закройте его и повторите попытку.",
                                "Вернуть шаблон по умолчанию", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Keeps the title-page toggle unchecked whenever its popup closes, however it was closed.
        /// </summary>
        private void PopupEditTitlePage_Closed(object sender, EventArgs e)
        {
            btnTitlePageActions.IsChecked = false;
        }

        private void BtnEditStylesheet_Click(object sender, RoutedEventArgs e)
        {
            btnReportActions.IsChecked = false;
            string filename = Utils.GetReportStylesheetFilename();
            telrara.Buses.ShellBus.OpenFile(filename);
        }

        private void BtnRestoreDefaultStylesheet_Click(object sender, RoutedEventArgs e)
        {
            btnReportActions.IsChecked = false;
            if (MessageBox.Show("Заменить текущий шаблон шаблоном по умолчанию?",
                                "Вернуть оформление по умолчанию", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                Utils.RestoreDefaultReportStylesheet();
                MessageBox.Show("Установлен шаблон по умолчанию",
                                "Вернуть оформление по умолчанию", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Не удалось заменить шаблон: {ex.Message}{Environment.NewLine}"
                                + "Если файл оформления открыт в редакторе, закройте его и повторите попытку.",
                                "Вернуть оформление по умолчанию", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void PopupReportActions_Closed(object sender, EventArgs e)
        {
            btnReportActions.IsChecked = false;
        }

        private void BtnPrintTitlePage_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the report export, but the query sent on success uses code 4098.
            configBusBuffer.Save();

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = "",
                FileName = "",
                DefaultExt = ".docx",
                Filter = "Word 2007-2013 documents|*.docx"
            };
            while (saveFileDialog.ShowDialog() == true)
            {
                string dir = new System.IO.FileInfo(saveFileDialog.FileName).DirectoryName;
                if (!Utils.HasFolderWritePermission(dir))
                {
                    MessageBox.Show($"У Вас нет доступа для создания файла в указанной директории{Environment.NewLine}{dir}.{Environment.NewLine}Выберите другую папку для сохранения.", "Нет доступа к папке", MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }
                DialogResult = true;
                Close();
                telrara.Buses.MessageBus.sendQuery(4098, "FileName", saveFileDialog.FileName);
                return;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Save is not called on this path.
            DialogResult = false;
            Close();
        }
    }
}
