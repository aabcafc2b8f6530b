using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;

using telrara.Buses;
using telrara.Data;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using telrara.Project;

using categories.BaseClasses;

using Xunit;
using static Categories.Tests.TestProgram;

namespace Categories.Tests
{
    /// <summary>
    /// Файлы проекта (J2). Запросы SAVE_PROJECT и OPEN_PROJECT с FileName здесь не выполняются: методы telraraProjectRoutinsExecutor
    /// на их пути (saveProject, openProject, saveProjectAction, openProjectAction) обращаются к MessageBox, Window и Application (WPF).
    /// Поэтому save и open выполняют шаги saveProjectAction и openProjectAction в том же порядке, теми же вызовами каркаса;
    /// getProjectInfo и checkProgramVersion - закрытые методы самого исполнителя (через отражение).
    /// </summary>
    public sealed class ProjectFileTests : IDisposable
    {
        private readonly TestProgram _program = new TestProgram();
        private readonly string _file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".categories");

        public void Dispose()
        {
            _program.Dispose();
            File.Delete(_file);
        }

        private static object step(string method, params object[] args) => typeof(telraraProjectRoutinsExecutor)
            .GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(new telraraProjectRoutinsExecutor(), args);

        private static Stream part(Package package, string name) => package.GetPart(new Uri(name, UriKind.Relative)).GetStream();

        // saveProjectAction: объекты, записи данных, сведения о программе (ресурсов у объектов программы нет)
        private static void save(IModel model, string file)
        {
            var packageManager = new ProjectPackageManager();
            using (var objects = new MemoryStream())
            {
                new XmlObjectListSerializer().serialize(model.getAllObjects(), objects, null);
                packageManager.saveToNewPackage(file, "/objects.xml", objects);
            }
            var data = new CQuery((int)QueryCode.GET_ALL_DATA);
            MessageBus.sendQuery(data);
            using (var csv = new MemoryStream())
            {
                new CSVDataSerializer().serialize(data.getParameter<Dictionary<string, List<IDataRecord>>>("Data"), csv);
                packageManager.saveToPackageReplaceExisting(file, "/data.csv", csv);
            }
            using (var manifest = new MemoryStream())
            using (var writer = new StreamWriter(manifest))
            {
                foreach (KeyValuePair<string, string> info in (Dictionary<string, string>)step("getProjectInfo"))
                    writer.WriteLine(info.Key + " = " + info.Value);
                writer.Flush();
                packageManager.saveToPackageReplaceExisting(file, "/manifest.txt", manifest);
            }
        }

        /// <summary>
        /// openProject и openProjectAction; false - файл отклонён проверкой версии (исполнитель сообщает ProgramVersionError).
        /// Исключение исполнитель показывает как OpenProjectError.
        /// </summary>
        internal static bool open(string file)
        {
            MessageBus.sendQuery((int)QueryCode.CLEAR_MODEL);
            MessageBus.sendQuery((int)QueryCode.REMOVE_ALL_RECORDS);
            var projectInfo = new Dictionary<string, string>();
            using (Package package = Package.Open(file, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(part(package, "/manifest.txt")))
                for (string line; (line = reader.ReadLine()) != null;)
                    if (line.Split('=') is { Length: >= 2 } columns) projectInfo.Add(columns[0].Trim(), columns[1].Trim());
            if (!(bool)step("checkProgramVersion", projectInfo)) return false;

            var data = new Dictionary<string, List<IDataRecord>>();
            using (Package package = Package.Open(file, FileMode.Open, FileAccess.Read))
            {
                new XmlObjectListSerializer().deserialize(part(package, "/objects.xml"), null);
                MessageBus.sendQuery((int)QueryCode.SET_CURSOR_TO_DEFAULT_OBJECT);
                new CSVDataSerializer().deserialize(data, part(package, "/data.csv"));
            }
            MessageBus.sendQuery((int)QueryCode.SET_ALL_DATA, "Data", data);
            return true;
        }

        [Fact]
        public void SavedProjectOpensWithTheSameObjectsValuesParentsAndLinks()
        {
            MessageBus.sendQuery((int)QueryCode.NEW_PROJECT);
            IModel model = _program.Model;
            IObject wood = create("CSolid", model.getFirstObject<ISubstanceManager>(), "SubstanceName", "Древесина", "H", 20.0, "q", 12.0, "psi", 0.015);
            IObject room = create("CRoom", create("CBuilding"), "Name", "Склад", "Square", 100.0, "Length", 10.0, "Height", 5.0);
            IObject loading = create("CSolidLoading", create("CPlacement", room, "Square", 10.0, "Height", 1.0), "SubstanceName", wood, "m", 900.0);
            var saved = model.getAllObjects().ToDictionary(o => o.getId(), o => (o.GetType(), o.getParent()?.getId() ?? "", string.Join("; ", o.getProperties().Select(p => p.Name + "=" + p.ToString()))));

            ParameterBus.setParameter("MinProgramVersionString", "3.07");
            save(model, _file);
            MessageBus.sendQuery((int)QueryCode.NEW_PROJECT);
            Assert.True(open(_file));

            Assert.Equal(saved.Keys.Order(), model.getAllObjects().Select(o => o.getId()).Order());
            foreach (IObject o in model.getAllObjects())
                Assert.Equal(saved[o.getId()], (o.GetType(), o.getParent()?.getId() ?? "", string.Join("; ", o.getProperties().Select(p => p.Name + "=" + p.ToString()))));
            var opened = (ISingleSubstanceLoading)model.getObjectById(loading.getId());
            Assert.Same(model.getObjectById(wood.getId()), opened.Substance);
            var openedRoom = (IRoom)model.getObjectById(room.getId());
            openedRoom.UpdateCategory();
            Assert.Equal(TRoomCategory.rcV2, openedRoom.Category);

            // файл более новой программы (3.08 > 3.07) отклоняется, повреждённый - ошибка
            ParameterBus.setParameter("MinProgramVersionString", "3.08");
            save(model, _file);
            Assert.False(open(_file));
            Assert.Empty(model.getAllObjects());
            File.WriteAllBytes(_file, File.ReadAllBytes(_file)[..200]);
            Assert.ThrowsAny<Exception>(() => open(_file));
        }
    }
}
