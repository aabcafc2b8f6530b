using System;
using System.Collections.Generic;

using telrara.Objects;


namespace telrara.Model
{
    /// <summary>
    /// Интерфейс модели.
    /// </summary>
    public interface IModel
    {
        void clear();

        /// <summary>
        /// updateParameters chooses whether the added object's parameters are updated as part of
        /// adding it.
        /// </summary>
        void addObject(IObject obj, bool updateParameters);

        void updateObjectParameters(IObject obj);

        /// <summary>
        /// Обновить параметры при копировании.
        /// </summary>
        void updateCopyObjectParameters(IObject obj);

        void removeObject(IObject obj);

        /// <summary>
        /// Получить все удаляемые объекты.
        /// </summary>
        List<IObject> GetRemovingObjects(List<IObject> objects);

        /// <summary>
        /// GetRemovingObjects gives the full set for a given list, which may differ from the list
        /// passed here.
        /// </summary>
        void removeObjects(List<IObject> objects);

        IObject? getObjectById(string id);

        List<IObject> getObjectsByClassNames(List<string> classNames);
        
        IObject? getFirstObjectByClassName(string className);

        List<T> getObjectsCast<T>();

        List<T> getObjectsCastSorted<T>()
            where T : IObject;

        T? getFirstObject<T>()
            where T : class, IObject;

        void getObjectsLinkPropertyLinks(List<IObject> removingObjects);

        List<IObject> getAllObjects();

        /// <summary>
        /// ClipboardBus calls this after deserializing into its own model and before getAllObjects,
        /// so links point at the restored copies.
        /// </summary>
        void restorePointers();

        /// <summary>
        /// Cached counterpart of getObjectById; clearObjectIdCache resets that cache.
        /// </summary>
        IObject? getObjectByIdCached(string id);

        void clearObjectIdCache();

        /// <summary>
        /// Возвращает объект по его имени (name - не Id).
        /// </summary>
        /// <param name="name">Имя объекта (name - не Id).</param>
        /// <returns>Найденный объект или null.</returns>
        IObject? getObjectByName(string name);

        /// <summary>
        /// Универсальный вариант getObjectByName с приведением к типу.
        /// </summary>
        T? getObjectByNameCast<T>(string name);

        void executeAfterLoad();

        IObject? getObjectPredicate(Func<IObject, bool> predicate);

        int getFreeNumericID(IObject obj);

        /// <summary>
        /// Установить время между автосохранениями в минутах.
        /// </summary>
        void SetTimeAutoSaveProject(int minutes);

        /// <summary>
        /// Pause and Resume act on the autosave interval set by SetTimeAutoSaveProject.
        /// </summary>
        void PauseTimeAutoSaveProject();
        void ResumeTimeAutoSaveProject();
        ICursor Cursor { get; set; }

        /// <summary>
        /// Объекты, которые запрещено удалять по тем или иным причинам.
        /// </summary>
        IDisposable ObjectsDeleteProtect(List<IObject> objects);
    }
}
