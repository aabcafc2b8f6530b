/*
 * Turns the model's buildings, rooms, placements, loadings and outdoor installations into one
 * LaTeX document and writes its text to a file. GenerateReport creates a CLatexDocument that hands
 * out its StringBuilder, and then emits chapters in a fixed order. Some chapters go through the
 * document object and others through static StringBuilder helpers such as AddRoomSection,
 * AddLoadingInfo and the pipeline tables. Progress is tracked in the shared _stage field. Its
 * total comes from GetReportProgressStepsCount, and it is advanced both here and inside
 * AddRoomSection. The document is disposed before the builder's text is read and saved, and the
 * progress stage is finished in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using telrara;
using telrara.Common;
using telrara.Objects;
using telrara.Objects.Properties;
using telrara.Buses;

using categories.BaseClasses;
using categories.Objects;
using categories.Objects.AdditionalCalculation;

using LaTeX;

namespace categories.Executors.ReportGenerator
{
    /// <summary>
    /// Report builder bound to one model; GenerateReport is the entry point, and the remaining
    /// public members serve single-room sections, progress sizing and previews.
    /// </summary>
    public class CReportGenerator
    {

        /// <summary>
        /// Every object that appears in the report is queried from this model when the report is
        /// generated.
        /// </summary>
        private readonly telrara.Model.IModel _model;

        /// <summary>
        /// Caption shown for the progress stage that GenerateReport opens.
        /// </summary>
        public const string PreparationStageCaption = "Подготовка отчёта";

        /// <summary>
        /// Counts the four fixed Advance calls in GenerateReport that are not tied to any object:
        /// after the introduction, after the substance and composite-loading chapters, after the
        /// sources list and after the appendices.
        /// </summary>
        private const int ADDED_CHAPTERS_COUNT = 4;

        public CReportGenerator(telrara.Model.IModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Total is all buildings and outdoor installations, plus their reporting descendants, plus
        /// the four fixed steps; for example two buildings, one outdoor installation and five
        /// counted descendants give 2+1+5+4 = 12.
        /// </summary>
        public int GetReportProgressStepsCount()
        {
            // Buildings and outdoor installations are counted here whether or not they are
            // enabled, while the chapter loops below skip disabled ones.
            var buildings = _model.getObjectsCast<IBuilding>().Cast<IObject>().Concat(_model.getObjectsCast<IOutdoorInstallation>());
            return buildings.Concat(
                buildings.SelectMany(x => x.GetAllChildsCast<IReportingObject>())
                .Where(o =>
                {
                    // Deactivatable descendants count only while enabled; any other reporting
                    // descendant always counts.
                    if (o is IDeactivatableObject)
                    {
                        var obj = o as IDeactivatableObject;
                        return obj != null && obj.IsEnabled;
                    }
                    else
                        return true;
                })).Count() + ADDED_CHAPTERS_COUNT;
        }

        /// <summary>
        /// Reassigned at the start of every GenerateReport call and handed to AddRoomSection, so
        /// both advance the same stage.
        /// </summary>
        private  StageProgress _stage;

        public void GenerateReport(string fileName, IOperationProgress? progress = null)
        {
            // The stage is sized before any output is produced, using the same object queries that
            // drive the chapters below.
            _stage = new StageProgress(progress, PreparationStageCaption, GetReportProgressStepsCount());

            // Report options are read from this buffer after initialize; every optional chapter,
            // column and code block below depends on its Report flags.
            var settingsBus = new ConfigBusBuffer();
            settingsBus.initialize();

            // The builder returned through out receives everything: the static helpers append to
            // it directly, and its text is what ends up in fileName.
            var latex = new CLatexDocument(out var sb);


            // A blank project name falls back to a fixed title; otherwise only the file name
            // without extension is used, so a path ending in "Plant.fc" gives "Plant".
            var name = ParameterBus.getParameter<string>("ProjectName", string.Empty);
            if (string.IsNullOrWhiteSpace(name))
                name = "FireCategories";
            else
                name = Path.GetFileNameWithoutExtension(name);

            // The name is escaped for LaTeX, and the doubled backslash in the C# string becomes a
            // LaTeX line break inside the title.
            latex.AppendLine("\\title{" + name.ToLatexValidString() + " \\\\Определение категорий помещений, " +
                        "зданий и наружных установок по взрывопожарной и пожарной опасности}");

            latex.AppendLine(@"\author{" + telrara.Buses.ParameterBus.getParameter<string>("ProgramName", string.Empty) + "}");



            latex.AppendLine(@"\maketitle");
            latex.AppendLine(@"\tableofcontents");
            latex.AddParagraph(" ");



            // The base introduction is always written; each optional introduction follows in a
            // fixed order only when its report flag is set.
            using (latex.NewChapter("Введение"))
            {
                latex.AppendLine(Executors.Properties.Resources.Intro);
                if (settingsBus.Report.IsIncludeRoomsAndBuildingsIntro)
                    latex.AppendLine(Executors.Properties.Resources.RoomsAndBuildingsIntro);
                if (settingsBus.Report.IsIncludeRoomsCategoriesIntro)
                    latex.AppendLine(Executors.Properties.Resources.RoomsCategoriesIntro);
                if (settingsBus.Report.IsIncludeBuildingsCategoriesIntro)
                    latex.AppendLine(Executors.Properties.Resources.BuildingsCategoriesIntro);
                if (settingsBus.Report.IsIncludeOutdoorsCategoriesIntro)
                    latex.AppendLine(Executors.Properties.Resources.OutdoorsCategoriesIntro);
                if (settingsBus.Report.IsIncludeClassesPUEIntro)
                    latex.AppendLine(Executors.Properties.Resources.ClassesPUEIntro);
                if (settingsBus.Report.IsIncludeClassesFZIntro)
                    latex.AppendLine(Executors.Properties.Resources.ClassesFZIntro);
            }
            // First of the four fixed progress steps counted by ADDED_CHAPTERS_COUNT.
            _stage.Advance();

            if (settingsBus.Report.IsIncludeObjectCommonInformation)
            {
                // Placeholder text that the user is expected to replace with real information
                // about the object.
                using (latex.NewChapter("Общие сведения"))
                {
                    latex.AddParagraph("(пользователь приводит общие данные об объекте расчёта. " +
                        "Описывает общие сведения, расположение, назначение, и другую необходимую информацию)");
                }
            }



            // Both chapters are written straight into the shared builder rather than inside a
            // using block, and together they account for the single step advanced just below.
            AddSubstancesChapter(sb);
            AddCompositeLoadingsChapter(sb);


            _stage.Advance();

            // Deferred query: the building chapters, the summary tables and the dust check each
            // enumerate it again, re-running the sorted lookup and the IsEnabled filter every
            // time.
            var buildings = _model.getObjectsCastSorted<IBuilding>().Where(b => b.IsEnabled);

            foreach (var building in buildings)
            {
                using (latex.NewChapter(building.Name.ToLatexValidString()))
                {
                    if (!string.IsNullOrWhiteSpace(building.Description))
                        latex.AppendLine(building.Description.ToLatexValidString());

                    // The summed area is printed only for buildings whose own category is
                    // calculated, which is the same condition used for the building summary table.
                    if (building.IsNeedCalculateCategory)
                        latex.AddParagraph("Суммированная площадь всех помещений здания: " +
                            building.getProperty("Square").ToFormattedString() + ".");

                    // Each pair holds a room as key and a block-name prefix as value; the prefix
                    // is placed in front of the room name in the section heading and in the
                    // summary table.
                    foreach (var rBlock in building.GetEnabledRoomsAndBlockNames())
                    {
                        var room = rBlock.Key;
                        // The room section advances the shared stage itself, once per loading,
                        // once per placement and once per room.
                        AddRoomSection(sb, rBlock.Value, room,
                            settingsBus.Report.IsIncludeClassesPUEResults,
                            settingsBus.Report.IsIncludeClassesFZResults,
                            settingsBus.Report.IsIncludeRoomLoadingCharts,
                            _stage,
                            settingsBus.Report.IsIncludeLskCalculation);
                    }

                    // The building category code follows all of its room sections, so it comes
                    // after the rooms in the chapter.
                    latex.AppendLine(building.LatexCode_Category);

                    if (settingsBus.Report.IsIncludeBuildingPieCharts)
                        latex.AppendLine(building.LatexCode_Charts);

                    // One step per building, matching the building itself being counted in
                    // GetReportProgressStepsCount.
                    _stage.Advance();

                }
            }

            // Also deferred, so the summary table and the dust check enumerate it again in the
            // same comparer order.
            var outdoors = _model.getObjectsCast<IOutdoorInstallation>().Where(o => o.IsEnabled).OrderBy(x => x, CategoriesObjectComparer.GetInstance());

            foreach (var outdoor in outdoors)
            {
                using (latex.NewChapter(outdoor.Name.ToLatexValidString()))
                {
                    AddOutdoorInfo(sb, outdoor);

                    // An installation with no substance gets only its properties; with a
                    // substance, the PUE flag chooses between the full LatexCode under its own
                    // section and the category code alone.
                    if (outdoor.Substance != null)
                    {
                        if (settingsBus.Report.IsIncludeClassesPUEResults)
                        {
                            latex.NewSection("Определение категории наружной установки");
                            latex.AppendLine(outdoor.LatexCode);
                        }
                        else
                            latex.AppendLine(outdoor.LatexCode_Category);
                    }

                    _stage.Advance();
                }
            }

            if (buildings.Any())
            {
                // One table per enabled building listing its enabled rooms, with the same
                // block-name prefixes as in the room sections.
                using (latex.NewChapter("Рассчитанные категории помещений"))
                {
                    foreach (var b in buildings)
                    {
                        latex.AddParagraph(@"\textbf{" + b.Name.ToLatexValidString() + "}");

                        // Four base columns plus one for PUE and one for FZ when enabled, each
                        // 1/colcount wide; with both flags on there are 6 columns of 1/6 each.
                        int colcount = 4;
                        var head_s = new List<string>() { "Помещение", @"Площадь,\par м²", @"Имеется\par АУПТ", "Категория" };

                        if (settingsBus.Report.IsIncludeClassesPUEResults)
                        {
                            colcount += 1;
                            head_s.Add(@"Класс зоны\par по ПУЭ");
                        }

                        if (settingsBus.Report.IsIncludeClassesFZResults)
                        {
                            colcount += 1;
                            head_s.Add(@"Класс зоны\par по ФЗ-123 (СП~423)");
                        }

                        using (var table = latex.NewTable("", Enumerable.Repeat<double>(1.0 / colcount, colcount).ToArray()))
                        {
                            table.AddRow(head_s);

                            foreach (var rBlock in b.GetEnabledRoomsAndBlockNames())
                            {
                                var room = rBlock.Key;
                                // Cells must follow the header order; area uses "0.#", so 12.34
                                // prints as "12.3", and an unavailable category prints as "---".
                                var cells = new List<string>()
                                {
                                    rBlock.Value + room.Name.ToLatexValidString(),
                                    String.Format("{0:0.#}", room.Square),
                                    room.HaveAutomaticSystem ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No,
                                    room.Category == TRoomCategory.rcUnavailable ? "---" : room.Category.ToLocalizedString()
                                };

                                if (settingsBus.Report.IsIncludeClassesPUEResults)
                                    cells.Add(room.ClassPUE == TClassPUE.cpNone ? "---" : room.ClassPUE.ToLocalizedString());
                                if (settingsBus.Report.IsIncludeClassesFZResults)
                                    cells.Add(room.ClassFZ == TClassFZ.czNone ? "---" : room.ClassFZ.ToLocalizedString());

                                table.AddRow(cells);
                            }
                        }

                    }
                }

                // Only buildings whose category is calculated appear, so this chapter is skipped
                // entirely when none of them has it.
                var buildings_with_need_calculate = buildings.Where(b => b.IsNeedCalculateCategory);
                if (buildings_with_need_calculate.Any())
                {
                    using (latex.NewChapter("Рассчитанные категории зданий"))
                    {
                        // Fixed widths 0.6, 0.2 and 0.2 add up to the full table width.
                        using (var table = latex.NewTable("", 0.6, 0.2, 0.2))
                        {
                            table.AddRow("Здание", "Площадь, м²", "Категория");
                            foreach (var b in buildings_with_need_calculate)
                                table.AddRow(b.Name.ToLatexValidString(), String.Format("{0:0.#}", b.Square), b.Category.ToLocalizedString());
                        }
                    }
                }
            }

            if (outdoors.Any())
            {
                using (latex.NewChapter("Рассчитанные категории наружных установок"))
                {
                    // Outdoor installations have no FZ column; only the PUE column is optional
                    // here.
                    int colcount = 2;
                    var head_s = new List<string>() { "Наружная установка", "Категория" };

                    if (settingsBus.Report.IsIncludeClassesPUEResults)
                    {
                        colcount += 1;
                        head_s.Add(@"Класс зоны\par по ПУЭ");
                    }

                    using (var table = latex.NewTable("", Enumerable.Repeat<double>(1.0 / colcount, colcount).ToArray()))
                    {
                        table.AddRow(head_s);

                        foreach (var o in outdoors)
                        {
                            var cells = new List<string>() { o.Name.ToLatexValidString(), o.Category.ToLocalizedString() };
                            if (settingsBus.Report.IsIncludeClassesPUEResults)
                                cells.Add(o.ClassPUE == TClassPUE.cpNone ? "---" : o.ClassPUE.ToLocalizedString());
                            table.AddRow(cells);
                        }
                    }
                }
            }

            using (latex.NewChapter("Перечень исходных данных и используемых источников информации"))
            {
                // The pre-increment numbers the first source 1, and optional entries shift every
                // later number, so the list stays contiguous.
                int source_number = 0;

                // Rooms are taken from the whole model and filtered only by their own IsEnabled,
                // not by the state of their building.
                var rooms = _model.getObjectsCast<IRoom>().Where(r => r.IsEnabled);

                latex.AddParagraph($@"{++source_number}.~Федеральный закон от 22.07.2008 №~123-ФЗ «Технический регламент о требованиях " +
                    $@"пожарной безопасности» (в ред. от~25.12.2023).");
                latex.AddParagraph($@"{++source_number}.~ГОСТ~12.1.004-91. Пожарная безопасность. Общие требования " +
                    $@"(с~изм.~№~1 от~01.10.1993).");
                latex.AddParagraph($@"{++source_number}.~ГОСТ~12.1.044-2018. Пожаровзрывоопасность веществ и материалов. " +
                    $@"Номенклатура показателей и методы их определения (в ред. от~13.08.2024).");
                latex.AddParagraph($@"{++source_number}.~СП~12.13130.2009. Определение категорий помещений, зданий и " +
                    $@"наружных установок по взрывопожарной и пожарной опасности (с изм., " +
                    $@"утв. приказом МЧС России от 9~декабря 2010~г. №~643).");
                // Each of these three optional sources appears only when at least one enabled room
                // has the matching room feature.
                if (rooms.Any(r => r.RoomFeature.IsVentilationRoom()))
                    latex.AddParagraph($@"{++source_number}.~СП~7.13130.2013. Отопление, вентиляция и кондиционирование. Требования пожарной" +
                        $@" безопасности (с~изм. №~3, утв.~Приказом МЧС~России от~27.03.2025 №~251.");
                if (rooms.Any(r => r.RoomFeature == RoomFeature.CarService))
                    latex.AddParagraph($@"{++source_number}.~СП~364.1311500.2018. Здания и сооружения для обслуживания автомобилей. " +
                        $@"Требования пожарной безопасности (в ред. от~24.05.2023).");
                if (rooms.Any(r => r.RoomFeature == RoomFeature.CarParking))
                    latex.AddParagraph($@"{++source_number}.~СП~551.1311500.2026. Системы противопожарной защиты. Стоянки автомобилей. " +
                        $@"Требования пожарной безопасности.");
                // The reference is added only when some building or outdoor installation uses the
                // diagram option for its dust parameter.
                if (IsHaveDustRoCalculation(buildings) || IsHaveDustRoCalculation(outdoors))
                    latex.AddParagraph($@"{++source_number}.~Пейсахов~И.Л. Атлас диаграмм и номограмм по газопылевой технике. " +
                        $@"Металлургиздат, 1965.");
                latex.AddParagraph($@"{++source_number}.~Правила устройства электроустановок (ПУЭ). Шестое издание " +
                    $@"(утв. Главтехуправлением, Госэнергонадзором Минэнерго СССР 05.10.1979, ред. от~20.06.2003).");
                latex.AddParagraph($@"{++source_number}.~СП~423.1325800.2018. Свод правил. Электроустановки низковольтные зданий и" +
                    $@" сооружений. Правила проектирования во взрывоопасных зонах " +
                    $@"(утв. и введен в действие Приказом Минстроя России от~24.12.2018 N~845/пр) (ред. от~07.12.2021).");
                latex.AddParagraph($@"{++source_number}.~Пожаровзрывоопасность веществ и материалов и средства их тушения. " +
                    $@"Справ.~изд.: в~2~книгах / А.Н.~Баратов, А.Я.~Корольченко, Г.Н.~Кравчук и др. − М.: Химия, 1990. " +
                    $@"– ISBN~5-7245-0408-1.");
                latex.AddParagraph($@"{++source_number}.~Пожаровзрывоопасность веществ и материалов и средства их тушения. " +
                    $@"Справочник: в~2-х~ч. – 2-е изд., перераб. и~доп. / А.Я.~Корольченко, Д.А.~Корольченко. − М.: " +
                    $@"Ассоциация «Пожнаука», 2004. − ISBN~5-901283-02-3.");
                latex.AddParagraph($@"{++source_number}.~Пособие по применению СП~12.13130.2009 «Определение категорий " +
                    $@"помещений, зданий и наружных установок по взрывопожарной и пожарной опасности» / И.М.~Смолин, " +
                    $@"Н.Л.~Полетаев, Д.М.~Гордиенко, Ю.Н.~Шебеко, Е.В.~Смирнов. М.: ВНИИПО, 2014. – 147~с.");
                latex.AddParagraph($@"{++source_number}.~Земский~Г.Т., Зуйков~А.В. Категорирование помещений с наличием летучих " +
                    $@"жидкостей // Пожарная безопасность. – 2013. – №~1. – С.~39-45.");
                latex.AddParagraph($@"{++source_number}.~Земский~Г.Т. Физико-химические и огнеопасные свойства органических химических " +
                    $@"соединений: справ.: в~2~кн. – М., 2009.");
                latex.AddParagraph($@"{++source_number}.~Земский~Г.Т. Огнеопасные свойства неорганических и органических материалов: " +
                    $@"справ. – М.: ВНИИПО, 2016.");
                latex.AddParagraph($@"{++source_number}.~Кошмаров~Ю.А. Прогнозирование опасных факторов пожара в помещении: " +
                    $@"Учебное пособие. – М.: Академия ГПС МВД России, 2000. – 118~с.");
                latex.AddParagraph($@"{++source_number}.~Методика определения расчетных величин пожарного риска в зданиях, сооружениях " +
                    $@"и пожарных отсеках различных классов функциональной пожарной опасности (утв.~приказом МЧС России от~14.11.2022~г. №~1140).");

                // The same conditions as the LSK block in AddRoomSection (flag, CRoom with
                // IsSLskCalculated, category A or B) decide whether this reference is listed.
                if (settingsBus.Report.IsIncludeLskCalculation)
                {
                    if (rooms.Any(r => r is CRoom rm && rm.IsSLskCalculated && (rm.Category == TRoomCategory.rcA || rm.Category == TRoomCategory.rcB)))
                    {
                        latex.AddParagraph($@"{++source_number}.~Расчет параметров легкосбрасываемых конструкций для взрывопожароопасных" +
                            $@" помещений промышленных объектов: рекомендации / Д.~М.~Гордиенко, А.~Ю.~Лагозин, А.~В.~Мордвинова, " +
                            $@"В.~П.~Некрасов, А.~Н.~Сычев. – ФГБУ ВНИИПО МЧС~России. – Москва: ВНИИПО, 2015. – 48~с.");
                    }
                }
            }

            // Third fixed step, after the sources chapter.
            _stage.Advance();



            if (settingsBus.Report.IsIncludeCertificates)
            {
                using (latex.NewChapter("Приложения"))
                {
                    latex.AddParagraph("");
                    // The embedded image bytes are written to a temporary file so that the figure
                    // can refer to a path on disk.
                    var localfname = TempFilesBus.GetTempFileName("FireCatCert.jpg");
                    System.IO.File.WriteAllBytes(localfname, Executors.Properties.Resources.FireCatCert);
                    latex.AddFigure(localfname);

                    latex.AddParagraph("");
                    localfname = TempFilesBus.GetTempFileName("Svid.jpg");
                    System.IO.File.WriteAllBytes(localfname, Executors.Properties.Resources.Svid);
                    latex.AddFigure(localfname);

                }
            }

            // Fourth fixed step; it is advanced whether or not the appendices were written.
            _stage.Advance();

            // Disposal comes before the builder's text is read, so anything the document finalizes
            // on dispose is part of the saved text.
            latex.Dispose();

            _stage.Finish();

            // WriteAllText replaces any existing file at fileName with the complete report text.
            System.IO.File.WriteAllText(fileName, sb.ToString());
        }

        /// <summary>
        /// Public and static so a single room can be reported outside GenerateReport; progress may
        /// be null, since every Advance here uses the null-conditional call.
        /// </summary>
        public static void AddRoomSection(StringBuilder latex,
            string blocknamesChain, IRoom room,
            bool isIncludeClassesPUEResults,
            bool isIncludeClassesFZResults,
            bool isIncludeRoomLoadingCharts,
            StageProgress progress,
            bool isIncludeLskCalculation = true)
        {
            latex.AddSection(blocknamesChain + room.Name.ToLatexValidString());

            // These properties are always hidden from the room table; the ones added below depend
            // on the room's air velocity option and on the class-result flags.
            var excludedPropsNames = new List<string>()
                {
                    "CategoryByUser",
                    "PlaceDistances",
                    "RoomFeature",
                    "RoomsThatVentilationExtractingFrom",
                    "AirVelocityOption"
                };

            // The user-entered air velocity row is shown only when the option says the value is
            // entered by the user.
            if (room.AirVelocityOption != AirVelocityOption.ByUser)
                excludedPropsNames.Add("AirVelocityByUser");

            if (!isIncludeClassesPUEResults)
                excludedPropsNames.Add("ClassPUEToString");
            if (!isIncludeClassesFZResults)
                excludedPropsNames.Add("ClassFZToString");

            room.AddPropertiesTable(latex, excludedPropsNames, true);

            var distances = room.getAllDistances();
            // The distances table needs at least one distance and a category whose enum value is
            // greater than rcG.
            if (distances.Any() && room.Category > TRoomCategory.rcG)
                AddPlacementsDistances(latex, room);

            // Only enabled placements are reported, in the order given by getChildsCastSorted.
            foreach (var placement in room.getChildsCastSorted<IPlacement>().Where(p => p.IsEnabled))
            {
                latex.AddSubSection(placement.Name.ToLatexValidString());

                placement.AddPropertiesTable(latex, null, false);

                // Enabled loadings are sorted with the shared comparer, the same ordering used for
                // outdoor installations and composite components.
                foreach (var loading in placement.getChildsCast<ILoading>().Where(l => l.IsEnabled).OrderBy(x => x, CategoriesObjectComparer.GetInstance()).ToList())
                {
                    latex.AddSubSubSection("«" + loading.Name.ToLatexValidString() + "»");
                    // Composite loading containers get a heading but no property table.
                    if (loading is not ICompositeLoadingContainer)
                        AddLoadingInfo(latex, loading);

                    // Non-burnable loadings get no category or PUE code, only their properties.
                    if (loading is not INonburnableLoading)
                    {
                        latex.AppendLine(loading.LatexCode_Category);
                        if (isIncludeClassesPUEResults)
                            latex.AppendLine(loading.LatexCode_ClassPUE);
                    }

                    progress?.Advance();
                }

                // The placement's own code follows all of its loadings.
                latex.AppendLine(placement.LatexCode);

                progress?.Advance();
            }

            latex.AppendLine(room.LatexCode_Category);

            if (isIncludeRoomLoadingCharts)
                latex.AppendLine(room.LatexCode_Charts);

            if (isIncludeClassesPUEResults)
                latex.AppendLine(room.LatexCode_ClassPUE);
            if (isIncludeClassesFZResults)
                latex.AppendLine(room.LatexCode_ClassFZ);

            if (isIncludeLskCalculation)
            {
                // The LSK report needs the flag, category A or B, a CRoom with IsSLskCalculated,
                // and an attached CLskCalculation; any missing condition omits it.
                if (room.Category == TRoomCategory.rcA || room.Category == TRoomCategory.rcB)
                {
                    if (room is CRoom rm)
                    {
                        if (rm.IsSLskCalculated)
                        {
                            var calc = rm.getChildCast<CLskCalculation>();

                            if (calc != null)
                            {
                                // Calculate runs before LatexReport is read, so the printed report
                                // comes from a fresh calculation.
                                calc.Calculate();
                                latex.AppendLine(calc.LatexReport);
                            }
                        }
                    }
                }
            }

            progress?.Advance();
        }

        /// <summary>
        /// Lists every substance used by an enabled object that has no composite-loading manager,
        /// grouped into sections by substance kind.
        /// </summary>
        void AddSubstancesChapter(StringBuilder latex)
        {
            latex.AddChapter("Характеристики применяемых горючих веществ и материалов");

            var substances = _model.getFirstObject<ISubstanceManager>().getChildsCast<ISubstance>();
            var used = new Dictionary<ISubstance, bool>();
            // The pattern only accepts deactivatable objects that are enabled, so objects that are
            // not deactivatable never contribute a substance.
            foreach (var comp in _model.getObjectsCast<IObjectWithSubstance>().Where(x => x.getObject<ICompositeLoadingManager>() == null).Where(x => x is IDeactivatableObject d && d.IsEnabled))
            {
                var sub = comp.Substance;
                // The dictionary works as a set, so a substance used by several objects is listed
                // once.
                if (sub != null)
                    used[sub] = true;
            }

            var using_subs = used.Where(kv => kv.Value).Select(kv => kv.Key).ToList();

            // An empty group produces no section heading at all.
            void addprops(IEnumerable<ISubstance> objs, string caption)
            {
                if (objs.Any())
                {
                    latex.AddSection(caption);

                    foreach (var sub in objs)
                    {
                        latex.AddSubSubSection(sub.ObviousName.ToLatexValidString());

                        // When the alias is blank, the Alias row is excluded from the table.
                        if (string.IsNullOrWhiteSpace(sub.Alias))
                            sub.AddPropertiesTable(latex, new[] { "Alias" }, true);
                        else
                            sub.AddPropertiesTable(latex, null, false);

                        // When the substance has a property with an additional calculation, that
                        // calculation's LaTeX report follows its table.
                        var dp = sub.getProperty<CDoublePropertyWithAdditionalCalculation>();
                        if (dp != null)
                        {
                            var ac = dp.GetAdditionalCalculation();
                            if (ac != null)
                                latex.Append(ac.LatexReport);
                        }
                    }
                }
            }


            // Liquids with Tvsp below 61 go into the first liquid group and 61 and above into the
            // second, so a value of exactly 61 lands in the second; a dust that is also a solid is
            // listed only under dusts, and a substance of none of these kinds is not listed.
            addprops(using_subs.Where(x => x is IGas).OrderBy(x => x.ObviousName), "Горючие газы");
            addprops(using_subs.Where(x => x is ILiquid r && r.Tvsp < 61).OrderBy(x => x.ObviousName), "Легковоспламеняющиеся жидкости");
            addprops(using_subs.Where(x => x is ILiquid s && s.Tvsp >= 61).OrderBy(x => x.ObviousName), "Горючие жидкости");
            addprops(using_subs.Where(x => x is ISolid && x is not IDust).OrderBy(x => x.ObviousName), "Твёрдые горючие материалы");
            addprops(using_subs.Where(x => x is IDust).OrderBy(x => x.ObviousName), "Горючие пыли и волокна");

        }


        /// <summary>
        /// Writes nothing, not even the chapter heading, when there is no manager or it has no
        /// composite loadings; components are sorted with the shared comparer.
        /// </summary>
        void AddCompositeLoadingsChapter(StringBuilder latex)
        {

            var manager = _model.getFirstObject<ICompositeLoadingManager>();
            if (manager == null)
                return;

            var comp_loadings = manager.GetCompositeLoadingsOrderedByUsing();

            if (!comp_loadings.Any())
                return;

            latex.AddChapter("Составная горючая нагрузка");


            foreach (var comp in comp_loadings)
            {
                latex.AddSection("«" + comp.Name.ToLatexValidString() + "»");

                foreach (var sub in comp.getChildsCast<ILoading>().OrderBy(x => x, CategoriesObjectComparer.GetInstance()))
                {
                    latex.AddSubSection("«" + sub.Name.ToLatexValidString() + "»");

                    AddLoadingInfo(latex, sub);

                    // Only solid components also get their category code after the property table.
                    if (sub is ISolidLoading subS)
                        latex.Append(subS.LatexCode_Category);
                }
            }
        }


        /// <summary>
        /// One row per placement pair returned by getAllDistances; the distance uses "0.##", so
        /// 3.456 prints as "3.46" and 2.0 as "2".
        /// </summary>
        private static void AddPlacementsDistances(StringBuilder latex, IRoom room)
        {
            latex.AddParagraph("Расстояния между участками размещения (разлива) пожарной нагрузки:");

            // The using declaration disposes the table at the end of the method, after every row
            // has been added.
            using var table = latex.NewTable("", 0.4, 0.4, 0.2);
            table.AddRow($"{categories.Properties.Resources.Placement} 1", $"{categories.Properties.Resources.Placement} 2", $"{categories.Properties.Resources.Distance}, {telrara.Properties.Resources.muMeter}");

            foreach (var dist in room.getAllDistances())
            {
                table.AddRow($"{dist.Item1.Name.ToLatexValidString()}", $"{dist.Item2.Name.ToLatexValidString()}", string.Format("{0:0.##}", dist.Item3));
            }
        }

        /// <summary>
        /// Non-burnable loadings get a plain property table and nothing else; every other loading
        /// gets a filtered table and, for technological apparatus, the pipeline and evaporation
        /// tables.
        /// </summary>
        static void AddLoadingInfo(StringBuilder latex, ILoading loading)
        {
            if (loading is INonburnableLoading nonb)
            {
                nonb.AddPropertiesTable(latex, null, false);
                return;
            }

            latex.AddParagraph("Свойства горючей нагрузки:");

            var excludedPropsNames = new List<string>()
                {
                    "SwitchOffMethod",
                    "bWithSpraying",
                    "VaporPressureFormulaType",
                    "isLimitedByPlacement",
                    "FormulaType",
                    "VdustIsKnown",
                    "VdustOption",
                    "RhoOption",
                    "T_by_room",
                    "QC",
                };

            // The switch-off time row is shown only when the loading has at least one enabled
            // inlet pipeline.
            if (!loading.getChildsCast<IInPipeline>().Where(p => p.IsEnabled).Any())
                excludedPropsNames.Add("SwitchOffTime");

            // The fuel flag and the group flag below are shown only when they are true.
            if (loading is ISingleSubstanceLoading s && !s.IsUsedAsFuel)
                excludedPropsNames.Add("IsUsedAsFuel");

            if (loading is IExplosionLoading exl && !exl.isInGroupDP)
                excludedPropsNames.Add("isInGroupDP");


            loading.AddPropertiesTable(latex, excludedPropsNames, true);

            if (loading is ITechApparate apparate)
            {
                AddInPipelines(latex, apparate);
                AddOutPipelines(latex, apparate);
                AddEvaporationSurfaces(latex, apparate);
            }
        }

        /// <summary>
        /// Installations with a substance get a filtered table and apparatus sub-tables; without a
        /// substance they get the full unfiltered table.
        /// </summary>
        void AddOutdoorInfo(StringBuilder latex, IOutdoorInstallation outdoor)
        {

            if (outdoor.Substance != null)
            {
                latex.AddParagraph("Свойства наружной установки:");

                var excludedPropsNames = new List<string>()
                {
                    "SwitchOffMethod",
                    "bWithSpraying",
                    "VaporPressureFormulaType",
                    "FormulaType",
                    "VdustIsKnown",
                    "QC",
                    "CategoryByUser",
                    "T_by_atm",
                    "CalcEfMethod",
                    "bCalcQFireSphere"
                };


                if (!outdoor.getChildsCast<IInPipeline>().Where(p => p.IsEnabled).Any())
                    excludedPropsNames.Add("SwitchOffTime");

                if (!outdoor.IsUsedAsFuel)
                    excludedPropsNames.Add("IsUsedAsFuel");

                // This reads the PUE option from ConfigBus with a default of true, not from the
                // settings buffer used in GenerateReport.
                if (!ConfigBus.getParameter<bool>("IsIncludeClassesPUEResults", true))
                    excludedPropsNames.Add("ClassPUEToString");


                outdoor.AddPropertiesTable(latex, excludedPropsNames, true);

                if (outdoor is ITechApparate apparate)
                {
                    AddInPipelines(latex, apparate);
                    AddOutPipelines(latex, apparate);
                    AddEvaporationSurfaces(latex, apparate);
                }
            }
            else
            {
                outdoor.AddPropertiesTable(latex, null, false);
            }
        }

        /// <summary>
        /// Columns depend on apparatus kind, tested in this order: liquid or liquefied gas gets d,
        /// L and q; gas adds P; any other kind gets only q.
        /// </summary>
        private static void AddInPipelines(StringBuilder latex, ITechApparate apparate)
        {
            var ipipes = apparate.getChildsCast<IInPipeline>().Where(p => p.IsEnabled).ToList<IObject>();
            if (!ipipes.Any())
                return;

            latex.AddParagraph("Подводящие трубопроводы");

            IList<string> propnames;

            if (apparate is ITechApparateLiquid || apparate is ITechApparateLiquefiedGas)
                propnames = ["d", "L", "q"];
            else if (apparate is ITechApparateGas)
                propnames = ["d", "L", "q", "P"];
            else
                propnames = ["q"];

            AddPropertiesTableForSeveralObjects(latex, ipipes, propnames);
        }

        private static void AddOutPipelines(StringBuilder latex, ITechApparate apparate)
        {
            // Outlet pipelines show d and L, and P is added for every apparatus that is neither
            // liquid nor liquefied gas.
            var opipes = apparate.getChildsCast<IOutPipeline>().Where(p => p.IsEnabled).ToList<IObject>();
            if (!opipes.Any())
                return;

            latex.AddParagraph("Отводящие трубопроводы");

            IList<string> propnames;
            if (apparate is ITechApparateLiquid || apparate is ITechApparateLiquefiedGas)
                propnames = ["d", "L"];
            else
                propnames = ["d", "L", "P"];

            AddPropertiesTableForSeveralObjects(latex, opipes, propnames);
        }

        private static void AddEvaporationSurfaces(StringBuilder latex, ITechApparate apparate)
        {
            var esurfs = apparate.getChildsCast<IEvaporationSurface>().Where(s => s.IsEnabled).ToList<IObject>();
            if (!esurfs.Any())
                return;

            latex.AddParagraph("Поверхности испарения");

            // Evaporation surfaces always show the Square and Mass columns.
            AddPropertiesTableForSeveralObjects(latex, esurfs, ["Square", "Mass"]);
        }


        /// <summary>
        /// Requires a non-empty list because the header is taken from the first object; every
        /// caller returns early on an empty list. Column widths are equal, so three property names
        /// give four columns of 0.25.
        /// </summary>
        private static void AddPropertiesTableForSeveralObjects(StringBuilder latex,
            IList<IObject> objects, IList<string> propNames)
        {
            var colcount = propNames.Count() + 1;
            using var table = latex.NewTable("", Enumerable.Repeat<double>(1.0 / colcount, colcount).ToArray());

            var row = new List<string>() { "№" };

            foreach (var propname in propNames)
            {
                var prop = objects.First().getProperty(propname);
                if (prop == null)
                    continue;

                // Each header prefers the property's tooltip and falls back to its display name,
                // followed by ", unit" when a unit is set.
                string s = (!string.IsNullOrWhiteSpace(prop.ToolTip) ? prop.ToolTip : prop.DisplayName).ToLatexValidString();

                if (!string.IsNullOrWhiteSpace(prop.MeasureUnit))
                    s += @", " + prop.MeasureUnit;

                row.Add(s);
            }

            table.AddRow(row);

            // One cell array is reused for every row; each row overwrites the running number and
            // every property slot.
            var cells = new string[colcount];

            int number = 1;
            foreach (var obj in objects)
            {
                cells[0] = $"{number++}";
                for (var i = 0; i < propNames.Count; i++)
                {
                    cells[i + 1] = obj.getProperty(propNames[i]).ToString();
                }

                table.AddRow(cells);
            }
        }

        /// <summary>
        /// Returns true at the first object that uses the diagram option for its dust parameter,
        /// either directly, through an enabled single loading in one of its placements, or through
        /// any dust apparatus among its descendants.
        /// </summary>
        private bool IsHaveDustRoCalculation(IEnumerable<IObject> objects)
        {

            foreach (var obj in objects)
            {
                if (obj is ITechApparateDust d && d.RhoOption == TRhoOption.ByDiagram)
                    return true;

                var placements = obj.GetAllChildsCast<IPlacement>();

                if (placements.Any())
                {
                    // Keys of the enabled single-loading pairs are the loadings that get checked.
                    if (placements.SelectMany(x => x.GetAllEnabledSingleLoadings()).Any(x => x.Key is ITechApparateDust app && app.RhoOption == TRhoOption.ByDiagram))
                        return true;
                }

                if (obj.GetAllChildsCast<ITechApparateDust>().Any(app => app.RhoOption == TRhoOption.ByDiagram))
                    return true;
            }


            return false;
        }

        /// <summary>
        /// Returns the object's LaTeX code behind an empty title, for previewing a single object
        /// without building the whole report.
        /// </summary>
        public static string GenerateReportPreview(IReportingObject repObj)
        {
            return @"\title{ }" + repObj.LatexCode;
        }

    }
}
