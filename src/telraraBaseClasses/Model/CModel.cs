/*
 * Keeps every project object in one flat list, together with a lazily built id-to-object cache, a
 * set of objects shielded from deletion, a cursor and an autosave timer. Adding and removing
 * objects set the shared "IsModelChanged" flag on ParameterBus, but only when this instance is the
 * one registered there as "Model". The id cache is dropped to null whenever objects are removed or
 * cleared, and is rebuilt on the next id lookup. Each cached hit is checked against the list
 * before it is returned. The timer callback runs off the main thread and hands the save request to
 * the main thread through MessageBus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary>
    /// Модель: плоский список всех объектов проекта (дерево задают сами объекты), курсор, автосохранение.
    /// </summary>
    public class CModel : IModel
    {
        /// <summary>
        /// Kept in insertion order. Lookups by name, class name or type return the first match in
        /// this order.
        /// </summary>
        protected List<IObject> _objects = new List<IObject>();
        /// <summary>
        /// Null means stale. getObjectByIdCached rebuilds the cache from _objects on its next call.
        /// </summary>
        private Dictionary<string, IObject>? _idCache;
        /// <summary>
        /// GetRemovingObjects filters out the objects in this set. Entries are added and removed
        /// only through the tokens that ObjectsDeleteProtect returns.
        /// </summary>
        private readonly HashSet<IObject> _deleteProtected = new HashSet<IObject>();
        private Timer? _autoSaveTimer;
        /// <summary>
        /// Nesting counter for autosave pauses. While it is above zero, autoSave does nothing, so
        /// each PauseTimeAutoSaveProject needs a matching ResumeTimeAutoSaveProject.
        /// </summary>
        private int _autoSavePauses;

        public CModel() { }

        public ICursor Cursor { get; set; } = new CCursor();

        public virtual void clear()
        {
            // Only objects still pointing at this model are detached, so an object already moved
            // to another model keeps that link.
            foreach (IObject o in _objects) if (o.Model == this) o.Model = null;
            _objects.Clear();
            _idCache = null;
            Cursor.Object = null;
        }

        /// <summary>
        /// Добавляет объект (без потомков: их добавляет вызывающий, см. PasteObjectInstrument, McpProjectFileWriter);
        /// повторное добавление пропускается, занятый идентификатор заменяется новым.
        /// updateParameters: дать имя по умолчанию (если имени нет) и NumericID.
        /// </summary>
        public void addObject(IObject obj, bool updateParameters)
        {
            if (obj == null) return;
            if (!_objects.Contains(obj))
            {
                // On an id clash the incoming object gets a fresh GUID before it is stored, which
                // keeps ids unique within the list.
                if (getObjectById(obj.getId()) != null) obj.setId(Guid.NewGuid().ToString());
                _objects.Add(obj);
                // When the cache is null nothing is added here, because the next lookup rebuilds
                // the cache with this object included.
                _idCache?.TryAdd(obj.getId(), obj);
                obj.Model = this;
                setChanged();
            }
            // Runs even when the object was already present, so a repeated call can still fill in
            // a missing name or NumericID.
            if (updateParameters) updateObjectParameters(obj);
        }

        public void updateObjectParameters(IObject obj)
        {
            if (string.IsNullOrWhiteSpace(obj.getName()))
            {
                string name = obj.getDefaultName();
                // Taken from objects of every type. For example, if "Точка 1" and "Точка 2" exist,
                // the empty-named object becomes "Точка 3".
                var names = new HashSet<string>(_objects.Where(o => o != obj).Select(o => o.Name));
                int n = 1;
                while (names.Contains($"{name} {n}")) n++;
                obj.setName($"{name} {n}");
            }
            // A NumericID that is already non-zero is kept. Only zero is treated as unassigned.
            if (obj.IsUseNumericID && obj.NumericID == 0) obj.NumericID = getFreeNumericID(obj);
        }

        public void updateCopyObjectParameters(IObject obj)
        {
            string name = obj.getName();
            var names = new HashSet<string>(_objects.Where(o => o != obj && o.GetType() == obj.GetType()).Select(o => o.Name));
            // Only objects of the same type are compared, and each attempt is built from the
            // original name. For example, if "A" and "A (2)" are taken, the loop tries "A (2)" and
            // then settles on "A (3)".
            for (int n = 2; names.Contains(obj.Name); n++) obj.setName($"{name} ({n})");
            // Unlike updateObjectParameters, a copy always gets a new NumericID, even when it
            // already has one.
            if (obj.IsUseNumericID) obj.NumericID = getFreeNumericID(obj);
        }

        public void removeObject(IObject obj) => removeObjects(new List<IObject> { obj });

        /// <summary>
        /// Удаляемые объекты вместе с потомками (кроме защищённых от удаления).
        /// </summary>
        public List<IObject> GetRemovingObjects(List<IObject> objects)
        {
            var result = new List<IObject>();
            // Null and protected entries are skipped. The filter passed to getAllChilds rejects
            // children already collected or protected, so duplicates do not occur.
            foreach (IObject o in objects.Where(o => o != null && !_deleteProtected.Contains(o)))
            {
                if (!result.Contains(o)) result.Add(o);
                o.getAllChilds(result, c => !result.Contains(c) && !_deleteProtected.Contains(c));
            }
            return result;
        }

        public void removeObjects(List<IObject> objects)
        {
            List<IObject> removing = GetRemovingObjects(objects);
            // beforeRemove is called on every object before any of them is detached, so each one
            // sees the full removal set.
            foreach (IObject o in removing) o.beforeRemove(removing);
            foreach (IObject o in removing)
            {
                // Only links to parents outside the removal set are cut. Links inside a removed
                // subtree stay intact.
                if (o.getParent() is IObject parent && !removing.Contains(parent)) o.setParent(null);
                _objects.Remove(o);
                o.Model = null;
            }
            _idCache = null;
            // Resetting the cursor sends CURSOR_CHANGED with null, so observers stop pointing at a
            // removed object.
            if (Cursor.Object != null && removing.Contains(Cursor.Object)) Cursor.Object = null;
            setChanged();
        }

        public IObject? getObjectById(string id) => getObjectByIdCached(id);

        public IObject? getObjectByIdCached(string id)
        {
            // A null id returns null without building the cache.
            if (id == null) return null;
            if (_idCache == null)
            {
                _idCache = new Dictionary<string, IObject>();
                foreach (IObject o in _objects) _idCache.TryAdd(o.getId(), o);
            }
            // A cached entry is trusted only if the object still has that id and is still in the
            // list. Otherwise a linear search runs and its result refreshes the entry, which
            // covers ids changed by setId after caching.
            if (_idCache.TryGetValue(id, out IObject? obj) && obj.getId() == id && _objects.Contains(obj)) return obj;
            obj = _objects.Find(o => o.getId() == id);
            if (obj != null) _idCache[id] = obj;
            return obj;
        }

        public void clearObjectIdCache() => _idCache = null;

        public List<IObject> getObjectsByClassNames(List<string> classNames) => _objects.Where(o => classNames.Contains(o.GetType().Name)).ToList();
        public IObject? getFirstObjectByClassName(string className) => _objects.Find(o => o.GetType().Name == className);
        public List<T> getObjectsCast<T>() => _objects.OfType<T>().ToList();

        public virtual List<T> getObjectsCastSorted<T>() where T : IObject
        {
            List<T> list = getObjectsCast<T>();
            list.Sort((x, y) => compareOrdered(x, y));
            return list;
        }

        public virtual T? getFirstObject<T>() where T : class, IObject => _objects.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Ссылки свойств на удаляемые объекты связанные объекты не удаляют: список не пополняется.
        /// </summary>
        public void getObjectsLinkPropertyLinks(List<IObject> removingObjects) { }

        public List<IObject> getAllObjects() => new List<IObject>(_objects);

        public void restorePointers()
        {
            // Iterates over a snapshot, so the list may change during the restorePointers
            // callbacks without breaking the loop.
            foreach (IObject o in _objects.ToList()) o.restorePointers(getObjectById);
        }

        public IObject? getObjectByName(string name) => _objects.Find(o => o.Name == name);
        public T? getObjectByNameCast<T>(string name) => _objects.OfType<T>().FirstOrDefault(o => ((IObject)o!).Name == name);

        public virtual void executeAfterLoad()
        {
            foreach (IObject o in _objects.ToList()) o.afterLoad();
        }

        public IObject? getObjectPredicate(Func<IObject, bool> predicate) => _objects.FirstOrDefault(predicate);

        /// <summary>
        /// Takes the largest NumericID among other objects of the same type and adds one, so gaps
        /// are not reused. For example, existing ids 1, 2 and 5 give 6, and no other objects give
        /// 1.
        /// </summary>
        public int getFreeNumericID(IObject obj) =>
            _objects.Where(o => o != obj && o.GetType() == obj.GetType()).Select(o => o.NumericID).DefaultIfEmpty(0).Max() + 1;

        /// <summary>
        /// Автосохранение: раз в minutes минут, если проект изменён и уже имеет файл, отправляется SAVE_PROJECT с IsAutoSaveProject.
        /// 0 - выключить.
        /// </summary>
        public void SetTimeAutoSaveProject(int minutes)
        {
            _autoSaveTimer?.Dispose();
            // Any previous timer is disposed first. The period is minutes × 60000 ms, and the
            // first tick fires only after one full period; for example, 5 gives 300000 ms.
            _autoSaveTimer = minutes > 0 ? new Timer(_ => autoSave(), null, minutes * 60000, minutes * 60000) : null;
        }

        private void autoSave()
        {
            // Skipped while paused, when nothing has changed, or when the project has no file name
            // yet.
            if (_autoSavePauses > 0 || !ParameterBus.getParameter("IsModelChanged", false)
                || string.IsNullOrEmpty(ParameterBus.getParameter("ProjectFileName", string.Empty))) return;
            var query = new CQuery((int)QueryCode.SAVE_PROJECT);
            query.setParameter("IsAutoSaveProject", true);
            MessageBus.sendQueryInMainThread(query);
        }

        /// <summary>
        /// Interlocked is used because the timer thread reads this counter while the UI thread
        /// changes it.
        /// </summary>
        public void PauseTimeAutoSaveProject() => Interlocked.Increment(ref _autoSavePauses);
        public void ResumeTimeAutoSaveProject() => Interlocked.Decrement(ref _autoSavePauses);

        public IDisposable ObjectsDeleteProtect(List<IObject> objects)
        {
            // Only objects that were newly added to the set are remembered, so disposing this
            // token does not unprotect objects held by an earlier token.
            var added = objects.Where(o => _deleteProtected.Add(o)).ToList();
            return new CDisposable(() => added.ForEach(o => _deleteProtected.Remove(o)));
        }

        /// <summary>
        /// Отмечает изменение проекта (ParameterBus "IsModelChanged"), если это модель программы.
        /// </summary>
        internal void setChanged()
        {
            // Other CModel instances, such as temporary ones, never set the changed flag.
            if (ParameterBus.getParameter<IModel>("Model", null) == this) ParameterBus.setParameter("IsModelChanged", true);
        }

        /// <summary>
        /// Порядок объектов: IOrderedObject.Order, затем имя.
        /// </summary>
        internal static int compareOrdered(IObject? x, IObject? y)
        {
            // Null sorts before any object, and two nulls are equal.
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            // Objects that are not IOrderedObject get int.MinValue, so they sort before ordered
            // ones. Ties fall back to Name, compared using the current culture.
            int res = ((x as IOrderedObject)?.Order ?? int.MinValue).CompareTo((y as IOrderedObject)?.Order ?? int.MinValue);
            return res != 0 ? res : string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
        }

        private sealed class CDisposable : IDisposable
        {
            private Action? _dispose;
            public CDisposable(Action dispose) => _dispose = dispose;
            /// <summary>
            /// Clearing the action makes a second Dispose a no-op.
            /// </summary>
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }

    /// <summary>
    /// Курсор модели: текущий (выделенный) объект; смена объекта рассылает MessageCode.CURSOR_CHANGED.
    /// </summary>
    public class CCursor : ICursor
    {
        private IObject? _object;

        public IObject? Object
        {
            get => _object;
            set
            {
                // Assigning the same object again sends no message.
                if (_object == value) return;
                _object = value;
                MessageBus.sendMessage((int)MessageCode.CURSOR_CHANGED, value);
            }
        }
    }
}
