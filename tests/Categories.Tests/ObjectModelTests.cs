/*
 * Exercises the object model with a small test object, TTestRoom, whose initialize binds typed
 * properties to its fields by field name or by ref. The tests cover property conversion, range
 * checks and change callbacks, text round trips and change messages on the global MessageBus. They
 * also cover the model's adding, finding, cloning and removing of object trees, creation by
 * CObjectFactory, a project package save and load, and undo and redo in CTransactionModel. An
 * object's properties exist only after initialize, which the room helper calls. factoryFor hands
 * the factory a model through the global ParameterBus and puts the old value back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using telrara.Buses;
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using telrara.Project;

using Xunit;

namespace Categories.Tests
{
    /// <summary>
    /// These values are read and written through an int property in TTestRoom, so First, Second and
    /// Third map to 0, 1 and 2.
    /// </summary>
    public enum TTestKind { First, Second, [System.ComponentModel.Description("третий"), telrara.FormerlySerializedAs("3-й")] Third }

    public class TTestBase : CObject
    {
        /// <summary>
        /// Declared one level above TTestRoom so that a property created there can be shown to bind
        /// a base-class field; NaN is its unset value.
        /// </summary>
        protected double _dP = double.NaN;
    }

    /// <summary>
    /// Небольшой объект для тестов модели: поля разных типов, как в объектах программы.
    /// </summary>
    internal class TTestRoom : TTestBase, IOrderedObject
    {
        /// <summary>
        /// _Length starts as NaN, the state the last undo returns to in the transaction test;
        /// _Square stays 100 and is used only by the Length callback to derive _Width.
        /// </summary>
        public double _Length = double.NaN, _Square = 100, _Width;
        /// <summary>
        /// _order is the single field behind both the Order property and IOrderedObject.Order.
        /// </summary>
        public int _Count, _order;
        public bool _Flag;
        public TTestKind _Kind;
        /// <summary>
        /// Starts equal to the first combo box item added in initialize.
        /// </summary>
        public KeyValuePair<string, int> _Mode = new("нет", 0);
        public IObject _Link;
        /// <summary>
        /// Set by the Length OnChange callback to the property that fired it.
        /// </summary>
        public object? LastChanged;
        /// <summary>
        /// Counts afterRemoveChild calls; the removal test expects one on the parent of the removed
        /// branch.
        /// </summary>
        public int RemovedChildren;

        public int Order { get => _order; set => _order = value; }

        /// <summary>
        /// Base for generated names: the first unnamed object added to a model becomes "Помещение
        /// 1".
        /// </summary>
        public override string getDefaultName() => "Помещение";

        public override void initialize()
        {
            // The base initialize runs before any of the properties below are added.
            base.initialize();
            // The range 1..50 rejects 60 in the tests. After a valid write the callback recomputes
            // _Width = _Square / _Length, for example 100 / 20 = 5, which shows the field already
            // holds the new value when OnChange runs.
            addProperty(new CDoubleProperty("Length", this, "_Length") { MinValue = 1, MaxValue = 50, OnChange = p => { LastChanged = p; _Width = _Square / _Length; } });
            // Format shapes only the text form: 1/3 prints with at most two decimals, while the
            // stored double keeps full precision through a project file.
            addProperty(new CDoubleProperty("dP", this, nameof(_dP)) { Format = "0.##" });
            addProperty(new CIntProperty("Count", this, "_Count"));
            // Bound by ref instead of by field name; later direct writes to _order are still seen
            // through the property.
            addProperty(new CIntProperty("Order", this, ref _order));
            addProperty(new CBoolProperty("Flag", this, "_Flag"));
            // An int property over an enum field: setting 2 stores Third, and reading Second gives
            // 1.
            addProperty(new CIntProperty("Kind", this, "_Kind"));
            // Items map a key string to an int; the field stores the whole key and value pair.
            var mode = new CComboBoxProperty("Mode", this, "_Mode");
            mode.Items.Add("нет", 0);
            mode.Items.Add("да", 1);
            addProperty(mode);
            addProperty(new CLinkProperty("Link", this, "_Link"));
        }

        /// <summary>
        /// Counts calls so the removal test can see that the parent was told about the removed
        /// child.
        /// </summary>
        public override void afterRemoveChild() => RemovedChildren++;
    }

    public class ObjectModelTests
    {
        /// <summary>
        /// Initializes before naming and parenting so the properties exist; the object is added to
        /// a model only when one is given, after its parent is set.
        /// </summary>
        private static TTestRoom room(IModel? model = null, IObject? parent = null, string name = "")
        {
            var r = new TTestRoom();
            r.initialize();
            r.setName(name);
            r.setParent(parent);
            model?.addObject(r, true);
            return r;
        }

        /// <summary>
        /// The factory keeps the model it sees during initialize: objects it creates later still
        /// land in that model after the previous parameter value is restored here.
        /// </summary>
        private static CObjectFactory factoryFor(IModel model)
        {
            IModel? stored = ParameterBus.getParameter<IModel>("Model", null);
            ParameterBus.setParameter("Model", model);
            var factory = new CObjectFactory();
            factory.initialize();
            ParameterBus.setParameter("Model", stored);
            return factory;
        }

        [Fact]
        public void PropertiesReadAndWriteTheBackingFields()
        {
            TTestRoom r = room();
            IProperty length = r.getProperty("Length")!;

            // Поле базового класса, перечитывание после прямой записи, поле записано до OnChange, OnChange получает свойство.
            r.getProperty("dP")!.setValue(2.5);
            Assert.Equal(2.5, r.getPropertyValue<double>("dP"));
            // A direct field write is visible at once, so the property reads its field on every
            // call.
            r._Count = 7;
            Assert.Equal(7, r.getProperty("Count")!.getValueAsObject());
            // An int 20 is accepted by a double property.
            Assert.True(r.setPropertyValue("Length", 20));
            Assert.Equal(5, r._Width);
            Assert.Same(length, r.LastChanged);
            r._order = 3;
            Assert.Equal(3, r.getPropertyValue<int>("Order"));

            // Вне диапазона и неразбираемое значение: false, поле не меняется, есть текст ошибки.
            Assert.False(length.setValue(60.0));
            Assert.False(length.setValue("abc"));
            Assert.NotEmpty(length.GetParseError());
            // Neither 60, above MaxValue 50, nor "abc" changed the field from its last good value
            // of 20.
            Assert.Equal(20, r._Length);

            // Преобразования: строка -> число (и с запятой), строка -> bool, int <-> enum, выбор из списка, ссылка.
            Assert.True(length.setValue("12,5"));
            // The decimal comma in "12,5" was accepted; the standalone property below also takes a
            // decimal point.
            Assert.Equal(12.5, r._Length);
            Assert.True(r.setPropertyValue("Flag", "True"));
            Assert.True(r._Flag);
            Assert.True(r.setPropertyValue("Kind", 2));
            Assert.Equal(TTestKind.Third, r._Kind);
            r._Kind = TTestKind.Second;
            Assert.Equal(1, r.getProperty("Kind")!.getValueAsObject());
            Assert.True(r.setPropertyValue("Mode", new KeyValuePair<string, int>("да", 1)));
            Assert.True(r.setPropertyValue("Mode", 0));
            Assert.Equal("нет", r._Mode.Key);
            // Text matching no item key is rejected.
            Assert.False(r.setPropertyValue("Mode", "может быть"));
            ((CComboBoxProperty)r.getProperty("Mode")!).Items.Add("третий", 2);
            // "3-й" is not an item key; the only link in this file between it and the item
            // "третий" is the pair of attributes on TTestKind.Third.
            Assert.True(r.setPropertyValue("Mode", "3-й"));
            Assert.Equal(new KeyValuePair<string, int>("третий", 2), r._Mode);
            TTestRoom other = room();
            // A link can point to an object that belongs to no model.
            Assert.True(r.setPropertyValue("Link", other));
            Assert.Same(other, r._Link);
            // An unknown property name gives false rather than an exception.
            Assert.False(r.setPropertyValue("Missing", 1));

            // Свойство без объекта (форматирование и проверка значения).
            var standalone = new CDoubleProperty { MinValue = -60, MaxValue = 100, Format = "0.#" };
            // The property has no object, so the range and format checks work with no backing
            // field; 120 is above MaxValue 100.
            Assert.False(standalone.setValue("120"));
            Assert.True(standalone.setValue("21.25"));
            Assert.Equal(21.25, standalone.getValue());
        }

        [Fact]
        public void TextOfPropertiesRoundTrips()
        {
            var model = new CModel();
            TTestRoom target = room(model, name: "Цель");
            TTestRoom a = room(model, name: "А");
            // 1.1 + 2.2 is 3.3000000000000003 as a double, so the exact equality below needs the
            // text form to keep every digit.
            a._Length = 1.1 + 2.2; a._Flag = true; a._Kind = TTestKind.Third; a._Mode = new("да", 1); a._Link = target;
            TTestRoom b = room(model);
            // Each property's text is parsed by the property of b with the same name; the name
            // serves as the assertion message.
            foreach (IProperty p in a.getProperties())
                Assert.True(b.getProperty(p.Name)!.parse(p.ToString()), p.Name);
            Assert.Equal(a.getProperties().Select(p => p.ToString()), b.getProperties().Select(p => p.ToString()));
            Assert.Equal(a._Length, b._Length);
            // The link text resolves back to the same object, which relies on both objects being
            // in one model.
            Assert.Same(target, b._Link);
            Assert.Equal(TTestKind.Third, b._Kind);
        }

        [Fact]
        public void ChangeNotificationsHonourTheObjectSwitch()
        {
            var model = new CModel();
            TTestRoom r = room(model);
            var received = new List<IProperty>();
            // The filter keeps only messages about r, since the bus is global and other objects
            // may post the same code.
            object? handle = MessageBus.subscribeToMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, m => { if (m is IProperty p && p.LinkedObject == r) received.Add(p); });
            // The finally block unsubscribes, so the handler does not outlive the test on the
            // global bus.
            try
            {
                r.setPropertyValue("Count", 1);
                r.IsChangeNotificationEnabled = false;
                // Notifications are switched off, so this change posts nothing.
                r.setPropertyValue("Count", 2);
                Assert.Equal(new[] { r.getProperty("Count") }, received);
            }
            finally { MessageBus.unsubscribeFromMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, handle); }
        }

        [Fact]
        public void ModelAddsFindsRemovesAndClonesSubtrees()
        {
            var model = new CModel();
            // The tree is built outside the model and added node by node; inner links to second,
            // which sits in a sibling branch.
            TTestRoom building = room(name: "Здание");
            TTestRoom first = room(parent: building), second = room(parent: building, name: "Второе");
            TTestRoom inner = room(parent: first);
            inner._Link = second;
            foreach (IObject o in new IObject[] { building, first, second, inner }) model.addObject(o, true);

            Assert.Equal(4, model.getAllObjects().Count);
            Assert.Equal("Помещение 1", first.Name);
            Assert.Same(model, inner.Model);
            Assert.Same(inner, model.getObjectById(inner.getId()));
            Assert.Same(second, model.getObjectByName("Второе"));
            Assert.Same(building, model.getFirstObjectByClassName("TTestRoom"));
            // The chain starts at the root and ends with the object itself.
            Assert.Equal(new IObject[] { building, first, inner }, inner.GetParentObjectsChain());

            // Копия поддерева: новые идентификаторы, те же значения, ссылка внутри поддерева указывает на копию.
            inner._Count = 5;
            // Only inner has _Count 5, which identifies its copy below; Clone adds a copy of each
            // of the four nodes to the model, so 4 + 4 = 8.
            var copy = (TTestRoom)building.Clone();
            Assert.Equal(8, model.getAllObjects().Count);
            Assert.NotEqual(building.getId(), copy.getId());
            Assert.Same(building, copy.ClonePrototypeObject);
            var copyInner = copy.getChildCast<TTestRoom>(x => x._Count == 5)!;
            // The copied link points to the copy of second, not to the original.
            Assert.Same(copy.getChildsCast<TTestRoom>().Single(x => x.Name == "Второе"), copyInner._Link);

            // Удаление с потомками: родитель узнаёт об удалении ребёнка.
            model.removeObject(first);
            // first and its child inner leave together: 8 - 2 = 6.
            Assert.Equal(6, model.getAllObjects().Count);
            Assert.Null(model.getObjectById(inner.getId()));
            Assert.Equal(1, building.RemovedChildren);
            Assert.Equal(new IObject[] { second }, building.getChildsCast<IObject>());
            // The removed branch keeps its own parent links.
            Assert.Same(first, inner.getParent());
        }

        [Fact]
        public void FactoryCreatesInitializedObjectsInTheProgramModel()
        {
            var model = new CModel();
            CObjectFactory factory = factoryFor(model);
            IObject obj = factory.createObject("TTestRoom");
            Assert.IsType<TTestRoom>(obj);
            Assert.NotNull(obj.getProperty("Length"));
            Assert.Same(model, obj.Model);
            Assert.Equal("Помещение 1", obj.Name);
            // An unknown class name gives null rather than throwing.
            Assert.Null(factory.createObject("CNoSuchClass"));
        }

        [Fact]
        public void ProjectPackageRoundTripRestoresTreeValuesAndLinks()
        {
            var model = new CModel();
            TTestRoom building = room(model, name: "Здание");
            TTestRoom target = room(model, building, "Цель"), source = room(model, building, "Источник");
            // dP is set through its property to 1/3, so its formatted text and its stored value
            // differ later.
            source._Length = 12.5; source.setPropertyValue("dP", 1.0 / 3); source._Kind = TTestKind.Second; source._Mode = new("да", 1); source._Link = target;
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".categories");
            try
            {
                using (var objects = new MemoryStream())
                {
                    // All objects go into one XML stream, which is stored as the single part
                    // /objects.xml of a new package.
                    new XmlObjectListSerializer().serialize(model.getAllObjects(), objects, null);
                    new ProjectPackageManager().saveToNewPackage(file, "/objects.xml", objects);
                }
                string folder = Directory.CreateTempSubdirectory().FullName;
                // Only objects.xml is extracted, into a fresh temp folder.
                new ProjectPackageManager().extractParts(file, folder, new[] { "objects.xml" }, new[] { "objects.xml" });

                // A fresh model; the serializer below builds objects with a factory bound to it,
                // so the loaded objects land there.
                var loaded = new CModel();
                using (FileStream stream = File.OpenRead(Path.Combine(folder, "objects.xml")))
                    new XmlObjectListSerializer(factoryFor(loaded)).deserialize(stream, null);

                // Ids survive the round trip, so objects are looked up by the ids of the
                // originals.
                var copy = (TTestRoom)loaded.getObjectById(source.getId())!;
                Assert.Equal(3, loaded.getAllObjects().Count);
                Assert.Same(loaded.getObjectById(building.getId()), copy.getParent());
                // Child order is kept: target was added before source.
                Assert.Equal(new[] { "Цель", "Источник" }, copy.getParent()!.getChildsCast<IObject>().Select(o => o.Name));
                Assert.Same(loaded.getObjectById(target.getId()), copy._Link);
                Assert.Equal(source.getProperties().Select(p => p.ToString()), copy.getProperties().Select(p => p.ToString()));
                // Вывод — по формату свойства, в проекте — без потери точности.
                Assert.Equal((1.0 / 3).ToString("0.##"), copy.getProperty("dP")!.ToString());
                // The text above used the "0.##" format, yet the value read back is exactly 1/3.
                Assert.Equal(1.0 / 3, copy.getPropertyValue<double>("dP"));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void TransactionModelUndoesAndRedoesUserEdits()
        {
            var model = new CTransactionModel();
            TTestRoom r = room(model, name: "Помещение");
            IProperty length = r.getProperty("Length")!, count = r.getProperty("Count")!;
            // An edit outside a transaction block is its own undo step.
            Assert.True(length.parseWithCheckSetMemento("10"));
            // Edits inside the block form a single undo step.
            using (CStartTransactionModel.Transaction(model))
            {
                Assert.True(length.parseWithCheckSetMemento("20"));
                Assert.True(count.parseWithCheckSetMemento("3"));
                // 500 is out of range: the call returns false and nothing is recorded for it.
                Assert.False(length.parseWithCheckSetMemento("500"));
            }
            // Two steps: the lone edit and the transaction.
            Assert.Equal(2, model.GetUndoList().Count);

            // One undo reverts both edits of the transaction, back to 10 and 0.
            model.Undo();
            Assert.Equal((10.0, 0), (r._Length, r._Count));
            model.Undo();
            // The second undo returns Length to its initial NaN.
            Assert.True(double.IsNaN(r._Length));
            Assert.Equal(2, model.GetRedoList().Count);
            model.Redo();
            model.Redo();
            Assert.Equal((20.0, 3), (r._Length, r._Count));
            // After two redos nothing is left to redo.
            Assert.Empty(model.GetRedoList());
        }
    }
}
