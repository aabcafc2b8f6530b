using System;
using System.IO;
using System.Linq;
using System.Reflection;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

using categories.BaseClasses;

using Xunit;
using static Categories.Tests.TestProgram;

namespace Categories.Tests
{
    /// <summary>
    /// Файлы проекта. Запросы SAVE_PROJECT и OPEN_PROJECT с FileName здесь не выполняются: их методы в telraraProjectRoutinsExecutor
    /// обращаются к MessageBox, Window и Application (WPF). Поэтому save и open вызывают то, что вызывают saveProjectAction и
    /// openProjectAction, - закрытые методы самого исполнителя writeProject и readProject (через отражение).
    /// </summary>
    public sealed class ProjectFileTests : IDisposable
    {
        private TestProgram _program = new TestProgram();
        private readonly string _file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".categories");

        public void Dispose()
        {
            _program.Dispose();
            File.Delete(_file);
        }

        private static object step(string method, params object[] args)
        {
            var executor = new telraraProjectRoutinsExecutor();
            executor.initialize();
            // A fresh executor per call, initialized before use.
            return typeof(telraraProjectRoutinsExecutor).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(executor, args);
        }

        private static void save(string file) => step("writeProject", file, false);

        /// <summary>
        /// Чтение файла в пустую модель программы; false - файл отклонён проверкой версии (исполнитель сообщает ProgramVersionError).
        /// Исключение исполнитель показывает как OpenProjectError.
        /// </summary>
        internal static bool open(string file)
        {
            // Invoke wraps what readProject throws in TargetInvocationException. The inner
            // exception is rethrown so callers see the original type.
            try { return (bool)step("readProject", file); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        // программа запущена заново: пустая модель, в которой открывается файл
        private IModel restart()
        {
            _program.Dispose();
            // The new program starts with an empty model, so nothing found after opening can be
            // left over from before the save.
            _program = new TestProgram();
            return _program.Model;
        }

        [Fact]
        public void SavedProjectOpensWithTheSameObjectsValuesParentsAndLinks()
        {
            // After NEW_PROJECT the model must already hold an ISubstanceManager, the parent of
            // the substance.
            MessageBus.sendQuery((int)QueryCode.NEW_PROJECT);
            IModel model = _program.Model;
            IObject wood = create("CSolid", model.getFirstObject<ISubstanceManager>(), "SubstanceName", "Древесина", "H", 20.0, "q", 12.0, "psi", 0.015);
            IObject room = create("CRoom", create("CBuilding"), "Name", "Склад", "Square", 100.0, "Length", 10.0, "Height", 5.0);
            // SubstanceName of the loading is set to the wood object itself, so the link must be
            // restored to the reopened object.
            IObject loading = create("CSolidLoading", create("CPlacement", room, "Square", 10.0, "Height", 1.0), "SubstanceName", wood, "m", 900.0);
            // The snapshot is keyed by id and holds the type, the parent id ("" for roots) and
            // every property's text. It is compared object by object after opening.
            var saved = model.getAllObjects().ToDictionary(o => o.getId(), o => (o.GetType(), o.getParent()?.getId() ?? "", string.Join("; ", o.getProperties().Select(p => p.Name + "=" + p.ToString()))));

            // This version is stored in the saved file: 3.07 opens here, and 3.08 is rejected
            // below.
            ParameterBus.setParameter("MinProgramVersionString", "3.07");
            save(_file);
            model = restart();
            Assert.True(open(_file));

            Assert.Equal(saved.Keys.Order(), model.getAllObjects().Select(o => o.getId()).Order());
            foreach (IObject o in model.getAllObjects())
                Assert.Equal(saved[o.getId()], (o.GetType(), o.getParent()?.getId() ?? "", string.Join("; ", o.getProperties().Select(p => p.Name + "=" + p.ToString()))));
            var opened = (ISingleSubstanceLoading)model.getObjectById(loading.getId());
            Assert.Same(model.getObjectById(wood.getId()), opened.Substance);
            var openedRoom = (IRoom)model.getObjectById(room.getId());
            // The category is checked only after UpdateCategory recomputes it from the reopened
            // objects.
            openedRoom.UpdateCategory();
            Assert.Equal(TRoomCategory.rcV2, openedRoom.Category);

            // файл более новой программы (3.08 > 3.07) отклоняется, повреждённый - ошибка
            ParameterBus.setParameter("MinProgramVersionString", "3.08");
            save(_file);
            model = restart();
            Assert.False(open(_file));
            // A rejected file leaves the model empty.
            Assert.Empty(model.getAllObjects());
            // Keeping only the first 200 bytes damages the package. This must throw rather than
            // return false.
            File.WriteAllBytes(_file, File.ReadAllBytes(_file)[..200]);
            Assert.ThrowsAny<Exception>(() => open(_file));
        }
    }
}
