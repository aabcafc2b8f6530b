using System;
using System.Linq;

using telrara.Buses;
using telrara.Executors;
using telrara.Model;

using categories.Executors;
using categories.Model;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Categories.Tests
{
    /// <summary>
    /// Что запускает CMainController без окна: модель программы в ParameterBus и контроллер запросов
    /// с исполнителями нового проекта и создания объекта. Освобождение снимает контроллер с шины сообщений.
    /// </summary>
    public sealed class TestProgram : IDisposable
    {
        private readonly CQueryController _controller = new CQueryController();

        public TestProgram(params IExecutor[] executors)
        {
            Model = new CCategoriesModel();
            ParameterBus.setParameter("Model", Model);
            _controller.initialize(new IExecutor[] { new telraraCreateObjectExecutor(), new telraraModelExecutor(), new FocusObjectExecutor(),
                new telraraNewProjectExecutor(), new CCategoriesDefaultObjectsExecutor() }.Concat(executors).ToArray());
        }

        public IModel Model { get; }

        public void Dispose()
        {
            _controller.Dispose();
        }
    }
}
