/*
 * Drives the application through its buses and instruments inside a fresh TestProgram per test,
 * disposed by using at the end of each test. Queries go through MessageBus.sendQuery, and results
 * come back on the same CQuery object (the Object parameter, Model and ResultCode). Project state
 * is read from ParameterBus and from the model and its Cursor. One test checks which types
 * CModuleLoader.findTypes discovers for instruments, executors and views. Another checks that
 * AddRoomInstrument follows the cursor and the building's IsEnabled both in its enabled state and
 * in what select creates.
 */
using System;
using System.Linq;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Instruments;
using telrara.Modules;
using telrara.Objects;
using telrara.Views;

using categories.BaseClasses;
using categories.Instruments;

using Xunit;

namespace Categories.Tests
{
    public class ApplicationStartTests
    {
        [Fact]
        public void QueryGoesToTheExecutorsOfItsCodeOnce()
        {
            using var program = new TestProgram();
            var model = program.Model;

            // The CREATE_OBJECT executor answers on this same query object: the new object comes
            // back under "Object" and the query's Model is set to the program's model. A second
            // handling of the query would leave two buildings, which the single-element comparison
            // below rules out.
            var create = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CBuilding");
            MessageBus.sendQuery(create);
            var building = create.getParameter<IObject>("Object");
            Assert.IsAssignableFrom<IBuilding>(building);
            Assert.Same(model, create.Model);
            Assert.Equal(new[] { building }, model.getAllObjects().OfType<IBuilding>());

            // This overload takes a code and one name/value pair and builds the query itself; the
            // SET_CURRENT_OBJECT executor moves the model's Cursor to the passed object.
            MessageBus.sendQuery((int)QueryCode.SET_CURRENT_OBJECT, "Object", building);
            Assert.Same(building, model.Cursor.Object);

            // A code that no executor handles does not throw; its ResultCode stays at
            // RESULT_UNKNOWN.
            var unknown = new CQuery(4242);
            MessageBus.sendQuery(unknown);
            Assert.Equal(ResultCode.RESULT_UNKNOWN, unknown.ResultCode);
        }

        [Fact]
        public void NewProjectHoldsOnlyTheDefaultObjects()
        {
            using var program = new TestProgram();
            var model = program.Model;
            // A building and a stale file name are set first, so the reset below has something to
            // clear.
            MessageBus.sendQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CBuilding");
            ParameterBus.setParameter("ProjectFileName", "old.categories");

            MessageBus.sendQuery((int)QueryCode.NEW_PROJECT);

            // Type names are sorted before comparing, so the order of getAllObjects does not
            // matter. The building created above must be gone, leaving only these two default
            // objects.
            Assert.Equal(new[] { "CProjectSettings", "CSubstanceManager" }, model.getAllObjects().Select(o => o.GetType().Name).OrderBy(n => n));
            Assert.NotNull(model.Cursor.Object);
            Assert.Equal(string.Empty, ParameterBus.getParameter<string>("ProjectFileName"));
            Assert.False(ParameterBus.getParameter<bool>("IsModelChanged"));
        }

        [Fact]
        public void ControllersFindEveryConcreteInstrumentExecutorAndViewOnce()
        {
            // The comparison uses short type names only, so two types with the same name in
            // different namespaces would count as duplicates in the check at the end.
            string[] Found(Type type) => CModuleLoader.findTypes(type).Select(t => t.Name).ToArray();

            string[] instruments = Found(typeof(IInstrument));
            // Assert.Superset passes when the found set contains every listed name, so extra
            // discovered instruments do not fail the test.
            Assert.Superset(new[] {
                "AddBuildingInstrument", "AddRoomInstrument", "AddPlacementInstrument", "AddGasLoadingInstrument", "AddLiquefiedGasLoadingInstrument",
                "AddLiquidLoadingInstrument", "AddDustLoadingInstrument", "AddSolidLoadingInstrument", "AddNonburnableLoadingInstrument",
                "AddCompositeLoadingInstrument", "CreateCompositeLoadingInstrument", "AddInPipelineInstrument", "AddOutPipelineInstrument",
                "AddEvaporationSurfaceInstrument", "AddOutdoorInstGasInstrument", "AddOutdoorInstLiquefiedGasInstrument", "AddOutdoorInstLiquidInstrument",
                "AddOutdoorInstDustInstrument", "AddOutdoorInstSolidInstrument", "AddNonburnableOutdoorInstrument", "AddCustomChartInstrument",
                "AddRoomFromDescriptionInstrument", "ChangeBlockInstrument", "CopyObjectInstrument", "PasteObjectInstrument", "DeleteObjectInstrument",
                "DeactivateObjectInstrument", "FindObjectsInstrument", "DBManagerInstrument", "UpdateCalculationInstrument", "ReportCreateInstrument",
                "ExportBcfInstrument", "ExportDynamoInstrument", "ExportExcelInstrument", "ExportIdsInstrument", "ImportIfcInstrument",
                "ShowSettingsInstrument", "ShowUserManualInstrument",
                "NewProjectInstrument", "OpenProjectInstrument", "SaveProjectInstrument", "SaveAsProjectInstrument", "UndoInstrument", "RedoInstrument",
                "AboutInstrument", "ExitInstrument" }.ToHashSet(), instruments.ToHashSet());
            Assert.DoesNotContain("AddLoadingInstrument", instruments);

            string[] executors = Found(typeof(IExecutor));
            Assert.Superset(new[] {
                "telraraCreateObjectExecutor", "telraraNewProjectExecutor", "telraraProjectRoutinsExecutor", "telraraUpdatesExecutor",
                "DeleteObjectExecutor", "FocusObjectExecutor", "ImportIfcExecutor", "ExportBcfExecutor", "ExportExcelExecutor", "ExportIdsExecutor",
                "ExportDynamoExecutor", "ObjectTreeContextMenuExecutor", "ReportCreateExecutor", "UpdateCalculationExecutor" }.ToHashSet(), executors.ToHashSet());
            Assert.DoesNotContain("telraraFocusObjectExecutor", executors);

            string[] views = Found(typeof(CView));
            // cydetraObjectsTreeView и ObjectPropertiesView переопределяют методы с типами WPF в сигнатуре: без WPF их типы не загружаются
            Assert.Superset(new[] { "CObjectReportView", "CCustomChartView", "CFileNameCategoriesView" }.ToHashSet(), views.ToHashSet());
            Assert.DoesNotContain("CProgressView", views);

            // No list may repeat a name: a type found twice would make Length exceed the Distinct
            // count, for example 3 against 2.
            foreach (string[] found in new[] { instruments, executors, views })
                Assert.Equal(found.Length, found.Distinct().Count());
        }

        [Fact]
        public void AddRoomCreatesARoomUnderTheCursorBuildingThroughTheQuery()
        {
            using var program = new TestProgram();
            var model = program.Model;
            var create = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CBuilding");
            MessageBus.sendQuery(create);
            var building = create.getParameter<IBuilding>("Object");
            // The instrument is wired by hand. Model is set before initialize, and onCursorChanged
            // is what recomputes getEnabled from the cursor.
            var instrument = new AddRoomInstrument { Model = model };
            instrument.initialize();

            // Before the cursor is set to the building the instrument reports disabled, and select
            // on it creates no room.
            instrument.onCursorChanged();
            Assert.False(instrument.getEnabled());
            instrument.select();
            Assert.Empty(model.getObjectsCast<IRoom>());

            model.Cursor.Object = building;
            instrument.onCursorChanged();
            Assert.True(instrument.getEnabled());
            instrument.select();

            // Select creates exactly one room, parents it to the cursor building and moves the
            // cursor onto the new room.
            IRoom room = Assert.Single(model.getObjectsCast<IRoom>());
            Assert.Same(building, room.getParent());
            Assert.Same(room, model.Cursor.Object);

            // The cursor is now on the room, so disabling its parent building is enough to disable
            // the instrument after the next onCursorChanged.
            building.IsEnabled = false;
            instrument.onCursorChanged();
            Assert.False(instrument.getEnabled());

            // «Добавить здание» при выбранном помещении: здание верхнего уровня
            var addBuilding = new AddBuildingInstrument { Model = model };
            addBuilding.initialize();
            addBuilding.select();
            // Assert.Single with this filter also proves that exactly two buildings exist. The new
            // one's null parent shows it was not nested under the cursor room or its building.
            Assert.Null(Assert.Single(model.getObjectsCast<IBuilding>(), b => b != building).getParent());
        }
    }
}
