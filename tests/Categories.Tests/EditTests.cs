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
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using telrara.Project;

using categories.BaseClasses;
using categories.Executors;
using categories.Instruments;
using categories.Objects;

using Xunit;

namespace Categories.Tests
{
    /// <summary>
    /// Правка (J10), отмена и повтор (J11), помещения по описанию (J3), проверка обновлений (J13). Окна WPF здесь не открываются:
    /// тест делает то, что инструмент или исполнитель делает после своего окна, с введёнными в окно значениями.
    /// </summary>
    public class EditTests : IDisposable
    {
        private readonly TestProgram _program = new TestProgram();
        private IModel model => _program.Model;

        public void Dispose() => _program.Dispose();

        private static IObject create(string className, IObject parent = null, params object[] values)
        {
            var query = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", className);
            if (parent != null) query.setParameter("Parent", parent);
            MessageBus.sendQuery(query);
            IObject obj = query.getParameter<IObject>("Object");
            for (int i = 0; i < values.Length; i += 2)
                Assert.True(obj.setPropertyValue((string)values[i], values[i + 1]), className + "." + values[i]);
            return obj;
        }

        /// <summary>
        /// Закрытый метод инструмента (out-параметры возвращаются в args).
        /// </summary>
        private static object call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

        private IObject wood() => create("CSolid", model.getFirstObject<ISubstanceManager>() ?? create("CSubstanceManager"),
            "SubstanceName", "Древесина", "H", 20.0, "q", 12.0, "psi", 0.015);

        private CRoom room(IObject building, IObject substance, params double[] masses)
        {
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
            int substances = model.getObjectsCast<ISubstance>().Count;

            // CopyObjectInstrument.select -> ClipboardBus.Write: объект, потомки и объекты его ссылок
            var copied = (HashSet<IObject>)call(new CopyObjectInstrument(), "GetObjectsToWriteRecursive", source);
            Assert.Contains(substance, copied);
            var clipboard = new MemoryStream();
            new XmlObjectListSerializer().serialize(copied.ToList(), clipboard, _ => { });
            typeof(ClipboardBus).GetField("_memoryStream", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, clipboard);

            // PasteObjectInstrument.select под текущим вторым зданием, дважды
            var paste = new PasteObjectInstrument { Model = model };
            paste.initialize();
            var pasted = new List<CRoom>();
            for (int n = 0; n < 2; n++)
            {
                List<IObject> read = ClipboardBus.GetLastReadedDuplicate();
                IObject root = Assert.Single((HashSet<IObject>)call(paste, "GetRootObjects", read));
                object[] args = { root, second, null };
                Assert.True((bool)call(paste, "FindParentForObject", args));
                call(paste, "PasteRootObject", root, args[2]);
                MessageBus.sendQuery((int)QueryCode.FOCUS_OBJECT, "Object", root);
                Assert.Same(root, model.Cursor.Object);
                pasted.Add((CRoom)root);
            }

            Assert.Equal(new[] { source.Name, source.Name + " (2)" }, pasted.Select(r => r.Name));
            foreach (CRoom copy in pasted)
            {
                Assert.Same(second, copy.getParent());
                Assert.Same(model, copy.Model);
                List<IObject> copyTree = copy.GetAllChildsCast<IObject>(), sourceTree = source.GetAllChildsCast<IObject>();
                Assert.Equal(sourceTree.Count, copyTree.Count);
                Assert.Empty(copyTree.Select(o => o.getId()).Intersect(sourceTree.Select(o => o.getId()).Append(source.getId())));
                Assert.All(copyTree.Append(copy), o => Assert.Same(o, model.getObjectById(o.getId())));
                Assert.Equal(source.getProperties().Where(p => p.Name != "Name").Select(p => p.ToString()),
                    copy.getProperties().Where(p => p.Name != "Name").Select(p => p.ToString()));
                // та же горючая нагрузка: ссылка на вещество проекта, а не на его копию
                Assert.Same(substance, copy.GetAllChildsCast<ISingleSubstanceLoading>().Single().Substance);
            }
            Assert.Equal(substances, model.getObjectsCast<ISubstance>().Count);

            pasted[0].UpdateCategory();
            Assert.Equal(TRoomCategory.rcV2, pasted[0].Category);
        }
    }
}
