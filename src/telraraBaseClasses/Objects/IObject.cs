using System;
using System.Collections.Generic;

using telrara.Model;


namespace telrara.Objects
{
    /// <summary>
    /// Интерфейс объекта.
    /// </summary>
    public interface IObject : ICloneable
    {
        /// <summary>
        /// Separate from construction; the factory and model decide when it is called.
        /// </summary>
        void initialize();

        void Destroy();

        /// <summary>
        /// Дефолтное имя. От этого имени уже генерируется отображаемое имя объекта в интерфейсе.
        /// </summary>
        string getDefaultName();

        string getName();

        string Name { get; set; }

        /// <summary>
        /// Read-only, unlike Name, which has a setter.
        /// </summary>
        string ObviousName { get; }

        void setName(string name);

        /// <summary>
        /// Идентификатор объекта. Используется для сериализации и десериализации объекта.
        /// </summary>
        string getId();

        /// <summary>
        /// Serialized references to other objects go through ids (see setParentId and
        /// restorePointers). Changing an id breaks references already written with the old one.
        /// </summary>
        void setId(string id);

        /// <summary>
        /// Получить родительский объект. Нельзя использовать при сериализации!
        /// </summary>
        IObject? getParent();

        IEnumerable<IObject> GetParentObjectsChain();

        /// <summary>
        /// Установить идентификатор родительского объекта. Используется при сериализации.
        /// </summary>
        void setParentId(string parentId);

        /// <summary>
        /// Получить идентификатор родительского объекта. Используется при сериализации.
        /// </summary>
        string getParentId();

        /// <summary>
        /// During serialization the parent is carried as an id through setParentId, because
        /// getParent must not be used there.
        /// </summary>
        void setParent(IObject? parent);

        void addChild(IObject child);

        void removeChild(IObject child);

        T? getPropertyValue<T>(string propertyName);

        IProperty? getProperty(string propertyName);

        T? getProperty<T>();

        T[] getProperties<T>();

        /// <summary>
        /// Returns a bool, so callers can detect that the value was not set.
        /// </summary>
        bool setPropertyValue(string propertyName, object? value);

        IProperty[] getProperties();

        void UpdatePropertiesCondition(bool bWithChilds = false);

        IObject? castToParent(IObject obj);

        IObject? getObject<T>();

        IObject? getObject(Func<IObject, bool>? match);

        /// <summary>
        /// Returns a non-nullable T, unlike getChildCast with a predicate, which may return null.
        /// </summary>
        T getObjectCast<T>();

        void getAllChilds(List<IObject> objects);
        /// <summary>
        /// continueSearching controls whether the search goes on below a matching object.
        /// </summary>
        void getAllChilds(List<IObject> objects, Func<IObject, bool>? predicate, bool continueSearching = true);

        void getAllChildsCast<T>(List<T> objects);
        List<T> GetAllChildsCast<T>();
        void getAllChildsCast<T>(List<T> objects, Func<T, bool> predicate);

        IObject? getChild<T>();

        /// <summary>
        /// Получить первый дочерний объект указанного типа.
        /// </summary>
        T getChildCast<T>();

        /// <summary>
        /// Получить непосредственный дочерний объект указанного типа.
        /// </summary>
        T getDirectChildCast<T>();

        /// <summary>
        /// Получить дочерний объект, включая глубокий поиск
        /// </summary>
        /// <param name="predicate">Фильтр для выбора конкретного объекта</param>
        /// <returns>Найденный объект или null</returns>
        T? getChildCast<T>(Func<T, bool> predicate);

        List<IObject> getAllChildsByClassNames(IEnumerable<string> classNames, bool continueSearching);

        /// <summary>
        /// isCanBeDeleted and isCanBeDeletedByUser are two separate checks; the setter changes only
        /// the first.
        /// </summary>
        bool isCanBeDeleted();

        void setCanBeDeleted(bool isCanBeDeleted);

        bool isCanBeDeletedByUser();

        /// <summary>
        /// Восстанавливает PropertyLink'и объекта и дочерних объектов после сериализации.
        /// </summary>
        void restorePointers(Func<string, IObject?> getObjectByIdFunc);

        /// <summary>
        /// afterLoad follows loading, and beforeRemove receives the whole set being removed in one
        /// operation.
        /// </summary>
        void afterLoad();

        void beforeRemove(List<IObject> removingObjects);

        /// <summary>
        /// cloneSelf sits alongside ICloneable.Clone and CloneWithoutAddingToModel; only the last
        /// states that the model is left unchanged.
        /// </summary>
        object cloneSelf();

        /// <summary>
        /// Возвращает объект, являющийся клоном (копией) данного объекта без добавления клона в модель.
        /// </summary>
        IObject CloneWithoutAddingToModel();

        /// <summary>
        /// Works together with ClonePrototypeObject, which may be set on cloning.
        /// </summary>
        void replaceClonePrototypeLinks();

        bool isDefaultSelectedObject();

        void afterSetParent();

        int getChildCount();

        List<T> getChildsCast<T>();

        /// <summary>
        /// getChildsCastSorted is the sorted variant; sortChild reorders the children themselves by
        /// the given comparison.
        /// </summary>
        List<T> getChildsCastSorted<T>();

        void sortChild(Comparison<IObject> comparition);

        /// <summary>
        /// Decides per property whether it is written when the object is serialized.
        /// </summary>
        bool isPropertySerializable(IProperty property);

        /// <summary>
        /// Позволяет включить или выключить отслеживание изменений в дочерних объектах.
        /// </summary>
        bool IsChangeNotificationEnabled { get; set; }

        /// <summary>
        /// Состояние модели.
        /// </summary>
        IModel? Model { get; set; }

        /// <summary>
        /// Позволяет включить или выключить индексирование по имени объекта в модели.
        /// </summary>
        bool IsNameIndexEnabled { get; set; }

        bool isVisible();

        /// <summary>
        /// Могут быть установлена ссылка при клонировании.
        /// </summary>
        IObject? ClonePrototypeObject { get; set; }

        /// <summary>
        /// Идентификатор, число
        /// </summary>
        int NumericID { get; set; }

        /// <summary>
        /// Проверка нужно ли использовать для объекта его NumericID   
        /// </summary>
        bool IsUseNumericID { get; set; }

        /// <summary>
        /// В дереве объектов, если это True, то при открытии сорса этот объект изначально будет отображён развёрнутым 
        /// </summary>
        bool IsTreeNodeExpandByDefault { get; }

        /// <summary>
        /// Копировать значения всех свойств у данного объекта у другого объекта, если его аналогичное свойство поддерживает такую операцию.
        /// </summary>
        /// <param name="cloneObject"></param>
        public void copyPropertyValues(IObject cloneObject);

        /// <summary>
        /// Копировать значения свойств у данного объекта у другого объекта, если его аналогичное свойство поддерживает такую операцию.
        /// Свойства, указанные параметром, не будут задействованы.
        /// </summary>
        /// <param name="copyObject"></param>
        public void copyPropertyValues(IObject copyObject, string[] ignoreNames);
    }
}
