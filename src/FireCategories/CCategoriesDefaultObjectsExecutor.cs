using telrara.Buses;
using telrara.Executors;
using telrara.Info;

namespace categories.Executors
{
    /// <summary>
    /// Объекты, которые есть в каждом проекте «Категорий»: менеджер веществ и настройки проекта.
    /// Создаются для нового проекта (запрос CREATE_DEFAULT_OBJECTS), если их ещё нет.
    /// </summary>
    public class CCategoriesDefaultObjectsExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)QueryCode.CREATE_DEFAULT_OBJECTS);
        }

        public override void execute(IQuery query)
        {
            foreach (string className in new[] { "CSubstanceManager", "CProjectSettings" })
                if (_model.getFirstObjectByClassName(className) == null)
                    MessageBus.sendQuery((int)QueryCode.CREATE_OBJECT, "ClassName", className);
        }
    }
}
