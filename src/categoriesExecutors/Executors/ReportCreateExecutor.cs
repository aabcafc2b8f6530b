/*
 * Handles four report queries registered in initialize (full report, title page, HTML preview and
 * the report settings dialog), dispatching them by operation code in execute. The full report is
 * written as LaTeX to the temp folder by CReportGenerator, converted to docx inside a progress
 * dialog, then copied to the requested file and offered for opening. The title page is made by
 * putting escaped settings into the document XML of a copy of a docx template. The flags
 * _isInProcess and _isCanceled are shared by CreateReport, the cancel-message handler and the
 * exception handler, so a cancel or an error during generation skips the copy and the finish
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Text;
using categories.Info;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Executors.ReportGenerator;
using categories.Model;
using categories.Properties;
using System.Windows;
using telrara.Controls.Dialogs;
using System.IO.Packaging;
using telrara.Helpers;
using LaTeX;

namespace categories.Executors
{
    /// <summary>
    /// Создание и сохранение в doc-файл расчетного обоснования
    /// и отчета о проведении расчета категории
    /// </summary>
    public class ReportCreateExecutor : CExecutor
    {
        /// <summary>
        /// Во время будет создаваться отчет
        /// </summary>
        private bool _isInProcess;

        /// <summary>
        /// Формирование отчета было отменено
        /// </summary>
        private bool _isCanceled;

        /// <summary>
        /// Исполнитель для формирования отчетов
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int) CategoriesQueryCode.CREATE_REPORT);
            addOperationCode((int) CategoriesQueryCode.CREATE_REPORT_TITLEPAGE);
            addOperationCode((int)CategoriesQueryCode.CREATE_REPORT_PREVIEW);
            addOperationCode((int) CategoriesQueryCode.SHOW_REPORT_SETTINGS_DIALOG);
            // The cancel message can arrive at any time; the handler ignores it unless a report is
            // currently being generated.
            MessageBus.subscribeToMessage((int) MessageCode.CANCEL_CURRENT_OPERATION, OnCancelCurrentOperation);
        }

        /// <summary>
        /// Отменяет формирование отчета
        /// </summary>
        /// <param name="arg">Аргумент сообщения</param>
        private void OnCancelCurrentOperation(object arg)
        {
            // Outside report generation there is nothing to cancel, so the flag is left unchanged
            // and the progress dialog is not touched.
            if (_isInProcess == false) return;
            // The flag is set and the current progress action is stopped on the main thread, and
            // the caller waits until both are done.
            ThreadHelper.RunInMainThreadWait(() =>
            {
                _isCanceled = true;
                CategoriesProgressDialog.KillCurrentAction();
            });
        }

        /// <summary>
        /// Обработчик ошибок. Отменяет формирование отчета.
        /// </summary>
        /// <param name="e">Ошибка</param>
        private void ExceptionHandler(Exception e)
        {
            // Called while _isInProcess is still true, so this sets _isCanceled and CreateReport
            // later returns before copying the file. A cancellation exception ends silently; any
            // other error is shown with its stack trace.
            OnCancelCurrentOperation(null);
            if (e is OperationCanceledException) return;
            ErrorMessageDialog.ShowErrorMessageWithStackTrace(e, telrara.Properties.Resources.ReportCreationError);
        }

        /// <summary>
        /// Обрабатывает запросы на создание отчетов
        /// </summary>
        public override void execute(IQuery query)
        {
            if (query == null) return;

            // Operation codes not listed here are ignored.
            switch (query.OperationCode)
            {
                // Создание отчета
                case (int) CategoriesQueryCode.CREATE_REPORT:
                    {
                        CreateReport(query);
                        break;
                    }
                // Создание титульного листа
                case (int) CategoriesQueryCode.CREATE_REPORT_TITLEPAGE:
                    {
                        CreateReportTitlePage(query);
                        break;
                    }
                case (int) CategoriesQueryCode.CREATE_REPORT_PREVIEW:
                    {
                        CreateReportPreview(query);
                        break;
                    }
                // Окно создания настроек отчета
                case (int) CategoriesQueryCode.SHOW_REPORT_SETTINGS_DIALOG:
                    {
                        ShowReportSettingsDialog(query);
                        break;
                    }
            }
        }

        private void ShowReportSettingsDialog(IQuery query)
        {
            // The dialog receives whether the model has already been calculated.
            var dialog = new ReportSettingsDialog((_model as CCategoriesModel).IsCalculated);
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Result is set only when the dialog returns true; on cancel or close the
                // parameter is left as it was.
                query.setParameter("Result", true);
            }
        }

        /// <summary>
        /// Создаёт отчет, проверяя ограничения демо-версии, и сохраняет его в указанный файл
        /// </summary>
        /// <param name="query"></param>
        private void CreateReport(IQuery query)
        {
            var buildings = _model.getObjectsCast<IBuilding>();
            if (buildings.Any())
            {
                // Checks in order: at most one building, at most five rooms in it, at most one
                // outdoor installation. The first failing check shows its message and stops the
                // report.
                if (buildings.Count > 1)
                {
                    MessageBox.Show(categories.Properties.Resources.DemoLimitations_buildings,
                        telrara.Properties.Resources.DemoVersion, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                // Skip(5).Any() is true only from the sixth room on, so five rooms pass and six
                // rooms are refused. Rooms are counted in the single building only, because more
                // than one building has already been refused.
                if (buildings[0].GetAllChildsCast<IRoom>().Skip(5).Any())
                {
                    MessageBox.Show(categories.Properties.Resources.DemoLimitations_rooms,
                        telrara.Properties.Resources.DemoVersion, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
            }
            if (_model.getObjectsCast<IOutdoorInstallation>().Skip(1).Any())
            {
                MessageBox.Show(categories.Properties.Resources.DemoLimitations_outdoors,
                    telrara.Properties.Resources.DemoVersion, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // Without a FileName parameter the target is an empty string.
            string fileName = query.getParameter("FileName", string.Empty);

            // Both intermediate files have fixed names in the temp folder, so each run overwrites
            // the files of the previous one.
            string latexFileName = Path.GetTempPath() + "CategoriesReport.tex";
            var tmpFileName = Path.GetTempPath() + "CategoriesReport.docx";

            // Запоминаем и сбрасываем выделенный объект
            var selectedObject = _model.Cursor.Object;
            // The selection is cleared for the length of generation and put back after the
            // progress dialog, before the cancel check, so it is restored even when the report is
            // cancelled.
            _model.Cursor.Object = null;

            _isInProcess = true;
            // The flag is reset here so that a cancel from an earlier run does not stop this one.
            _isCanceled = false;

            Action<Exception> ExceptionHandlerAction = ExceptionHandler;

            // The progress bar has four main steps; the callback advances it through the progress
            // object and once more after the conversion.
            CategoriesProgressDialog.StartProgress("FireCategories", categories.Properties.Resources.ReportCreateProgress, 4, true, true, _model, () =>
            {
                try
                {
                    // Отображение хода выполнения в окне прогресса
                    DialogOperationProgress progress = new DialogOperationProgress(
                        CategoriesProgressDialog.StartSubProgress,
                        CategoriesProgressDialog.IncSubProgress,
                        () => { CategoriesProgressDialog.IncProgress(1); }
                    );

                    // Формирование файла LaTeX
                    CReportGenerator reportGenerator = new CReportGenerator(_model);
                    reportGenerator.GenerateReport(latexFileName, progress);

                    // Преобразование в docx-файл
                    string stylesFolder = AppPaths.UserDataFolder(new[] { "Styles" });
                    // A false result from the conversion is treated like a cancel, so no file is
                    // copied and no finish message is sent.
                    _isCanceled = !CLatexExtentions.ConvertToDocx(latexFileName, stylesFolder, tmpFileName, progress);
                    CategoriesProgressDialog.IncProgress(1);
                }
                catch (Exception e)
                {
                    // Errors do not leave the callback; the handler turns them into a cancel, as
                    // described at ExceptionHandler.
                    ExceptionHandlerAction.DynamicInvoke(e);
                }
            });

            _isInProcess = false;
            // Восстанавливаем выделенный объект
            _model.Cursor.Object = selectedObject;

            // Если создание отчета было отменено - заканчиваем
            if (_isCanceled) return;

            // The temp docx is copied over the target; if the user gives up retrying, the finish
            // message and the open offer are skipped.
            if (!TryToCopyFile(tmpFileName, fileName)) return;

            MessageBus.sendMessage((int)CategoriesMessageCode.REPORT_CREATION_FINISHED, null);
            TryToOpenFileQueryDialog(telrara.Properties.Resources.OpenReportQuery, fileName);
        }

        /// <summary>
        /// Создаёт документ docx с титульным листом по образцу
        /// </summary>
        /// <param name="query"></param>
        private void CreateReportTitlePage(IQuery query)
        {
            // Файл титульного листа
            string fileName = query.getParameter("FileName", string.Empty);
            // The template is copied to a temp file so that the replacements never change the
            // template itself.
            string titlePageFilename = Utils.GetTitlePageTemplateFilename();
            var tempFileName = TempFilesBus.GetTempFileName();
            File.Copy(titlePageFilename, tempFileName, true);

            string document;
            // word/document.xml is the part of a docx package that holds the body text, where the
            // placeholder words are found.
            Uri uri = new Uri("/word/document.xml", UriKind.Relative);

            // Чтение содержимого документа
            using (ZipPackage package = (ZipPackage)Package.Open(tempFileName))
            {
                using (Stream stream = package.GetPart(uri).GetStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        document = reader.ReadToEnd();
                    }
                    stream.Close();
                }
            }

            // Подстановка значений из настроек отчета и проекта
            string Escape(string value) => SecurityElement.Escape(value);
            var configuration = new ConfigBusBuffer();
            // Every occurrence of each placeholder word in the XML is replaced. Organization,
            // approver, author and city come from the report settings; factory and coordinator
            // values come from the project; Year is the current year with four digits.
            document = document
                .Replace("ReportOrganizationName", Escape(configuration.Report.ReportOrganizationName))
                .Replace("ReportApprovePost", Escape(configuration.Report.ReportApprovePost))
                .Replace("ReportApproveName", Escape(configuration.Report.ReportApproveName))
                .Replace("Year", string.Format("{0:yyyy}", DateTime.Today))
                .Replace("FactoryName", Escape(configuration.StoredInProject.FactoryName))
                .Replace("FactoryAddress", Escape(configuration.StoredInProject.FactoryAddress))
                .Replace("ReportCoordinatorPost", Escape(configuration.StoredInProject.ReportCoordinatorPost))
                .Replace("ReportCoordinatorName", Escape(configuration.StoredInProject.ReportCoordinatorName))
                .Replace("ReportAuthorPost", Escape(configuration.Report.ReportAuthorPost))
                .Replace("ReportAuthorName", Escape(configuration.Report.ReportAuthorName))
                .Replace("ReportCity", Escape(configuration.Report.ReportCity));

            // Запись измененного документа
            using (ZipPackage package = (ZipPackage)Package.Open(tempFileName, FileMode.Open, FileAccess.ReadWrite))
            {
                using (Stream stream = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Write))
                {
                    byte[] constructed = Encoding.UTF8.GetBytes(document);
                    // The part is set to the UTF-8 byte length of the new text, which matches what
                    // the StreamWriter writes. Without this, a shorter document would leave old
                    // bytes at the end of the part.
                    stream.SetLength(constructed.Length);
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(document);
                    }
                    stream.Close();
                }
            }

            if (!TryToCopyFile(tempFileName, fileName)) return;

            TryToOpenFileQueryDialog(telrara.Properties.Resources.OpenTitlePageQuery, fileName);
        }

        /// <summary>
        /// Копирует файл с заменой; при ошибке предлагает повторить попытку
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        private bool TryToCopyFile(string source, string destination)
        {
            // Retries until the copy succeeds (true) or the user answers anything but Yes (false).
            while (true)
            {
                try
                {
                    File.Copy(source, destination, true);
                    return true;
                }
                catch (SystemException)
                {
                    // SystemException covers both IO and access errors, for example when the
                    // target is open in another program.
                    if (MessageBox.Show("Не удаётся заменить файл " + destination + "." + Environment.NewLine +
                            "Если файл открыт, закройте его и повторите попытку." + Environment.NewLine + "Повторить попытку?",
                            "Ошибка записи файла", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Спрашивает: "Открыть ли" документ, и если утвердительно, открывает его.
        /// </summary>
        /// <param name="messageBoxText"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private bool TryToOpenFileQueryDialog(string messageBoxText, string filename)
        {
            // Returns false when the user declines to open the file or declines a retry, and true
            // once ShellBus.OpenFile returns without an error.
            if (MessageBox.Show(messageBoxText, telrara.Properties.Resources.Report, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                while (true)
                {

                    try
                    {
                        telrara.Buses.ShellBus.OpenFile(filename);
                        return true;
                    }
                    catch (Exception exception)
                    {
                        if (MessageBox.Show($"Ошибка при открытии файла: {exception.Message}{Environment.NewLine}Повторить попытку?",
                                telrara.Properties.Resources.Error, MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                        continue;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Формирует html-превью отчета для объекта
        /// </summary>
        /// <param name="query"></param>
        private void CreateReportPreview(IQuery query)
        {
            IReportingObject reportingObject =
                query.getParameter<IReportingObject>("ReportingObject");

            // LatexFileName and HtmlFileName are read as strings from the query; the LaTeX source
            // for conversion is the path returned by GenerateReportPreview.
            string latexFilename = query.getParameter<string>("LatexFileName"); // Временный файл LaTeX
            string htmlFilename = query.getParameter<string>("HtmlFileName");   // Конечный HTML файл

            // Формируем файл LaTeX
            string srcLatexFilename = CReportGenerator.GenerateReportPreview(reportingObject);
            string stylesFolder = AppPaths.UserDataFolder(new[] { "Styles" });

            // Если генерация была неудачной - заканчиваем
            if (string.IsNullOrWhiteSpace(srcLatexFilename) || !CLatexExtentions.ConvertToHtml(srcLatexFilename, stylesFolder, htmlFilename))
            {
                query.ResultCode = ResultCode.RESULT_FAILURE;
                return;
            }

            // The file named by LatexFileName is removed if present; any deletion error is
            // ignored, so the result remains a success.
            try
            {
                if (File.Exists(latexFilename))
                    File.Delete(latexFilename);
            }
            catch (Exception)
            { }

            query.ResultCode = ResultCode.RESULT_SUCCESS;
        }
    }
}
