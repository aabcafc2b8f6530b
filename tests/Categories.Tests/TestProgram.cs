using System;
using System.Linq;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

using categories.Executors;
using categories.Model;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Categories.Tests
{
    /// <summary>
    /// Что запускает CMainController без окна: модель программы в ParameterBus и контроллер запросов
    /// с исполнителями нового проекта и создания объекта, версия программы. Освобождение снимает контроллер с шины сообщений.
    /// </summary>
    public sealed class TestProgram : IDisposable
    {
        /// <summary>
        /// Each instance has its own controller, and Dispose removes it from the message bus.
        /// </summary>
        private readonly CQueryController _controller = new CQueryController();

        public TestProgram(params IExecutor[] executors)
        {
            // версия, как её задаёт App.SetProgramParameters по сборке FireCategories (3.7)
            foreach ((string name, object value) in new (string, object)[] { ("ProgramVersion", 3), ("ProgramSubversion", 7), ("ProgramVersionString", "3.07"), ("MinProgramVersionString", "1.00") })
                ParameterBus.setParameter(name, value);
            Model = new CCategoriesModel();
            ParameterBus.setParameter("Model", Model);
            // The default executors are registered first, then any executors passed in are
            // appended.
            _controller.initialize(new IExecutor[] { new telraraCreateObjectExecutor(), new telraraModelExecutor(), new FocusObjectExecutor(),
                new telraraNewProjectExecutor(), new CCategoriesDefaultObjectsExecutor() }.Concat(executors).ToArray());
        }

        public IModel Model { get; }

        /// <summary>
        /// Объект по имени класса через CREATE_OBJECT, как его создают инструменты; затем значения свойств (имя, значение, ...).
        /// </summary>
        public static IObject create(string className, IObject parent = null, params object[] values)
        {
            var query = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", className);
            // Parent is set only when one is given. Otherwise the query carries no Parent
            // parameter at all.
            if (parent != null) query.setParameter("Parent", parent);
            MessageBus.sendQuery(query);
            // The executor returns the new object in the query's Object parameter.
            IObject obj = query.getParameter<IObject>("Object");
            // The values are name/value pairs. An odd count throws, and each property must be
            // accepted.
            for (int i = 0; i < values.Length; i += 2)
                Assert.True(obj.setPropertyValue((string)values[i], values[i + 1]), className + "." + values[i]);
            return obj;
        }

        public void Dispose()
        {
            _controller.Dispose();
        }
    }
}
