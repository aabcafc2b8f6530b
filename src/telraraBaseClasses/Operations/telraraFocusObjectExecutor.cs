using System.Collections.Generic;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;

namespace telrara.Operations
{
    /// <summary>
    /// Активирует объект (или группу объектов): делает его текущим, дерево объектов раскрывает ветки до него.
    /// Приложение регистрирует исполнитель своим наследником.
    /// </summary>
    public abstract class telraraFocusObjectExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)QueryCode.FOCUS_OBJECT);
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;
            object? value = query.getParameter<object>("Object");
            IObject? obj = value as IObject;
            if (value is List<IObject> objects)
                obj = objects.Count == 1 ? objects[0] : objects.Count > 1 ? new CGroupObject(objects) : null;
            if (obj == null) return;
            _model.Cursor.Object = obj;
            MessageBus.sendMessage((int)MessageCode.UPDATE_TREE_VIEW, obj);
        }
    }
}
