/*
 * Tests editing operations on a project model without WPF windows. Each test calls what an
 * instrument or executor runs after its dialog closes, passing the values a user would have
 * entered. A fresh TestProgram per test supplies the model and message buses. Private instrument
 * methods are reached through reflection with call. Helpers build a building, rooms, placements
 * and wood loadings, so category results can be compared. Undo and redo run through
 * ITransactionModel mementos. The update check talks to a local HttpListener that stands in for
 * the version list server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using telrara.Project;

using categories.BaseClasses;
using categories.Controls.Dialogs;
using categories.Executors;
using categories.Instruments;
using categories.Objects;

using Xunit;
using static Categories.Tests.TestProgram;

namespace Categories.Tests
{
    /// <summary>
    /// Правка, отмена и повтор, помещения по описанию, проверка обновлений. Окна WPF здесь не открываются:
    /// тест делает то, что инструмент или исполнитель делает после своего окна, с введёнными в окно значениями.
    /// </summary>
    public class EditTests : IDisposable
    {
        /// <summary>
        /// The program is created with an updates executor so that the CHECK_UPDATES query in the
        /// last test has a handler. Each test gets its own program and model, which Dispose
        /// releases.
        /// </summary>
        private readonly TestProgram _program = new TestProgram(new telraraUpdatesExecutor());
        private IModel model => _program.Model;

        /// <summary>
        /// Disposing the program after each test keeps models and bus state from leaking into the
        /// next test.
        /// </summary>
        public void Dispose() => _program.Dispose();

        /// <summary>
        /// Закрытый метод инструмента (out-параметры возвращаются в args).
        /// </summary>
        private static object call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

        /// <summary>
        /// Reuses the project's substance manager if there is one and otherwise creates it. The
        /// rest of the arguments are property name and value pairs for the new solid substance.
        /// </summary>
        private IObject wood() => create("CSolid", model.getFirstObject<ISubstanceManager>() ?? create("CSubstanceManager"),
            "SubstanceName", "Древесина", "H", 20.0, "q", 12.0, "psi", 0.015);

        /// <summary>
        /// Creates a 100 m² room, 10 m long and 5 m high. For each mass it adds a 10 m² placement,
        /// 1 m high, holding one solid loading of that mass of the given substance.
        /// </summary>
        private CRoom room(IObject building, IObject substance, params double[] masses)
        {
            // The new object is cast straight to CRoom, so the tests can use its category members.
            var r = (CRoom)create("CRoom", building, "Square", 100.0, "Length", 10.0, "Height", 5.0);
            foreach (double m in masses)
                create("CSolidLoading", create("CPlacement", r, "Square", 10.0, "Height", 1.0), "SubstanceName", substance, "m", m);
            return r;
        }

        [Fact]
        public void CopiedRoomIsPastedUnderAnotherBuildingWithNewIdsAndTheSameValues()
        {
            IObject first = create("CBuilding"), second = create("CBuilding"), substance = wood();
            CRoom source = room(first, substance, 900.0);
            // The substance count is taken before pasting to prove later that pasting creates no
            // new substance.
            int substances = model.getObjectsCast<ISubstance>().Count;

            // CopyObjectInstrument.select -> ClipboardBus.Write: объект, потомки и объекты его ссылок
            HashSet<IObject> copyToClipboard(IObject obj)
            {
                // GetObjectsToWriteRecursive collects the object, its descendants and the objects
                // they reference. That is why the substance is in the set.
                var copied = (HashSet<IObject>)call(new CopyObjectInstrument(), "GetObjectsToWriteRecursive", obj);
                var clipboard = new MemoryStream();
                // The set is serialised to XML the same way the clipboard write does.
                new XmlObjectListSerializer().serialize(copied.ToList(), clipboard, _ => { });
                // The stream is placed directly in ClipboardBus's private static field, which
                // skips the Windows clipboard.
                typeof(ClipboardBus).GetField("_memoryStream", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, clipboard);
                return copied;
            }
            Assert.Contains(substance, copyToClipboard(source));

            // PasteObjectInstrument.select под текущим вторым зданием, дважды (ClipboardBus.Read берёт поток из буфера обмена Windows и
            // возвращает GetLastReadedDuplicate; настройка вставленного после вставки подаёт звук Windows)
            var paste = new PasteObjectInstrument { Model = model };
            paste.initialize();
            var pasted = new List<CRoom>();
            for (int n = 0; n < 2; n++)
            {
                var results = new List<IObject>();
                // Each paste takes a fresh duplicate of the last stream as its source and the
                // second building as its target. It fills results with the top pasted objects.
                Assert.True((bool)call(paste, "PasteObjects", ClipboardBus.GetLastReadedDuplicate(), new[] { second }, results));
                pasted.Add((CRoom)results.Single());
            }

            // The second paste of the same name gets " (2)" appended, so names stay unique among
            // the pasted rooms.
            Assert.Equal(new[] { source.Name, source.Name + " (2)" }, pasted.Select(r => r.Name));
            foreach (CRoom copy in pasted)
            {
                Assert.Same(second, copy.getParent());
                Assert.Same(model, copy.Model);
                List<IObject> copyTree = copy.GetAllChildsCast<IObject>(), sourceTree = source.GetAllChildsCast<IObject>();
                Assert.Equal(sourceTree.Count, copyTree.Count);
                // Every pasted descendant has an ID that is not used by the source room or any of
                // its descendants.
                Assert.Empty(copyTree.Select(o => o.getId()).Intersect(sourceTree.Select(o => o.getId()).Append(source.getId())));
                // Every pasted object is registered in the model under its new ID.
                Assert.All(copyTree.Append(copy), o => Assert.Same(o, model.getObjectById(o.getId())));
                // All properties except Name must print the same as the source's.
                Assert.Equal(source.getProperties().Where(p => p.Name != "Name").Select(p => p.ToString()),
                    copy.getProperties().Where(p => p.Name != "Name").Select(p => p.ToString()));
                // та же горючая нагрузка: ссылка на вещество проекта, а не на его копию
                Assert.Same(substance, copy.GetAllChildsCast<ISingleSubstanceLoading>().Single().Substance);
            }
            // The substance was in the copied set, yet pasting added no substance, because the
            // copy links to the existing one.
            Assert.Equal(substances, model.getObjectsCast<ISubstance>().Count);

            // With the same 900 kg wood loading, the pasted room calculates category V2.
            pasted[0].UpdateCategory();
            Assert.Equal(TRoomCategory.rcV2, pasted[0].Category);

            // нагрузка, вещество которой ещё не выбрано: пустая ссылка не копируется и не вставляется
            IObject unfinished = create("CRoom", first);
            create("CSolidLoading", create("CPlacement", unfinished));
            // The set holds the room, the placement and the loading, and nothing else, because the
            // loading references no substance.
            Assert.Equal(3, copyToClipboard(unfinished).Count);
            var unfinishedResults = new List<IObject>();
            Assert.True((bool)call(paste, "PasteObjects", ClipboardBus.GetLastReadedDuplicate(), new[] { second }, unfinishedResults));
            // The pasted room has exactly two descendants, the placement and its loading.
            Assert.Equal(2, unfinishedResults.Single().GetAllChildsCast<IObject>().Count);
        }

        [Fact]
        public void DeactivatedPlacementLeavesTheCalculationUntilItIsActivated()
        {
            // Two placements hold 1200 kg and 50 kg of wood, so switching the heavy one off
            // changes the category.
            CRoom r = room(create("CBuilding"), wood(), 1200.0, 50.0);
            List<CPlacement> placements = r.getChildsCast<CPlacement>();
            IObject heavy = placements[0], loading = heavy.getChildsCast<IObject>()[0];
            var instrument = new DeactivateObjectInstrument { Model = model };
            instrument.initialize();

            // DeactivateObjectInstrument.select: IsEnabled текущего объекта меняется на обратное
            Assert.True((bool)call(instrument, "IsEnabledChangingAllowed", heavy));
            Assert.False((bool)call(instrument, "IsHaveDeactivatedParent", loading));
            // Switching off the placement also makes its child loading report IsEnabled false.
            placements[0].IsEnabled = false;
            Assert.False(((IDeactivatableObject)loading).IsEnabled);
            Assert.True((bool)call(instrument, "IsHaveDeactivatedParent", loading));
            r.UpdateCategory();
            // With only the 50 kg placement counted, the room falls to category V4.
            Assert.Equal(TRoomCategory.rcV4, r.Category);

            // группа: большинство неактивно (1 из 2) -> все становятся активными
            var group = new CGroupObject(placements.Cast<IObject>().ToList());
            // With one of the two placements off, the group's representative is a disabled one, so
            // the loop below enables both.
            var one = (IDeactivatableObject)call(instrument, "GetOneDeactivatableFromGroup", group);
            Assert.False(one.IsEnabled);
            foreach (IDeactivatableObject p in group.getObjects().Cast<IDeactivatableObject>()) p.IsEnabled = !one.IsEnabled;
            r.UpdateCategory();
            // Both placements count again, which gives category V1.
            Assert.Equal(TRoomCategory.rcV1, r.Category);

            // категория, заданная пользователем, запрещает менять активность участков помещения
            r.CategoryByUser = TRoomCategory.rcD;
            // Once the user has set a category, changing the activity of the room's placements is
            // refused.
            Assert.False((bool)call(instrument, "IsEnabledChangingAllowed", heavy));
        }

        [Fact]
        public void ChangeBlockMovesARoomIntoANewGroupOfAnotherBuilding()
        {
            IObject first = create("CBuilding"), second = create("CBuilding");
            CRoom r = room(first, wood(), 900.0);
            IObject placement = r.getChildsCast<IObject>()[0];
            var instrument = new ChangeBlockInstrument { Model = model };
            instrument.initialize();
            // castToParent returns the building for a room, and null for a placement or a group
            // that mixes a room and a placement.
            Assert.Same(first, call(instrument, "castToParent", r));
            Assert.Null(call(instrument, "castToParent", placement));
            Assert.Null(call(instrument, "castToParent", new CGroupObject(new List<IObject> { r, placement })));

            // ChangeBlockDialog: «Создать новую группу» «Склады» во втором здании
            call(instrument, "changeBlock", new List<IObject> { r }, second, true, "Склады");
            IObject block = r.getParent();
            // The room now sits in a new group named "Склады" directly under the second building.
            Assert.Equal(new IObject[] { second, block, r }, r.GetParentObjectsChain());
            Assert.Equal("Склады", block.Name);
            Assert.Empty(first.GetAllChildsCast<IRoom>());
            // The new group is registered in the model.
            Assert.Same(block, model.getObjectById(block.getId()));

            // один шаг отмены: помещение с участком возвращается в первое здание, повтор переносит его снова
            new UndoInstrument().select();
            Assert.Equal(new IObject[] { first, r }, r.GetParentObjectsChain());
            Assert.Same(placement, Assert.Single(r.getChildsCast<IObject>()));
            new RedoInstrument().select();
            Assert.Equal(new IObject[] { second, block, r }, r.GetParentObjectsChain());
        }

        [Fact]
        public void UndoRestoresAChangedPropertyAndADeletedRoomAndRedoRepeatsTheChange()
        {
            IObject building = create("CBuilding"), substance = wood();
            CRoom r = room(building, substance, 900.0);
            string id = r.getId();
            var undo = new UndoInstrument();
            var redo = new RedoInstrument();

            // панель свойств: PropertyEditor.apply
            IProperty square = r.getProperty("Square");
            // A direct setValue gives the starting value 123.456. Only the following parse call
            // records a memento.
            Assert.True(square.setValue(123.456));
            // The memento keeps 123.456 and the new value is 60, so one undo of this step brings
            // back 123.456.
            Assert.True(square.parseWithCheckSetMemento("60"));
            square.onValueChangedByUser();
            // DeleteObjectExecutor после подтверждения
            var removing = new List<IObject> { r };
            ((ITransactionModel)model).OnMemento(removing);
            model.removeObjects(removing);
            Assert.Null(model.getObjectById(id));
            // Removing the room also removes its placement and loading.
            Assert.DoesNotContain(model.getAllObjects(), o => o is IPlacement || o is ILoading);

            // The first undo restores the room under its building with Square 60. Its loading
            // still links to the original substance object.
            undo.select();
            var restored = (CRoom)model.getObjectById(id);
            Assert.Same(building, restored.getParent());
            Assert.Equal(60.0, restored.Square);
            Assert.Same(substance, restored.GetAllChildsCast<ISingleSubstanceLoading>().Single().Substance);
            restored.UpdateCategory();
            Assert.Equal(TRoomCategory.rcV2, restored.Category);

            // The second undo reverts the Square change, and redo applies 60 again.
            undo.select();
            Assert.Equal(123.456, restored.Square);
            redo.select();
            Assert.Equal(60.0, restored.Square);

            // «Указать категорию»: новое помещение - «рассчитать»; выбор «Д» отменяется
            IProperty byUser = restored.getProperty("CategoryByUser");
            // "рассчитать" is how the property prints when no category has been chosen by the
            // user.
            Assert.Equal("рассчитать", byUser.ToString());
            // Parsing "Д" sets rcD and records a memento, so one undo restores the unset value.
            Assert.True(byUser.parseWithCheckSetMemento("Д"));
            Assert.Equal(TRoomCategory.rcD, restored.CategoryByUser);
            undo.select();
            Assert.Equal("рассчитать", byUser.ToString());
            // создания объектов тоже записаны (их отмена удаляет объекты через DELETE_OBJECT)
            Assert.Contains("Создание объектов", ((ITransactionModel)model).GetUndoList());
        }

        [Fact]
        public async Task RoomsFromANamesListBecomeRoomsOfTheChosenBlock()
        {
            IObject building = create("CBuilding");
            var executor = new CreateRoomFromDescriptionExecutor();
            executor.initialize();

            // AddRoomFromDescriptionDialog, «только наименования»: перечень из экспликации
            RoomDescriptionResult result = await CreateRoomFromDescriptionExecutor.describeRooms("1. узловая 125/1,\r\n\r\n8. щитовая 127\r\n", true, CancellationToken.None);
            Assert.True(result.Success);
            // addRooms creates the rooms under the given building and returns them in list order.
            List<IObject> rooms = executor.addRooms(building, result.Rooms);

            Assert.Equal(new[] { "1. узловая 125/1", "8. щитовая 127" }, rooms.Select(o => o.Name));
            Assert.All(rooms, o =>
            {
                Assert.Same(building, o.getParent());
                Assert.Same(o, model.getObjectById(o.getId()));
                // Rooms made from names alone still get a positive area and a height of at least
                // 2.
                Assert.True(((IRoom)o).Square > 0 && ((IRoom)o).Height >= 2);
            });

            // полное описание разбирает только сервер FireCat: отказ и предложение создать помещения по наименованиям
            RoomDescriptionResult full = await CreateRoomFromDescriptionExecutor.describeRooms("Склад 12 × 8 м, высота 6 м, картон 200 кг", false, CancellationToken.None);
            // A full description cannot be handled in this mode. The result offers a retry with
            // names only and carries an error message.
            Assert.False(full.Success);
            Assert.True(full.CanRetryAsNames);
            Assert.False(string.IsNullOrEmpty(full.ErrorMessage));
        }

        [Theory]
        [InlineData("FireCategories;3;8;0", "", true)]
        [InlineData("FireCategories;3;7;0", "", false)]
        [InlineData("FireCategories;3;8;0", "FireCategories 3.8.0", false)]
        public void UpdateCheckReadsTheVersionListFromTheUrlSettingAndReportsANewerVersion(string line, string skipped, bool reported)
        {
            ParameterBus.setParameter("ProgramShortName", "FireCategories");
            ParameterBus.setParameter("ProgramVersion", 3);
            ParameterBus.setParameter("ProgramSubversion", 7);
            ParameterBus.setParameter("ProgramBuild", 0);
            ConfigBus.setParameter("SkipUpdatesVersion", skipped);

            // Binding to port 0 lets the system choose a free port. The listener is stopped so
            // HttpListener can take that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var server = new HttpListener { Prefixes = { url } };
            server.Start();
            // The server answers one request with a list in which another program's line comes
            // first. This checks that the checker picks the line of its own short name. The task
            // returns the request's User-Agent.
            Task<string> served = server.GetContextAsync().ContinueWith(t =>
            {
                HttpListenerContext context = t.Result;
                byte[] body = Encoding.UTF8.GetBytes("OtherProgram;9;9;9\n" + line + "\n");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return context.Request.UserAgent;
            });
            // The check reads the version list address from the UpdatesVersionUrl setting.
            ConfigBus.setParameter("UpdatesVersionUrl", url + "version.txt");

            // окно «Обновление» открывается из showNeedUpdateMessage: здесь её вызов останавливает отсутствие WPF
            int dialogs = 0;
            EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> onException = (s, e) =>
            {
                if (e.Exception is FileNotFoundException f && f.Message.Contains("PresentationFramework")) dialogs++;
            };
            // The handler sees every first-chance exception in the process until it is removed in
            // the finally block.
            AppDomain.CurrentDomain.FirstChanceException += onException;
            try
            {
                // App.ShowStartTips
                var query = new CQuery((int)QueryCode.CHECK_UPDATES, "url", ConfigBus.getParameter("UpdatesVersionUrl", string.Empty));
                query.setParameter("UpdatesUrl", "");
                MessageBus.sendQuery(query);
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException -= onException;
                // The skipped version is cleared so later tests start without it.
                ConfigBus.setParameter("SkipUpdatesVersion", "");
            }

            // Blocking on the server task also proves the check made exactly one request, sent
            // with the program's short name as User-Agent.
            Assert.Equal("FireCategories", served.Result);
            // A count above zero means the check tried to open the update window.
            Assert.Equal(reported, dialogs > 0);
        }
    }
}
