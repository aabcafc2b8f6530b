/*
 * Exercises the BIM import and exports inside a fresh TestProgram per test, since xUnit builds the
 * class anew for each test and Dispose releases it. The constructor adds a CProjectSettings
 * object. The import helper builds a building with one room, a placement and a nonburnable
 * loading, then applies an IFC sample written by IfcReadTests.WriteIfc. One test checks matching,
 * naming, areas and the IFC identification of imported rooms, and one checks the mode that puts
 * every space into a new building. The third runs the category calculation and reads back the BCF
 * zip, Excel workbook, IDS XML and Dynamo JSON it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;

using categories.BaseClasses;
using categories.BIM;
using categories.Executors;
using ClosedXML.Excel;
using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

using Xunit;
using static Categories.Tests.TestProgram;

namespace Categories.Tests
{
    /// <summary>
    /// BIM: импорт IFC (4100) и экспорт BCF (4101), Excel (4102), IDS (4103), Dynamo (4108). Исполнители сначала открывают
    /// диалоги WPF; тесты вызывают то, что исполнитель вызывает после диалога, в том же порядке, с входами диалога.
    /// </summary>
    public sealed class BimTests : IDisposable
    {
        private readonly TestProgram _program = new TestProgram();
        private IModel _model => _program.Model;

        /// <summary>
        /// create comes from TestProgram through using static and adds an object of the named
        /// class, optionally under a parent, as the import helper shows.
        /// </summary>
        public BimTests() => create("CProjectSettings");

        public void Dispose() => _program.Dispose();

        // ImportIfcExecutor после IfcRoomMappingDialog (ApplyMappings). Входы диалога: шаблон "LongNameName", разделитель " - ",
        // категория для всех В2; пространства с кодом назначения "не категорируется" получают rcUnavailable (BtnOK_Click),
        // категорию получают только созданные помещения.
        private (IRoom existing, List<IfcRoomMapping> mappings) import(bool createNewBuilding = false)
        {
            IObject corpus = create("CBuilding");
            var existing = (IRoom)create("CRoom", corpus);
            // The quotes in this name travel through to the Dynamo export, where they come out
            // escaped as \'.
            existing.Name = "Склад 'А' °";
            // setPropertyValue reports success as a bool; with &&, a false result stops the chain
            // and fails the assert. Square 18 differs from the IFC area of 20, so the tests can
            // tell which value a room keeps.
            Assert.True(existing.setPropertyValue("Square", 18.0) && existing.setPropertyValue("Length", 6.0) && existing.setPropertyValue("Height", 3.0));
            IObject placement = create("CPlacement", existing);
            placement.setPropertyValue("Square", 2.0);
            placement.setPropertyValue("Height", 1.0);
            // The placement and its nonburnable, not-hot loading are this room's contents; after
            // calculation the export test expects this room to be category Д.
            create("CNonburnableLoading", placement).setPropertyValue("IsHot", false);

            string path = IfcReadTests.WriteIfc();
            List<IfcRoomDto> spaces = IfcImport.ReadSpacesFromIfc(path, null);
            // The spaces are already held in a list, so the temporary IFC file is deleted right
            // after reading.
            File.Delete(path);
            var existingRooms = _model.getObjectsCastSorted<IBuilding>().SelectMany(b => b.GetAllChildsCast<IRoom>()).ToList();
            // matched[i] belongs to spaces[i] and is copied as TargetRoom. After ApplyMappings the
            // second mapping's TargetRoom is a newly created room. Spaces with a use code that
            // IfcSpaceUseCodes calls non-categorized get rcUnavailable and all others get rcV2, so
            // the first space maps to rcUnavailable and the second to rcV2.
            IRoom[] matched = IfcRoomMatcher.Match(spaces, existingRooms);
            var mappings = spaces.Select((s, i) => new IfcRoomMapping
            {
                Source = s, TargetRoom = matched[i],
                CategoryByUser = IfcSpaceUseCodes.IsNonCategorized(s.SpaceUseCode) ? TRoomCategory.rcUnavailable : TRoomCategory.rcV2
            }).ToList();

            new ImportIfcExecutor().ApplyMappings(new IfcImportResult { CreateNewBuilding = createNewBuilding, RoomNamePattern = "LongNameName", RoomNameSeparator = " - ", Mappings = mappings });
            return (existing, mappings);
        }

        [Fact]
        public void IfcSpacesAreMatchedAndImportedAsRooms()
        {
            var (existing, mappings) = import();

            // первое пространство сопоставлено по LongName с помещением проекта, второе создано в новом здании
            Assert.Same(existing, mappings[0].TargetRoom);
            IRoom created = mappings[1].TargetRoom;
            // The different parents show that the unmatched space went into a building other than
            // the existing room's.
            Assert.NotSame(existing.getParent(), created.getParent());
            // The matched room keeps its own name and Square 18; the IFC values land in its
            // identification child instead (area 20 below).
            Assert.Equal("Склад 'А' °", existing.Name);
            Assert.Equal(18.0, existing.getPropertyValue<double>("Square"));
            // The pattern LongNameName joins LongName, the separator and Name: "Венткамера" + " -
            // " + "Венткамера".
            Assert.Equal("Венткамера - Венткамера", created.Name);
            // The area is compared to 9 decimal places rather than exactly.
            Assert.Equal(12.0, created.getPropertyValue<double>("Square"), 9);
            Assert.Equal(TRoomCategory.rcUnavailable, mappings[0].CategoryByUser);
            Assert.Equal(TRoomCategory.rcUnknown, existing.CategoryByUser);
            Assert.Equal(TRoomCategory.rcV2, created.CategoryByUser);

            // Both rooms get an IIfcIdentification child holding the space's GlobalId, Name, area
            // and height from the file. For the first room Area is 20, while the room itself keeps
            // 18.
            var ids = new[] { existing, created }.Select(r => r.getChildCast<IIfcIdentification>()).ToList();
            Assert.Equal(new[] { "2hQBAVPOr5VxhS3Jl0O47h", "3hQBAVPOr5VxhS3Jl0O47h" }, ids.Select(i => i.Guid));
            Assert.Equal(new[] { "101", "Венткамера" }, ids.Select(i => i.Name));
            Assert.Equal(20.0, ids[0].Area, 9);
            Assert.Equal(3.0, ids[0].Height, 9);

            // повторный импорт сопоставляет по GlobalId, даже если помещение переименовано
            existing.Name = "Склад 1";
            // The rooms are passed in reverse order, yet the result lines up with the spaces
            // again. GlobalId matching depends neither on the name changed above nor on list
            // order.
            Assert.Equal(new[] { existing, created }, IfcRoomMatcher.Match(mappings.Select(m => m.Source).ToList(), new[] { created, existing }));
        }

        // «Создать новое здание»: диалог передаёт и сопоставленные помещения, но все пространства становятся новыми помещениями нового здания
        [Fact]
        public void NewBuildingModeCreatesEveryRoomInANewBuilding()
        {
            var (existing, mappings) = import(createNewBuilding: true);

            // Every mapping's TargetRoom points into the one new building; with the original
            // building there are now two.
            IObject building = mappings[0].TargetRoom.getParent();
            Assert.Equal(2, _model.getObjectsCastSorted<IBuilding>().Count());
            Assert.NotSame(existing.getParent(), building);
            // The new building holds exactly the mapped rooms, in mapping order, including the
            // space that matched the existing room in the other mode.
            Assert.Equal(mappings.Select(m => m.TargetRoom), building.getChildsCast<IRoom>());
            // With the pattern, the first space becomes "Склад 'А' °" + " - " + "101" and the
            // second becomes "Венткамера" + " - " + "Венткамера".
            Assert.Equal(new[] { "Склад 'А' ° - 101", "Венткамера - Венткамера" }, mappings.Select(m => m.TargetRoom.Name));
            Assert.Equal("Склад 'А' ° - 101", mappings[0].TargetRoom.ToString()); // текст объекта в списках «Найти» и выбора составной нагрузки — его имя
            // The new room takes the IFC area of 20, not the 18 of the room it matched, and it
            // takes the mapped rcUnavailable as its category.
            Assert.Equal(20.0, mappings[0].TargetRoom.getPropertyValue<double>("Square"), 9);
            Assert.Equal(TRoomCategory.rcUnavailable, mappings[0].TargetRoom.CategoryByUser);
            // помещение проекта не тронуто
            Assert.Equal(("Склад 'А' °", 18.0, TRoomCategory.rcUnknown), (existing.Name, existing.getPropertyValue<double>("Square"), existing.CategoryByUser));
            // The original room is not linked to the IFC space at all: it has no identification
            // child.
            Assert.Null(existing.getChildCast<IIfcIdentification>());
        }

        [Fact]
        public void CalculatedRoomsAreExportedToBcfExcelIdsAndDynamo()
        {
            import();
            // This hot nonburnable outdoor installation gives the third Excel sheet its row,
            // expected as ГН.
            IObject outdoor = create("CNonburnableOutdoor");
            outdoor.setPropertyValue("IsHot", true);

            // UpdateCalculationExecutor: здания, затем наружные установки
            var exceptions = new List<Exception>();
            // Only enabled objects are calculated. Building errors are collected into exceptions
            // instead of being thrown, and none are expected.
            var buildings = _model.getObjectsCastSorted<IBuilding>().Where(x => x.IsEnabled).ToList();
            buildings.ForEach(b => b.UpdateCategory(exceptions, CancellationToken.None));
            var outdoors = _model.getObjectsCastSorted<IOutdoorInstallation>().Where(x => x.IsEnabled).ToList();
            outdoors.ForEach(o => o.UpdateCategory());
            Assert.Empty(exceptions);

            // BcfRoomMappingDialog.SelectedRooms: помещения с IFC-привязкой и категорией
            var rooms = buildings.SelectMany(b => b.GetAllChildsCast<IRoom>()).Select(r =>
            {
                var id = r.getChildCast<IIfcIdentification>();
                // Category is the localized text of the calculated category: Д for the existing
                // room and В2 for the imported one, in building-then-child order.
                return new IfcRoomDto { GlobalId = id.Guid, Name = id.Name, LongName = id.LongName, Category = r.Category.ToLocalizedString(), SourceRoom = r };
            }).ToList();
            Assert.Equal(new[] { "Д", "В2" }, rooms.Select(r => r.Category));
            string dir = Directory.CreateTempSubdirectory().FullName;

            // BCF: темы, как их строит BcfExport.Export; снимок BcfCategorySnapshots читает через Application.GetResourceStream (WPF),
            // здесь - тот же ресурс Images/<файл> сборки categoriesBaseClasses
            var files = (Dictionary<string, string>)typeof(BcfCategorySnapshots).GetField("ResourceFileByCategory",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // WPF compiles resources into the <assembly>.g resource set under lower-case paths,
            // hence ToLowerInvariant on each file name.
            var images = new System.Resources.ResourceManager("categoriesBaseClasses.g", typeof(BcfExport).Assembly);
            byte[] snapshot(string category)
            {
                using var s = images.GetStream("images/" + files[category].ToLowerInvariant());
                using var m = new MemoryStream();
                s.CopyTo(m);
                return m.ToArray();
            }
            // Every mapped image, plus rcUnavailable.png, must exist as a resource.
            Assert.All(files.Values.Append("rcUnavailable.png"), f => Assert.NotNull(images.GetStream("images/" + f.ToLowerInvariant())));
            // Each room becomes one topic with one viewpoint. The same viewpointId links the
            // markup's viewpoint entry to its visualization, whose selected component is the
            // room's GlobalId.
            var bcf = new BCF { Version = "2.1", ProjectId = BcfGuid.NewGuid(), ProjectName = "Проект", Topics = rooms.Select(r =>
            {
                string viewpointId = BcfGuid.NewGuid();
                return new Topic
                {
                    Markup = new BCFMarkup
                    {
                        Topic = new BCFTopic(BcfGuid.NewGuid(), "Request", "Open") { Title = "Помещение " + r.Name + " — Категория " + r.Category },
                        Viewpoints = new List<BCFViewpoint> { new BCFViewpoint(viewpointId) { Viewpoint = "viewpoint.bcfv", Snapshot = "snapshot.png" } }
                    },
                    Visualization = new BCFVisualizationInfo(viewpointId) { SpacesVisible = "true", SelectionComponent = r.GlobalId },
                    SnapshotImage = snapshot(r.Category)
                };
            }).ToList() };
            // Serialize yields the BCF zip in a stream; each topic's files sit in a folder named
            // by the topic Guid.
            using (var zip = new ZipArchive(bcf.Serialize()))
            {
                Assert.NotNull(zip.GetEntry("bcf.version"));
                Assert.NotNull(zip.GetEntry("project.bcfp"));
                foreach (var (topic, room) in bcf.Topics.Zip(rooms))
                {
                    string folder = topic.Markup.Topic.Guid + "/";
                    using (var markup = zip.GetEntry(folder + "markup.bcf").Open())
                        Assert.EndsWith("Категория " + room.Category, ((BCFMarkup)new XmlSerializer(typeof(BCFMarkup)).Deserialize(markup)).Topic.Title);
                    using (var viewpoint = zip.GetEntry(folder + "viewpoint.bcfv").Open())
                        Assert.Equal(room.GlobalId, XDocument.Load(viewpoint).Descendants("Component").Single().Attribute("IfcGuid").Value);
                    using (var png = zip.GetEntry(folder + "snapshot.png").Open())
                    using (var m = new MemoryStream())
                    {
                        png.CopyTo(m);
                        // The stored snapshot must match, byte for byte, the resource image for
                        // the room's category.
                        Assert.Equal(snapshot(room.Category), m.ToArray());
                    }
                }
            }

            // Excel: три листа (помещения, здания, наружные установки)
            string xlsx = Path.Combine(dir, "категории.xlsx");
            // Writes the rooms, buildings and outdoor installations to the three sheets of one
            // workbook.
            ExcelExport.Export(xlsx, rooms, buildings, outdoors);
            using (var wb = new XLWorkbook(xlsx))
            {
                Assert.Equal(new[] { "Категории помещений", "Категории зданий", "Категории наружных установок" }, wb.Worksheets.Select(w => w.Name));
                var ws = wb.Worksheet(1);
                // On the rooms sheet, rows 2 and 3 are the two rooms: column B holds the name, E
                // the GlobalId and F the category.
                Assert.Equal(new[] { "Склад 'А' °", "Венткамера - Венткамера" }, new[] { ws.Cell(2, "B").GetString(), ws.Cell(3, "B").GetString() });
                Assert.Equal(new[] { "2hQBAVPOr5VxhS3Jl0O47h", "Д", "3hQBAVPOr5VxhS3Jl0O47h", "В2" },
                    new[] { ws.Cell(2, "E").GetString(), ws.Cell(2, "F").GetString(), ws.Cell(3, "E").GetString(), ws.Cell(3, "F").GetString() });
                // Sheet 2 lists both buildings with category Д in column B, read here as
                // name:category pairs.
                Assert.Equal(new[] { "Здание 1:Д", "Здание 2:Д" }, new[] { 2, 3 }.Select(i => wb.Worksheet(2).Cell(i, "A").GetString() + ":" + wb.Worksheet(2).Cell(i, "B").GetString()));
                Assert.Equal("ГН", wb.Worksheet(3).Cell(2, "B").GetString());
            }

            // IDS: спецификация на каждое помещение (GlobalId -> категория) и общая на все помещения
            string ids = Path.Combine(dir, "категории.ids");
            // With two rooms the file has three specifications: one per room and one shared. Zip
            // below pairs only the first two with the rooms, so the shared one is only counted.
            IdsExport.Export(ids, rooms, IdsExportFormat.Spb);
            // The IDS elements live in this namespace, so each lookup uses ns + name.
            XNamespace ns = "http://standards.buildingsmart.org/IDS";
            var specs = XDocument.Load(ids).Descendants(ns + "specification").ToList();
            Assert.Equal(3, specs.Count);
            foreach (var (spec, room) in specs.Zip(rooms))
            {
                Assert.Equal(room.GlobalId, spec.Element(ns + "applicability").Element(ns + "attribute").Element(ns + "value").Value);
                var property = spec.Element(ns + "requirements").Element(ns + "property");
                Assert.Equal("Категория пожарной и взрывопожарной опасности", property.Element(ns + "baseName").Value);
                Assert.Equal(room.Category, property.Element(ns + "value").Value);
            }

            // Dynamo: граф .dyn (JSON) с Python-нодой, которая пишет категории по GlobalId
            string dyn = Path.Combine(dir, "категории.dyn");
            // With the Moscow format, PARAM_NAME in the generated Python code is FireRiskFactor.
            DynamoExport.Export(dyn, rooms, IdsExportFormat.Moscow);
            using (var json = JsonDocument.Parse(File.ReadAllText(dyn)))
            {
                // Name is the file name without its extension.
                Assert.Equal("категории", json.RootElement.GetProperty("Name").GetString());
                string code = json.RootElement.GetProperty("Nodes")[0].GetProperty("Code").GetString();
                Assert.Contains("PARAM_NAME = u'FireRiskFactor'", code);
                // Each room is a Python tuple of GlobalId, category and "Name (LongName)". The
                // quotes in the name are escaped as \' inside the u'' literal; the C# "\\'" is a
                // backslash plus a quote.
                Assert.Contains("(u'2hQBAVPOr5VxhS3Jl0O47h', u'Д', u'101 (Склад \\'А\\' °)'),", code);
                Assert.Contains("(u'3hQBAVPOr5VxhS3Jl0O47h', u'В2', u'Венткамера (Венткамера)'),", code);
            }
            // Removes the temporary folder together with the three written files.
            Directory.Delete(dir, true);
        }
    }
}
