using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using categories.BaseClasses;
using categories.Model;

namespace categories.Executors
{
    /// <summary>
    /// Исполнитель сигнализирующий об изменении в параметрах объекта
    /// (об изменении надо сделать пересчет)
    /// </summary>
    public class ResetCalculationExecutor : CExecutor
    {
        /// <summary>
        /// Добавляет обработчик сообщения об изменении параметра объекта
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            MessageBus.subscribeToMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, OnObjectPropertyChanged);
        }

        /// <summary>
        /// Пустой метод. Исполнитель реагирует только на сообщения, а не запросы.
        /// </summary>
        public override void execute(IQuery query)
        { }

        /// <summary>
        /// Обработчик сообщения об изменении параметра объекта.
        /// Сбрасывает расчет объекта и связанных с ним объектов.
        /// </summary>
        private void OnObjectPropertyChanged(object arg)
        {
            // While a long operation is in progress, property-change messages are ignored and no
            // calculation is reset.
            if (ParameterBus.getParameter("IS_LONG_OPERATION_PROCESSING", false))
            {
                return;
            }

            if (arg is IObject obj)
            {
                // A change to the object itself resets it and everything above it. No view-refresh
                // messages are sent, because isPropertyChanged is false.
                ResetFromObject(obj, false);

                //сброс признака выполнения расчета категорий в модели
                if(_model is CCategoriesModel catModel) 
                    catModel.IsCalculated = false;
            }
            else if (arg is IProperty prop)
            {
                // Properties that do not affect the result leave existing calculations intact.
                if (!prop.isAffectsTheResult) return;

                // Объект, для которого изменились параметры
                IObject linkedObject = prop.LinkedObject;
                if (linkedObject != null)
                    ResetFromObject(linkedObject, true);
            }
        }

        /// <summary>
        /// Сбрасывает расчет всех объектов, зависящих от источника изменения.
        /// </summary>
        /// <param name="changedObject">Источник изменений.</param>
        /// <param name="isPropertyChanged">True, если изменилось свойства, указанного источника. Иначе, изменился какой-либо его ребенок.</param>
        private void ResetFromObject(IObject changedObject, bool isPropertyChanged)
        {
            // Список объектов, расчет которых необходимо сбросить
            HashSet<IReportingObject> objectsToReset = new HashSet<IReportingObject>();
            // Walks upward from the changed object and collects every reporting object whose
            // result depends on it. The HashSet keeps each object once, even when several paths
            // reach it.
            void addToResetWithParentsRecursive(IObject obj)
            {
                // Объект расчетной модели
                if (obj is IReportingObject p1)
                    objectsToReset.Add(p1);

                // Вещество может использоваться в нескольких аппаратах или установках.
                if (obj is IBurnableSubstance p2)
                {
                    // A substance has no single owner, so the walk branches to every object that
                    // uses it.
                    foreach (IObjectWithSubstance underlyingObject in p2.UsingObjects)
                    {
                        addToResetWithParentsRecursive(underlyingObject);
                    }
                }
                else
                {
                    // Составная нагрузка может использоваться в нескольких пожарных нагрузках.
                    if (obj is ICompositeLoading p3)
                    {
                        foreach (ICompositeLoadingContainer loadingContainer in p3.UsingContainers)
                        {
                            addToResetWithParentsRecursive(loadingContainer);
                        }
                    }
                    else
                    {
                        // Any other object follows its single parent. The walk stops at an object
                        // with no parent.
                        IObject parent = obj.getParent();
                        if (parent != null)
                        {
                            addToResetWithParentsRecursive(parent);
                        }
                    }
                }
            }

            addToResetWithParentsRecursive(changedObject);

            // Resets run only after collection finishes, so each object is reset exactly once.
            foreach (var obj in objectsToReset)
                obj.Reset();

            if (isPropertyChanged)
                MessageBus.sendMessage((int)MessageCode.UPDATE_PROPERTY_VIEW, changedObject);
            if (isPropertyChanged)
                MessageBus.sendMessage((int)MessageCode.UPDATE_INSTRUMENTS, null);

            // Собираем сброшенные помещения, здания и наружные установки
            if (isPropertyChanged)
            {
                // Only buildings, rooms and outdoor installations are refreshed in the tree. If
                // none were reset, no message is sent.
                var commutatedObj = new List<IObject>(objectsToReset.Where(x => x is IBuilding || x is IRoom || x is IOutdoorInstallation));

                // Если помещения изменились - отсылаем сообщение
                if (commutatedObj.Count > 0)
                    MessageBus.sendMessage((int)MessageCode.REFRESH_TREE_VIEW_ITEMS, commutatedObj);
            }
        }
    }

}
