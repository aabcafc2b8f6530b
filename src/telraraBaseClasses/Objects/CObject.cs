/*
 * Implements the model object: a GUID id, a two-way parent/child tree and a list of named
 * properties, each bound to a field of the object. setParent, addChild and removeChild call one
 * another so that both sides of a link stay in step, and early returns stop the calls from
 * repeating. Properties exist only after initialize() runs, and setName, getPropertyValue, copying
 * and cloning all work through that list. Cloning runs in this order: cloneSelf copies the
 * property values, CloneWithoutAddingToModel repeats this down the children,
 * replaceClonePrototypeLinks points copied links at the copies, and Clone finally registers the
 * whole copy in the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using telrara.Model;

namespace telrara.Objects
{
    /// <summary>
    /// Базовый объект модели: идентификатор (GUID), дерево родитель/дети, список свойств, связанных с полями.
    /// </summary>
    public class CObject : IObject
    {
        /// <summary>
        /// The live parent link; getParentId and the tree walks read it before the stored
        /// _parentId.
        /// </summary>
        protected IObject _parent;
        protected IModel _model;
        protected string _name = string.Empty;
        /// <summary>
        /// Names are unique within this list because addProperty replaces any property with the
        /// same name.
        /// </summary>
        protected List<IProperty> _properties = new List<IProperty>();
        private readonly List<IObject> _childs = new List<IObject>();
        /// <summary>
        /// Each instance gets a fresh GUID string here, so a clone never shares an id with its
        /// source unless setId overwrites it.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        /// <summary>
        /// Holds a parent id set through setParentId while no parent object is attached; setParent
        /// keeps it equal to the parent's id.
        /// </summary>
        private string _parentId = string.Empty;
        private int _numericID;
        private bool _canBeDeleted = true;
        private bool _canBeDeletedByUser = true;

        public CObject() { }

        /// <summary>
        /// Создаёт базовые свойства "Name" и "NumericID"; наследники вызывают base.initialize() первым.
        /// </summary>
        public virtual void initialize()
        {
            // Both properties are bound by field name through nameof, so renaming _name or
            // _numericID keeps the binding intact.
            addProperty(new CStringProperty("Name", this, nameof(_name)) { DisplayName = "Наименование", Category = "00_Name", Order = -1 });
            addProperty(new CIntProperty("NumericID", this, nameof(_numericID)) { IsVisible = false, IsReadOnly = true });
        }

        /// <summary>
        /// Detaches only this object from its parent; its children keep this object as their
        /// parent.
        /// </summary>
        public virtual void Destroy()
        {
            // The parent's removeChild calls setParent(null) on this object, which already clears
            // _parent and calls afterSetParent.
            _parent?.removeChild(this);
            _parent = null;
            _model = null;
        }

        #region Имя, идентификатор

        public virtual string getDefaultName() => GetType().Name;
        public string getName() => _name;
        public string Name { get => _name; set => setName(value); }
        public virtual string ObviousName => Name;
        public override string ToString() => ObviousName;

        /// <summary>
        /// Once initialize has run, the name is written through the "Name" property, so that
        /// property's own setValue logic applies; before that the field is set directly. A null
        /// name becomes an empty string in both cases.
        /// </summary>
        public void setName(string name)
        {
            if (getProperty("Name") is IProperty p) p.setValue(name ?? string.Empty);
            else _name = name ?? string.Empty;
        }

        public string getId() => _id;

        /// <summary>
        /// The model's id cache is cleared because a lookup under the old id would otherwise still
        /// return this object.
        /// </summary>
        public void setId(string id)
        {
            _id = id;
            _model?.clearObjectIdCache();
        }

        public int NumericID { get => _numericID; set => _numericID = value; }
        public bool IsUseNumericID { get; set; }
        public virtual bool IsTreeNodeExpandByDefault => false;
        public bool IsChangeNotificationEnabled { get; set; } = true;
        public bool IsNameIndexEnabled { get; set; } = true;
        public IObject? ClonePrototypeObject { get; set; }
        public virtual IModel? Model { get => _model; set => _model = value; }
        public virtual bool isVisible() => true;
        public virtual bool isDefaultSelectedObject() => false;

        #endregion

        #region Дерево объектов

        public IObject? getParent() => _parent;

        public IEnumerable<IObject> GetParentObjectsChain()
        {
            var chain = new List<IObject>();
            // Walks up to the root and inserts at the front, so for root → A → this the result is
            // [root, A, this].
            for (IObject? o = this; o != null; o = o.getParent()) chain.Insert(0, o);
            return chain;
        }

        public void setParentId(string parentId) => _parentId = parentId ?? string.Empty;
        /// <summary>
        /// An attached parent's id takes priority; the stored id is used only while no parent
        /// object is set.
        /// </summary>
        public string getParentId() => _parent?.getId() ?? _parentId;

        /// <summary>
        /// Меняет родителя: убирает из детей старого (afterRemoveChild), добавляет к новому (afterAddChild), затем afterSetParent().
        /// В модели объект не регистрирует.
        /// </summary>
        public void setParent(IObject? parent)
        {
            // Assigning _parent before calling old.removeChild and parent.addChild stops the
            // recursion. In removeChild and addChild, getParent() already returns the new parent,
            // so neither calls setParent back.
            IObject? old = _parent;
            // Setting the same parent again does nothing, so no hooks run and the model is not
            // marked changed.
            if (old == parent) return;
            _parent = parent;
            // A null parent leaves the stored parent id empty.
            _parentId = parent?.getId() ?? string.Empty;
            old?.removeChild(this);
            parent?.addChild(this);
            afterSetParent();
            (_model as CModel)?.setChanged();
        }

        /// <summary>
        /// Calling P.addChild(c) while c belongs to Q adds c here, then runs c.setParent(P). That
        /// call removes c from Q, and its own P.addChild(c) returns early because c is already in
        /// the list. afterAddChild therefore runs exactly once.
        /// </summary>
        public void addChild(IObject child)
        {
            // A null child or one already in the list is ignored.
            if (child == null || _childs.Contains(child)) return;
            _childs.Add(child);
            if (child.getParent() != this) child.setParent(this);
            afterAddChild(child);
        }

        public void removeChild(IObject child)
        {
            // A child that is not in the list is ignored, so no hooks fire for it.
            if (!_childs.Remove(child)) return;
            // setParent(null) calls back into this method, which returns at once because the child
            // has already been removed.
            if (child.getParent() == this) child.setParent(null);
            afterRemoveChild();
        }

        protected virtual void afterAddChild(IObject child) { }
        public virtual void afterRemoveChild() { }
        public virtual void afterSetParent() { }
        public virtual void afterLoad() { }
        public virtual void beforeRemove(List<IObject> removingObjects) { }

        public virtual IObject? castToParent(IObject obj) => obj;

        /// <summary>
        /// Finds the nearest object of type T, starting with this object and moving up; it returns
        /// null if none is found.
        /// </summary>
        public IObject? getObject<T>() => this is T ? this : _parent?.getObject<T>();
        /// <summary>
        /// A null predicate matches this object straight away.
        /// </summary>
        public IObject? getObject(Func<IObject, bool>? match) => match == null || match(this) ? this : _parent?.getObject(match);
        /// <summary>
        /// Returns default(T), usually null, when no object on the ancestor chain is a T.
        /// </summary>
        public T getObjectCast<T>() => getObject<T>() is T t ? t : default!;

        public int getChildCount() => _childs.Count;
        public List<T> getChildsCast<T>() => _childs.OfType<T>().ToList();

        public List<T> getChildsCastSorted<T>()
        {
            List<T> list = getChildsCast<T>();
            // Items that are not IObject reach compareOrdered as null.
            list.Sort((x, y) => CModel.compareOrdered(x as IObject, y as IObject));
            return list;
        }

        public void sortChild(Comparison<IObject> comparition) => _childs.Sort(comparition);

        public IObject? getChild<T>() => _childs.FirstOrDefault(c => c is T);
        /// <summary>
        /// Looks only at direct children and returns default(T) when none matches.
        /// </summary>
        public T getDirectChildCast<T>() => _childs.OfType<T>().FirstOrDefault()!;
        /// <summary>
        /// Searches the whole subtree, not only the direct children.
        /// </summary>
        public T getChildCast<T>() => getChildCast<T>(_ => true)!;

        public T? getChildCast<T>(Func<T, bool> predicate)
        {
            // The search is depth-first in preorder: each child is tested, then its subtree,
            // before the next sibling. For children A(with A1) and B that all match, A is
            // returned.
            foreach (IObject c in _childs)
            {
                if (c is T t && predicate(t)) return t;
                T? deep = c.getChildCast(predicate);
                if (deep != null) return deep;
            }
            return default;
        }

        /// <summary>
        /// This object is never included; only its descendants are collected.
        /// </summary>
        public void getAllChilds(List<IObject> objects) => getAllChilds(objects, null);

        /// <summary>
        /// Все потомки, удовлетворяющие условию; при continueSearching = false потомки найденного объекта не просматриваются.
        /// </summary>
        public void getAllChilds(List<IObject> objects, Func<IObject, bool>? predicate, bool continueSearching = true)
        {
            // With A → B → C, where both B and C match and continueSearching is false, only B is
            // added because B's subtree is skipped. Subtrees of objects that do not match are
            // always searched.
            foreach (IObject c in _childs)
            {
                bool found = predicate == null || predicate(c);
                if (found) objects.Add(c);
                if (!found || continueSearching) c.getAllChilds(objects, predicate, continueSearching);
            }
        }

        public void getAllChildsCast<T>(List<T> objects) => getAllChildsCast(objects, _ => true);
        public List<T> GetAllChildsCast<T>() { var list = new List<T>(); getAllChildsCast(list); return list; }

        /// <summary>
        /// Collects every descendant first and then filters, so the predicate does not prune the
        /// walk.
        /// </summary>
        public void getAllChildsCast<T>(List<T> objects, Func<T, bool> predicate)
        {
            var all = new List<IObject>();
            getAllChilds(all);
            objects.AddRange(all.OfType<T>().Where(predicate));
        }

        public List<IObject> getAllChildsByClassNames(IEnumerable<string> classNames, bool continueSearching)
        {
            // Matches by short type name, so classes with the same name in different namespaces
            // all match.
            var names = new HashSet<string>(classNames);
            var list = new List<IObject>();
            getAllChilds(list, o => names.Contains(o.GetType().Name), continueSearching);
            return list;
        }

        public bool isCanBeDeleted() => _canBeDeleted;
        public void setCanBeDeleted(bool isCanBeDeleted) => _canBeDeleted = isCanBeDeleted;
        public bool isCanBeDeletedByUser() => _canBeDeletedByUser;
        public void setCanBeDeletedByUser(bool value) => _canBeDeletedByUser = value;

        #endregion

        #region Свойства

        /// <summary>
        /// Добавляет свойство (свойство с тем же именем заменяется на месте).
        /// </summary>
        protected void addProperty(IProperty property)
        {
            // A replaced property keeps its position in the list, so the display and serialization
            // order stay the same.
            int i = _properties.FindIndex(p => p.Name == property.Name);
            if (i >= 0) _properties[i] = property;
            else _properties.Add(property);
        }

        protected void removeProperty(string name) => _properties.RemoveAll(p => p.Name == name);

        public IProperty? getProperty(string propertyName) => _properties.Find(p => p.Name == propertyName);
        public T? getProperty<T>() => _properties.OfType<T>().FirstOrDefault();
        public T[] getProperties<T>() => _properties.OfType<T>().ToArray();
        public IProperty[] getProperties() => _properties.ToArray();

        public T? getPropertyValue<T>(string propertyName)
        {
            object? value = getProperty(propertyName)?.getValueAsObject();
            // A missing property or a null value gives default(T). A value that is already a T is
            // returned as it is, and anything else goes through CProperty<T>.convert.
            return value is T t ? t : value == null ? default : (T?)CProperty<T>.convert(value, typeof(T));
        }

        /// <summary>
        /// Returns false when no property has this name.
        /// </summary>
        public bool setPropertyValue(string propertyName, object? value) => getProperty(propertyName)?.setValue(value) ?? false;

        public virtual void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // The base version does no work of its own; it only passes the call down when asked.
            // ToList takes a snapshot of the children before the loop.
            if (bWithChilds)
                foreach (IObject c in _childs.ToList()) c.UpdatePropertiesCondition(true);
        }

        public virtual bool isPropertySerializable(IProperty property) => true;

        /// <summary>
        /// Восстанавливает ссылки свойств (по идентификаторам, прочитанным из файла) у объекта и его потомков.
        /// </summary>
        public void restorePointers(Func<string, IObject?> getObjectByIdFunc)
        {
            // This object's links are restored before its children's. The children are copied into
            // a snapshot list before the loop.
            foreach (ISerializedProperty p in _properties.OfType<ISerializedProperty>()) p.restorePointers(getObjectByIdFunc);
            foreach (IObject c in _childs.ToList()) c.restorePointers(getObjectByIdFunc);
        }

        /// <summary>
        /// Копирует значения свойств этого объекта в одноимённые свойства copyObject (без проверок и OnChange).
        /// </summary>
        public virtual void copyPropertyValues(IObject cloneObject) => copyPropertyValues(cloneObject, Array.Empty<string>());

        public virtual void copyPropertyValues(IObject copyObject, string[] ignoreNames)
        {
            // Properties that are ignored, missing on the target, or not ISerializedProperty there
            // are skipped.
            foreach (IProperty p in _properties)
                if (!ignoreNames.Contains(p.Name) && copyObject.getProperty(p.Name) is ISerializedProperty target)
                    target.assign(p.getValueAsObject());
        }

        #endregion

        #region Клонирование

        /// <summary>
        /// Копия самого объекта (без детей): новый идентификатор, те же значения свойств, ClonePrototypeObject = this.
        /// </summary>
        public virtual object cloneSelf()
        {
            // The type needs a parameterless constructor, which may be non-public. The model is
            // assigned and notifications are turned off before initialize and the value copy, so
            // building the copy raises no change notifications. Clone turns them back on, but
            // CloneWithoutAddingToModel leaves them off.
            var clone = (CObject)Activator.CreateInstance(GetType(), true)!;
            clone._model = _model;
            clone.IsChangeNotificationEnabled = false;
            clone.initialize();
            copyPropertyValues(clone);
            clone.ClonePrototypeObject = this;
            return clone;
        }

        public virtual IObject CloneWithoutAddingToModel()
        {
            var clone = (IObject)cloneSelf();
            // Each child copy is attached through setParent to the new parent. The recursive call
            // also runs replaceClonePrototypeLinks on each sub-copy, and links that span sibling
            // subtrees are fixed by the top-level call below.
            foreach (IObject child in _childs.ToList())
                child.CloneWithoutAddingToModel().setParent(clone);
            clone.replaceClonePrototypeLinks();
            return clone;
        }

        public virtual object Clone()
        {
            IObject clone = CloneWithoutAddingToModel();
            var all = new List<IObject> { clone };
            clone.getAllChilds(all);
            // The copy and all of its descendants are registered with the source object's model;
            // nothing is registered when that model is null.
            foreach (IObject o in all) { o.IsChangeNotificationEnabled = true; _model?.addObject(o, false); }
            return clone;
        }

        /// <summary>
        /// Ссылки внутри скопированного поддерева на исходные объекты заменяются ссылками на их копии.
        /// </summary>
        public void replaceClonePrototypeLinks()
        {
            // Builds a map from each original object to its copy across the whole copied subtree;
            // for duplicates, TryAdd keeps the first copy. Only CLinkProperty values, including
            // subclasses, are redirected. Links to objects outside the copied subtree keep
            // pointing at the originals.
            var all = new List<IObject> { this };
            getAllChilds(all);
            var copies = new Dictionary<IObject, IObject>();
            foreach (IObject o in all)
                if (o.ClonePrototypeObject != null) copies.TryAdd(o.ClonePrototypeObject, o);
            foreach (IObject o in all)
                foreach (CLinkProperty p in o.getProperties<CLinkProperty>())
                    if (p.getValue() is IObject v && copies.TryGetValue(v, out IObject? copy)) ((ISerializedProperty)p).assign(copy);
        }

        #endregion
    }
}
