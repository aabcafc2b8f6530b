using telrara.Buses;
using telrara.Executors;
using telrara.Model;

using categories.Model;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Categories.Tests
{
    /// <summary>
    /// Что запускает CMainController без окна: модель программы и контроллер запросов с найденными исполнителями.
    /// Запускается один раз (шина сообщений общая); каждый тест получает пустую модель.
    /// </summary>
    public static class TestProgram
    {
        private static IModel? _model;

        public static IModel Start()
        {
            lock (typeof(TestProgram))
            {
                if (_model == null)
                {
                    _model = new CCategoriesModel();
                    ParameterBus.setParameter("Model", _model);
                    new CQueryController().initialize();
                }
            }
            ParameterBus.setParameter("Model", _model);
            _model.Cursor.Object = null;
            _model.clear();
            return _model;
        }
    }
}
