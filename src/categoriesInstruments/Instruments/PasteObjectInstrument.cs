namespace categories.Instruments
{
    using telrara.Info;
    using telrara.Buses;
    using telrara.Helpers;
    using telrara.Instruments;
    using telrara.Objects;
    using telrara.Properties;
    using categories.BaseClasses;
    using categories.Controls.Dialogs;
    using categories.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Класс инструмента вставки объекта
    /// </summary>
    public partial class PasteObjectInstrument : CPushButtonInstrument
    {
        /// <summary>
        /// Composite loading manager created during one paste and shared by every composite loading
        /// pasted in it. It is reset at the start of each PasteObjects call.
        /// </summary>
        private IObject _newCompositeLoadingManager;

        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("btnPasteObject");
            addComponentName("mnuPasteObject");
            setToolTip("Paste");
            setHotKeyToolTip("Ctrl+V");
        }
        /// <summary>
        /// Выбор инструмента
        /// </summary>
        public override void select()
        {
            if (!this._isEnabled)
            {
                return;
            }

            base.select();

            /* Обрабатываем вставку */
            if (!ClipboardBus.IsHaveAnyData())
            {
                SystemSounds.Asterisk.Play();
                return;
            }

            // Autosave stays off until select returns, covering the paste, the setup and the
            // memento below.
            using var autosaveDisabler = new AutoSaveDisabler(this._model);

            IObject currentObject = getCurrentObject();
            var currentObjects = currentObject is CGroupObject currentObjectGroup
                ? currentObjectGroup.getObjects()
                : new IObject[] { currentObject };

            var pasteResults = new List<IObject>();
            try
            {
                // The busy flag and the wait cursor are reset in finally, so a failing paste does
                // not leave the UI busy.
                ParameterBus.setParameter("IS_LONG_OPERATION_PROCESSING", true);
                Application.Current.MainWindow.Cursor = Cursors.Wait;

                var readedObjects = ClipboardBus.Read();

                // False means some root found no parent under some selected object. The other
                // roots are still pasted, and the sound only signals the gap.
                if (!this.PasteObjects(readedObjects, currentObjects, pasteResults))
                {
                    SystemSounds.Asterisk.Play();
                }
            }
            finally
            {
                ParameterBus.setParameter("IS_LONG_OPERATION_PROCESSING", false);
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
            }

            MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS);

            // Setup runs only on the pasted roots and walks their children itself. The memento is
            // recorded after setup.
            if (pasteResults.Any())
            {
                this.SetupObjectsAfterPaste(pasteResults);
                (this._model as telrara.Model.ITransactionModel)?.SetMemento(pasteResults);

                // A single pasted object is focused directly; several are passed as a list.
                MessageBus.sendQuery((int)QueryCode.FOCUS_OBJECT, "Object", pasteResults.Skip(1).Any() ? (object)pasteResults : pasteResults[0]);
            }
        }
        /// <summary>
        /// Вставка прочитанных из буфера обмена объектов под текущие объекты
        /// </summary>
        /// <returns>false, если не для всех объектов найден родитель</returns>
        private bool PasteObjects(List<IObject> readedObjects, IList<IObject> currentObjects, List<IObject> pasteResults)
        {
            // Only objects that are neither a child nor linked from another copied object are
            // placed directly. All other objects follow their roots.
            var roots = this.GetRootObjects(readedObjects);
            this._newCompositeLoadingManager = null;

            List<Tuple<IObject, HashSet<int>>> rootsPairs = new List<Tuple<IObject, HashSet<int>>>();
            bool isAllPasted = true;

            #region Поиск пар родителей с рутовыми объектами для вставки
            // Root indexes are grouped by target parent. With several selected objects, one root
            // can go under several parents, and the index set keeps a parent from getting the same
            // root twice.
            for (int i = 0; i < readedObjects.Count; i++)
            {
                if (roots.Contains(readedObjects[i]))
                {
                    foreach (var current in currentObjects)
                    {
                        if (this.FindParentForObject(readedObjects[i], current, out var parent))
                        {
                            var parentPair = rootsPairs.FirstOrDefault(x => x.Item1 == parent);
                            if (parentPair != null)
                            {
                                parentPair.Item2.Add(i);
                            }
                            else
                            {
                                rootsPairs.Add(new Tuple<IObject, HashSet<int>>(parent, new HashSet<int> { i }));
                            }
                        }
                        else
                        {
                            // Turns false if a root has no parent under any one selected object,
                            // even if it fits under another.
                            isAllPasted = false;
                        }
                    }
                }
            }
            #endregion

            foreach (var pair in rootsPairs)
            {
                // Мы не можем за один раз вставить один исходный объект под разные родительские без создания дубликата с ClipboardBus, поэтому создавайем дубликат, если нужно
                if (readedObjects == null)
                {
                    readedObjects = ClipboardBus.GetLastReadedDuplicate();
                }

                foreach (int root in pair.Item2)
                {
                    var pasted = readedObjects[root];

                    this.PasteRootObject(pasted, pair.Item1);
                    pasteResults.Add(pasted);
                }

                // Clearing the list makes the next parent take a fresh duplicate from the
                // clipboard bus.
                readedObjects = null;
            }

            return isAllPasted;
        }
        /// <summary>
        /// Получить корневые узлы
        /// </summary>
        /// <param name="objects">Вставляемые объекты</param>
        /// <returns>Корневые объекты</returns>
        private HashSet<IObject> GetRootObjects(IEnumerable<IObject> objects)
        {
            // Starts from the parentless objects and removes any object reached as a child or
            // through a link of another. A linked object is therefore pasted with the object that
            // links it, not as a root.
            var roots = new HashSet<IObject>(objects.Where(x => x.getParent() == null));

            void RemoveChildsFromRootRecursive(IObject parent)
            {
                var childs = parent.getChildsCast<IObject>();

                // Не добавляем пользовательские графики, так как на данный момент они не имеют прямой связи с родителем
                if (!(parent is ICustomChart))
                {
                    childs = childs.Concat(parent.getProperties().OfType<CLinkProperty>().Select(x => x.getValue()).Where(x => x != null)).ToList();
                }

                foreach (var child in childs)
                {
                    roots.Remove(child);
                    RemoveChildsFromRootRecursive(child);
                }
            }
            // Рекурсивно бежим по корням, убирая из корней детей
            foreach (var root in objects.Where(x => x.getParent() == null))
            {
                RemoveChildsFromRootRecursive(root);
            }

            return roots;
        }
        /// <summary>
        /// Поиск подходящего родителя для вставки
        /// </summary>
        /// <param name="obj">Вставляемый объект</param>
        /// <param name="cur">Объект, под который вставляем дубликат</param>
        /// <param name="parent">Родитель, который подходит для дубликата</param>
        /// <returns>Найден ли родитель, в который можно вставить дубликат</returns>
        private bool FindParentForObject(IObject obj, IObject cur, out IObject parent)
        {
            // A substance needs a substance manager reachable from the target; otherwise this
            // target is rejected.
            if (obj is ISubstance && cur.getObject<ISubstanceManager>() == null)
            {
                parent = null;
                return false;
            }
            if (obj is ICompositeLoading)
            {
                // If the model has no composite loading manager, one is created once per paste and
                // reused for every composite loading. If one exists, the target must reach it.
                if (this._newCompositeLoadingManager != null || this._model.getFirstObject<ICompositeLoadingManager>() == null)
                {
                    parent = this._newCompositeLoadingManager ??= Utils.CreateObject("CCompositeLoadingManager");
                    return parent != null;
                }
                else
                {
                    if (cur.getObject<ICompositeLoadingManager>() == null)
                    {
                        parent = null;
                        return false;
                    }
                }
            }

            parent = obj.castToParent(cur);
            // Buildings and outdoor installations are accepted with a null parent and are pasted
            // at top level.
            return parent != null || obj is IBuilding || obj is IOutdoorInstallation;
        }
        /// <summary>
        /// Вставить рут объект
        /// </summary>
        /// <param name="obj">Вставляемый объект</param>
        /// <param name="parent">Родитель, под который вставляется объект</param>
        private void PasteRootObject(IObject obj, IObject parent)
        {
            Type objType = obj.GetType();

            // Enumerable.ToList необходим для немедленного выполнения Linq запроса
            List<string> others = (parent == null)
                ? this._model.getAllObjects().Where(x => x.getParent() == null && x.GetType() == objType).Select(x => x.ObviousName).ToList()
                : parent.getChildsCast<IObject>().Where(x => x.GetType() == objType).Select(x => x.ObviousName).ToList();

            // Names are made unique only among siblings of the same type, or among top-level
            // objects of that type when there is no parent.
            SetUniqueName(obj, others);
            // The new id is set before addObject, so the pasted object does not share an id with
            // its copy source.
            SetNewId(obj);

            if (parent != null)
            {
                obj.setParent(parent);
            }

            this._model.addObject(obj, false);

            // A custom chart skips related objects; its link is restored by name during setup.
            if (obj is ICustomChart chart)
            {
                SetupCustomChart(chart);
            }
            else
            {
                PasteRelatedObjectsRecursive(obj);
            }
        }
        /// <summary>
        /// Задать уникальное имя объекта, если он с таким именем уже присутствует
        /// </summary>
        /// <param name="obj">Вставляемый объект</param>
        /// <param name="others">Объекты с таким же именем</param>
        private void SetUniqueName(IObject obj, List<string> others)
        {
            // Example: with "Room" and "Room (2)" taken, the counter tries 2, then 3, giving "Room
            // (3)". Numbering starts at 2, and a free name is left as it is.
            string name = obj.ObviousName;
            int counter = 1;
            while (others.Contains(name))
            {
                name = string.Format("{0} ({1})", obj.ObviousName, ++counter);
            }

            if (counter > 1)
            {
                // A substance is renamed through SubstanceName rather than setName.
                if (obj is ISubstance subst)
                {
                    subst.SubstanceName = name;
                }
                else
                {
                    obj.setName(name);
                }
            }
        }
        /// <summary>
        /// Получить одинаковый объект родителя или уникальное имя объекта
        /// </summary>
        /// <param name="obj">Объект, для которого ищем одинаковый родитель или уникальное имя</param>
        /// <param name="parentOfOthers">Родитель других объектов с таким же именем</param>
        /// <param name="uniqueName">Уникальное имя, с которым можно добавить объект</param>
        /// <returns>Объект, у которого получится сделать parent для вставки</returns>
        private IObject GetEqualsElseUniqueName(IObject obj, IObject parentOfOthers, out string uniqueName)
        {
            // Uses the same numbering as SetUniqueName, but stops at a same-named sibling with
            // matching result-affecting properties and returns it for reuse. In that case
            // uniqueName is empty.
            string name = obj.ObviousName;
            Type objType = obj.GetType();

            List<IObject> others = parentOfOthers.getChildsCast<IObject>().Where(x => x.GetType() == objType).ToList();
            int counter = 1;
            while (true)
            {
                var same = others.FirstOrDefault(x => x.ObviousName == name);
                if (same == null)
                {
                    break;
                }

                if (this.IsEqualProperties(obj, same))
                {
                    uniqueName = string.Empty;
                    return same;
                }

                name = string.Format("{0} ({1})", obj.ObviousName, ++counter);
            }

            uniqueName = name;
            return null;
        }
        /// <summary>
        /// Равны ли свойства
        /// </summary>
        /// <param name="obj">Вставляемый объект</param>
        /// <param name="sameNameObject">Объект с таким же именем</param>
        /// <returns>Равны ли</returns>
        private bool IsEqualProperties(IObject obj, IObject sameNameObject)
        {
            // Properties are compared pairwise by position and text form, so the order from
            // getProperties matters.
            var first = obj.getProperties().Where(x => x.isAffectsTheResult).ToList();
            var second = sameNameObject.getProperties().Where(x => x.isAffectsTheResult).ToList();

            if (first.Count != second.Count)
            {
                return false;
            }

            for (int i = 0; i < first.Count; i++)
            {
                if (first[i].ToString() != second[i].ToString())
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Задать новый Id объекта
        /// </summary>
        /// <param name="obj">Объект, для которого задается новый id</param>
        private void SetNewId(IObject obj)
        {
            string id = Guid.NewGuid().ToString();

            // IPlacement может сожержать связи с другими объектами, когда мы подменяем Id, нам нужно поправить и связи
            if (obj is IPlacement placement
                && placement.getParent() is IRoom room)
            {
                for (int i = 0; i < room.PlaceDistances.Count; i++)
                {
                    var link = room.PlaceDistances[i];

                    if (link.Item1 == placement.getId())
                    {
                        room.PlaceDistances.RemoveAt(i);
                        var newLink = new Tuple<string, string, double>(id, link.Item2, link.Item3);
                        room.PlaceDistances.Insert(i, newLink);
                    }
                    else if (link.Item2 == placement.getId())
                    {
                        room.PlaceDistances.RemoveAt(i);
                        var newLink = new Tuple<string, string, double>(link.Item1, id, link.Item3);
                        room.PlaceDistances.Insert(i, newLink);
                    }
                }
            }

            obj.setId(id);

            var childs = obj.getChildsCast<IObject>();
            // Only direct children get the new parent id.
            foreach (var child in childs)
            {
                child.setParentId(id);
            }
        }
        /// <summary>
        /// Вставить объекты, с которыми вставляемый объект связан
        /// </summary>
        /// <param name="obj">Объект, для которого происходит вставка связанных объектов</param>
        private void PasteRelatedObjectsRecursive(IObject obj)
        {
            // Рекурсивно вставляет связанных детей
            void PasteRelatedObject(IObject relatedObj)
            {
                // Only objects not yet in this model are added. This also stops the recursion at
                // objects already pasted and at links to existing model objects.
                if (relatedObj.Model != this._model)
                {
                    this.SetNewId(relatedObj);
                    this._model.addObject(relatedObj, false);
                    this.PasteRelatedObjectsRecursive(relatedObj);
                }
            }

            // У пользовательского графика нет явной связи с родительскими объектами, поэтому просто пропускаем их
            if (obj is ICustomChart)
            {
                return;
            }

            var linkProperties = obj.getProperties().OfType<CLinkProperty>().Where(x => x.getValue() != null);

            foreach (var property in linkProperties)
            {
                var propValue = property.getValue();

                // Если объект это веществоили дополнительная нагрузка, то их нельзя просто связать, они могут быть одинаковыми с двух разных родителей, хоть и названия должны были быть разными
                if (propValue is ISubstance || propValue is ICompositeLoading)
                {
                    // A substance or composite loading goes under the parent it resolves to from
                    // the pasting object. An equal existing one is linked instead of adding a
                    // duplicate.
                    var newParent = propValue.castToParent(obj);
                    var same = this.GetEqualsElseUniqueName(propValue, newParent, out string uniqueName);

                    if (same != null)
                    {
                        property.setValue(same);
                    }
                    else
                    {
                        // The name changes only when the numbering found a clash.
                        if (uniqueName != propValue.ObviousName)
                        {
                            if (propValue is ISubstance objSubstance)
                            {
                                objSubstance.SubstanceName = uniqueName;
                            }
                            else
                            {
                                propValue.setName(uniqueName);
                            }
                        }
                        propValue.setParent(newParent);

                        PasteRelatedObject(propValue);
                    }
                }
                else
                {
                    PasteRelatedObject(propValue);
                }
            }

            IEnumerable<IObject> children = obj.getChildsCast<IObject>();
            foreach (var child in children)
            {
                PasteRelatedObject(child);
            }
        }
        /// <summary>
        /// Запустить метод, вызываемый после вставки каждого объекта, чтобы установить дефолтные параметры
        /// </summary>
        /// <param name="roots">Корневые объекты, которые мы только что вставили</param>
        private void SetupObjectsAfterPaste(List<IObject> roots)
        {
            // Рекурсивно запускает метод для вставленных объектов
            bool SetupObjectRecursive(IObject obj)
            {
                bool isSetuped = true;

                if (obj is ICustomChart customChart)
                {
                    // A failed chart setup anywhere makes the whole result false and plays a
                    // sound, but the rest of the tree is still set up.
                    isSetuped &= this.SetupCustomChart(customChart);
                }

                if (obj is IRoom room && room.RoomFeature.IsVentilationRoom())
                {
                    this.SetupVentRoom(room);
                }

                foreach (var child in obj.getChildsCast<IObject>())
                {
                    isSetuped &= SetupObjectRecursive(child);
                }

                return isSetuped;
            }

            bool isAllSetuped = true;
            // Бежим по рутовым объектам, задействуя рекурсивные методы настройки
            foreach (var root in roots)
            {
                isAllSetuped &= SetupObjectRecursive(root);
            }

            if (!isAllSetuped)
            {
                SystemSounds.Asterisk.Play();
            }
        }
        /// <summary>
        /// Настроить пользовательский график
        /// </summary>
        /// <param name="customChart">Вставленный пользовательский график</param>
        /// <returns>Успешность настройки</returns>
        private bool SetupCustomChart(ICustomChart customChart)
        {
            var objLink = ((IObject)customChart).getProperty("InputParameterObject") as CLinkProperty;
            // A chart already linked needs nothing. Otherwise the link is restored from the object
            // name and property name kept from parsing.
            if (objLink.getValue() != null)
            {
                return true;
            }

            var inputParameter = ((IObject)customChart).getProperty("InputParameter") as CLinkToPropertyProperty;

            string objName = objLink.LastParsedValueObjectName;
            // The second comma-separated part is the property name; with no comma it is empty.
            string[] pair = inputParameter.LastParsedStr.Split(',');
            string propName = pair.Length > 1 ? pair[1] : string.Empty;

            var parent = ((IObject)customChart).getParent();
            if (parent == null)
            {
                return false;
            }

            // Searches all descendants of the chart's parent, skipping charts, and links the first
            // one whose name matches and that has the property.
            var childsWithoutCustomCharts = parent.GetAllChildsCast<IObject>().Where(x => !(x is ICustomChart));
            foreach (var child in childsWithoutCustomCharts)
            {
                if (child.ObviousName == objName)
                {
                    var prop = child.getProperty(propName);
                    if (prop != null)
                    {
                        objLink.setValue(child);
                        inputParameter.setValue(prop);
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Связать вставленное помещение отбора воздуха с помещениями модели по их идентификаторам
        /// </summary>
        /// <param name="room">Вставленное помещение отбора воздуха</param>
        private void SetupVentRoom(IRoom room)
        {
            var rooms = room.RoomsThatVentilationExtractingFrom;
            // Keys are copied first because the dictionary changes inside the loop. Ids that do
            // not resolve to a room in the model are dropped.
            foreach (string id in rooms.Keys.ToList())
            {
                if (this.GetObjectById(id) is IRoom modelRoom)
                    rooms[id] = modelRoom;
                else
                    rooms.Remove(id);
            }
        }
        /// <summary>
        /// Получить объект модели по его идентификатору
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>Найденный объект</returns>
        private object GetObjectById(string id)
        {
            return this._model.getObjectById(id);
        }
        #endregion
    }
}
