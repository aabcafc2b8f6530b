/*
 * Builds a small calculated project through the object factory and produces reports from it.
 * CReportGenerator plus ConvertToDocx make the full report. ReportCreateExecutor on a
 * CQueryController answers the title page and per-object preview queries sent over MessageBus.
 * Project sets the global "Model" parameter, creates the shared static factory and keeps two of
 * its objects in static fields, so each test calls it first and Add works only after it. The title
 * page test restores the environment variables it redirects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using categories.BaseClasses;
using categories.Executors;
using categories.Info;
using categories.Executors.ReportGenerator;
using categories.Model;
using LaTeX;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using Xunit;

namespace Categories.Tests
{
    // Отчёт по проекту, построенному и рассчитанному в тесте
    public class ReportTests
    {
        /// <summary>
        /// Records captions only; the report test counts stages and checks the first caption.
        /// </summary>
        private sealed class Stages : IOperationProgress
        {
            public readonly List<string> Captions = new List<string>();
            public void BeginStage(string caption, int count) => Captions.Add(caption);
            public void Advance(int n = 1) { }
        }

        /// <summary>
        /// Set anew by each Project call, so Add uses the factory bound to the latest model.
        /// </summary>
        private static CObjectFactory _factory;
        /// <summary>
        /// The wood store room and the methane substance, kept for the preview test.
        /// </summary>
        private static IObject _store, _methane;

        /// <summary>
        /// values holds name and value pairs applied in order; each write must succeed, and the
        /// message names the class and the property.
        /// </summary>
        private static IObject Add(IObject parent, string className, params object[] values)
        {
            IObject obj = _factory.createObject(className);
            obj.setParent(parent);
            for (int i = 0; i < values.Length; i += 2) Assert.True(obj.setPropertyValue((string)values[i], values[i + 1]), className + "." + values[i]);
            return obj;
        }

        // Здание с помещениями (древесина — В1, метан — А) и наружная установка с метаном; расчёт — что
        // UpdateCalculationExecutor (4107) вызывает в своём окне прогресса: здания, затем наружные установки
        private static CCategoriesModel Project()
        {
            CCategoriesModel model = new CCategoriesModel();
            // The factory takes its model from this parameter, so the parameter is set before the
            // factory is created.
            ParameterBus.setParameter("Model", model);
            _factory = new CObjectFactory();
            _factory.initialize();
            // Top-level objects get a null parent.
            Add(null, "CProjectSettings");
            IObject substances = Add(null, "CSubstanceManager");
            IObject methane = _methane = Add(substances, "CSingleGas", "SubstanceName", "Метан", "H", 50.0, "Mmolar", 16.04, "Clow", 5.28, "Pmax", 706.0, "beta", 2.0);
            IObject wood = Add(substances, "CSolid", "SubstanceName", "Древесина", "H", 20.0, "psi", 0.015, "q", 12.0);
            IObject building = Add(null, "CBuilding", "Name", "Склад", "Square", 1000.0);
            IObject store = _store = Add(building, "CRoom", "Name", "Склад древесины", "Square", 80.0);
            // A placement sits inside a room and a loading inside a placement; the loading refers
            // to the substance object itself.
            Add(Add(store, "CPlacement", "Height", 2.0), "CSolidLoading", "SubstanceName", wood, "m", 5000.0);
            IObject gas = Add(building, "CRoom", "Name", "Газовая", "Square", 20.0, "Height", 3.0);
            Add(Add(gas, "CPlacement", "Square", 10.0, "Height", 1.0), "CGasLoading", "SubstanceName", methane, "V", 10.0, "P", 1000.0);
            // The outdoor installation is top level and uses the same methane as the gas room.
            IOutdoorInstallation outdoor = (IOutdoorInstallation)Add(null, "COutdoorInstallationGas", "SubstanceName", methane, "V", 10.0, "P", 1000.0);

            model.getFirstObject<ISubstanceManager>().ClearUsedPropertiesFlag();
            // The building calculation collects errors in this list, which must stay empty, and it
            // is given no way to cancel.
            List<Exception> exceptions = new List<Exception>();
            ((IBuilding)building).UpdateCategory(exceptions, CancellationToken.None);
            outdoor.UpdateCategory();
            outdoor.UpdateClassPUE();
            // The calculated flag is set by hand after the calls above.
            model.IsCalculated = true;
            Assert.Empty(exceptions);
            // Wood storage gives В1 and methane gives А, while the building as a whole comes out
            // В.
            Assert.Equal(new[] { TRoomCategory.rcV1, TRoomCategory.rcA }, new[] { store, gas }.Cast<IRoom>().Select(r => r.Category));
            Assert.Equal(TBuildingCategory.bcV, ((IBuilding)building).Category);
            return model;
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "categories-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string DocumentXml(string docx)
        {
            // Opens only the main document part of the package.
            using (ZipArchive archive = ZipFile.OpenRead(docx))
            using (StreamReader reader = new StreamReader(archive.GetEntry("word/document.xml").Open()))
                return reader.ReadToEnd();
        }

        // Что ReportCreateExecutor.CreateReport делает в окне прогресса: CReportGenerator пишет LaTeX, ConvertToDocx собирает DOCX
        [Fact]
        public void CalculatedProjectBecomesDocxReport()
        {
            CCategoriesModel model = Project();
            string dir = TempDir(), tex = Path.Combine(dir, "CategoriesReport.tex"), docx = Path.Combine(dir, "CategoriesReport.docx");
            Stages progress = new Stages();

            // Writes the LaTeX file that ConvertToDocx then reads; both share one progress
            // recorder, so their stages add up.
            new CReportGenerator(model).GenerateReport(tex, progress);
            Assert.True(CLatexExtentions.ConvertToDocx(tex, Path.Combine(dir, "Styles"), docx, progress));

            // четыре главных шага окна прогресса: подготовка отчёта и три стадии конвертера
            Assert.Equal(4, progress.Captions.Count);
            Assert.Equal(CReportGenerator.PreparationStageCaption, progress.Captions[0]);
            string xml = DocumentXml(docx);
            // The building name becomes its own chapter, and the outdoor installation gets a
            // chapter with a number after its kind.
            foreach (string chapter in new[] { "Введение", "Характеристики применяемых горючих веществ и материалов", "Склад",
                         "Наружная установка с горючим газом 1", "Рассчитанные категории помещений", "Приложения" })
                Assert.Matches("Heading1\" />(?:(?!</w:p>).)*>" + chapter + "<", xml);
            // Rooms are second-level headings under their building.
            Assert.Matches("Heading2\" />(?:(?!</w:p>).)*>Газовая<", xml);
            // сводная таблица: помещение и его категория в одной строке
            Assert.Matches("<w:tr>(?:(?!</w:tr>).)*>Склад древесины<(?:(?!</w:tr>).)*>В1<", xml);
            // A calculated project yields many tables, and the test requires more than ten.
            Assert.True(Regex.Matches(xml, "<w:tbl>").Count > 10);
            // формулы расчёта — Office Math: избыточное давление взрыва (дроби), плотность с индексом
            Assert.Contains("<m:oMathPara>", xml);
            Assert.Contains("<m:f>", xml);
            Assert.Contains("<m:sSub>", xml);
            // No raw \frac is left, so every fraction was turned into Office Math.
            Assert.DoesNotContain("\\frac", xml);
        }

        // Исполнитель отчётов на шине запросов, как его подключает CMainController
        private static CQueryController Executor()
        {
            // Registers only ReportCreateExecutor; the tests dispose the controller through using
            // blocks.
            CQueryController controller = new CQueryController();
            controller.initialize(new IExecutor[] { new ReportCreateExecutor() });
            return controller;
        }

        // «Печать титульного листа» в ReportSettingsDialog: настройки сохраняются (ConfigBusBuffer.Save), затем запрос 4098 с именем файла
        [Fact]
        public void TitlePageTakesTheReportAndProjectSettings()
        {
            // Sets up the model the title page draws on.
            Project();
            ConfigBusBuffer settings = new ConfigBusBuffer();
            settings.initialize();
            settings.Report.ReportOrganizationName = "ООО «Расчёт & Проект»";
            settings.Report.ReportAuthorName = "А.А. Иванов";
            settings.StoredInProject.FactoryName = "Лесопилка «Бор»";
            // Saved before the query is sent; the values then show up in the filled template.
            settings.Save();
            // The current values are kept so the finally block can restore them.
            string dir = TempDir(), temp = Environment.GetEnvironmentVariable("TMPDIR"), config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            FileNotFoundException ui;
            using (Executor())
                try
                {
                    // On Unix .NET builds its temp path from TMPDIR, so the filled template's temp
                    // file lands in dir.
                    Environment.SetEnvironmentVariable("TMPDIR", dir);
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir); // данные пользователя с нуля: шаблон титула — поставляемый
                    // The query fails once it needs a WPF assembly, and the exception carries that
                    // assembly's name.
                    ui = Assert.Throws<FileNotFoundException>(() => MessageBus.sendQuery((int)CategoriesQueryCode.CREATE_REPORT_TITLEPAGE, "FileName", Path.Combine(dir, "Титул.docx")));
                }
                finally { Environment.SetEnvironmentVariable("TMPDIR", temp); Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config); }

            // копия в файл пользователя (TryToCopyFile) предлагает повтор в окне WPF: заполненный шаблон — во временном файле
            Assert.StartsWith("PresentationFramework", ui.FileName);
            // Exactly one .tmp file is expected in dir, and it is the filled template.
            string xml = DocumentXml(Directory.GetFiles(dir, "*.tmp").Single());
            // & is escaped as &amp; inside the document XML.
            Assert.Contains("ООО «Расчёт &amp; Проект»", xml);
            Assert.Contains("А.А. Иванов", xml);
            Assert.Contains("Лесопилка «Бор»", xml);
            Assert.Contains(DateTime.Today.Year.ToString(), xml);
            Assert.Contains(">/Город/, " + DateTime.Today.Year + "</w:t>", xml); // строка города — поле «Город, год» без второго года
            // None of the placeholder tokens is left in the document.
            Assert.DoesNotMatch("ReportOrganizationName|ReportAuthorName|FactoryName|ReportCity", xml);
        }

        // Просмотр расчёта выбранного объекта: CObjectReportView шлёт 4099 с объектом и именами файлов и смотрит ResultCode
        [Fact]
        public void PreviewKeepsFormulasAndObjectLinks()
        {
            Project();
            string dir = TempDir();
            // Sends the preview query with the object and both file names, requires RESULT_SUCCESS
            // and returns the HTML text.
            string Preview(IObject obj)
            {
                string html = Path.Combine(dir, obj.getId() + ".html");
                CQuery query = new CQuery((int)CategoriesQueryCode.CREATE_REPORT_PREVIEW);
                query.setParameter("ReportingObject", obj);
                query.setParameter("LatexFileName", Path.Combine(dir, obj.getId() + ".tex"));
                query.setParameter("HtmlFileName", html);
                MessageBus.sendQuery(query);
                Assert.Equal(ResultCode.RESULT_SUCCESS, query.ResultCode);
                return File.ReadAllText(html);
            }

            using (Executor())
            {
                string room = Preview(_store);
                // The room preview shows the symbol g as MathJax inline math in a table header and
                // explains it below the formula.
                Assert.Contains("<th>\\(g\\)</th>", room);
                Assert.Contains("где: \\(g\\) – удельная пожарная нагрузка", room);
                // метан обращается в помещении и в наружной установке: ссылки app://object/ на них ловит CategoriesBrowserRequestHandler
                string substance = Preview(_methane);
                // Exactly two object links, one for each place where methane is used.
                Assert.Equal(2, Regex.Matches(substance, "<a href=\"app://object/[^\"]+\">").Count);
                // здание с помещением без участков: категория помещения не определена, его площадь в таблице здания — в м²
                IObject shed = Add(null, "CBuilding", "Name", "Навес", "Square", 100.0);
                // This room has no placement, so its category stays undetermined.
                Add(shed, "CRoom", "Name", "Кладовая", "Square", 15.0);
                ((IBuilding)shed).UpdateCategory(new List<Exception>(), CancellationToken.None);
                string building = Preview(shed);
                // 15 m² is written with a non-breaking space and a superscript two as HTML
                // character references.
                Assert.Contains("<td>Кладовая</td><td>15&#160;м&#178;</td>", building);
            }
        }
    }
}
