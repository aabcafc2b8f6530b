namespace categories.Instruments
{
    using telrara.Info;
    using telrara.Buses;
    using telrara.Instruments;
    using telrara.Objects;
    using telrara.Properties;
    using categories.BaseClasses;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Класс инструмента для активации/деактивации объекта
    /// </summary>
    public class DeactivateObjectInstrument : CPushButtonInstrument
    {
        #region Методы

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuDeactivateObject");
            setCheckCursor(true);
        }
        /// <summary>
        /// Визуализация
        /// </summary>
        /// <param name="control">Объект, к которому привязан инструмент</param>
        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);

            var uiControl = control as MenuItem;
            if (uiControl != null)
            {
                this.menuItem = uiControl;
            }
        }
        /// <summary>
        /// Метод установки кнопки на контроле
        /// </summary>
        /// <param name="deactivatable">Деактивируемый объект для показа кнопки активировать/деактивировать</param>
        private void SetControlsHeader(IDeactivatableObject deactivatable)
        {
            string header = deactivatable.IsEnabled
                ? Resources.DeactivateObject
                : Resources.ActivateObject;

            // The header is set through the application dispatcher, so it runs on the UI thread
            // whatever thread calls castToParent.
            Application.Current.Dispatcher.Invoke(() => this.menuItem.Header = header);
            setToolTip(deactivatable.IsEnabled ? "DeactivateObject" : "ActivateObject");
        }
        /// <summary>
        /// Получить объект, с которым может работать инструмент
        /// </summary>
        /// <param name="obj">Выделенный объект</param>
        /// <returns>Объект, или <c>NULL</c> если инструмент для него недоступен</returns>
        protected override IObject castToParent(IObject obj)
        {
            var deactivatable = obj as IDeactivatableObject;
            if (deactivatable != null)
            {
                // The header is updated even when the tool ends up disabled, so the menu always
                // names the action for the current selection.
                SetControlsHeader(deactivatable);

                if (!this.IsHaveDeactivatedParent(deactivatable) && this.IsEnabledChangingAllowed(deactivatable))
                {
                    return deactivatable;
                }

                return null;
            }

            var groupObject = obj as CGroupObject;
            if (groupObject != null)
            {
                var oneDeactivatable = GetOneDeactivatableFromGroup(groupObject);
                if (oneDeactivatable != null)
                {
                    SetControlsHeader(oneDeactivatable);

                    // A group is allowed only if no member has a disabled ancestor or sits under a
                    // ventilation room or a room with a user category. Members that are not
                    // deactivatable are checked too.
                    if (!groupObject.getObjects().Any(o => this.IsHaveDeactivatedParent(o) || !IsEnabledChangingAllowed(o)))
                    {
                        return oneDeactivatable;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Получить из группового деактивируемый объект
        /// </summary>
        /// <param name="groupObject">Групповой объект</param>
        /// <returns>Один из деактивируемых объектов, входящих в состав группы</returns>
        private IDeactivatableObject GetOneDeactivatableFromGroup(CGroupObject groupObject)
        {
            // Picks the member whose state decides the group toggle. On a tie or an inactive
            // majority, the first inactive member is chosen, so the toggle activates. Example: 2
            // active and 2 inactive give an inactive member, and select then enables all four.
            var objects = groupObject.getObjects().OfType<IDeactivatableObject>();
            if (!objects.Any())
                return null;

            var activeObjects = objects.Where(o => o.IsEnabled);
            int activeCount = activeObjects.Count();

            var inactiveObjects = objects.Where(o => !o.IsEnabled);
            int inactiveCount = inactiveObjects.Count();

            if (activeCount <= inactiveCount)
                return inactiveObjects.First();

            return activeObjects.First();
        }
        /// <summary>
        /// Есть ли деактивированный родительский объект
        /// </summary>
        /// <param name="obj">Объект, для которого нужно выяснить, есть ли родительский деактиверованный объект</param>
        /// <returns><c>TRUE</c> если есть деактивированный родительский объект, <c>FALSE</c> в противном случае</returns>
        private bool IsHaveDeactivatedParent(IObject obj)
        {
            IObject parent = obj.getParent();
            // The walk stops at the first parent that is not deactivatable, so disabled ancestors
            // above it are never seen.
            while (parent is IDeactivatableObject deactivatable)
            {
                if (!deactivatable.IsEnabled)
                {
                    return true;
                }
                parent = parent.getParent();
            }

            return false;
        }
        /// <summary>
        /// Разрешено ли изменять активность объекта
        /// </summary>
        /// <param name="obj">Объект, для которого нужно выяснить, можно ли изменять его активность</param>
        /// <returns><c>FALSE</c> если родительское помещение является венткамерой или имеет категорию, заданную пользователем, <c>TRUE</c> в противном случае</returns>
        private bool IsEnabledChangingAllowed(IObject obj)
        {
            // The room is taken from the direct parent. An object without a parent is always
            // allowed.
            var room = obj?.getParent()?.getObjectCast<IRoom>();
            if (room != null)
            {
                if (room.RoomFeature.IsVentilationRoom() || room.CategoryByUser != TRoomCategory.rcUnknown)
                {
                    return false;
                }
            }

            return true;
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

            // Autosave is turned on for the state change and off after it. No return lies between
            // the two messages, so both are always sent together.
            MessageBus.sendMessage((int)MessageCode.AUTOSAVE_SET_AUTOSAVE_STATE, true);
            IObject obj = getCurrentObject();

            if (obj is IDeactivatableObject deactivatable)
            {
                bool isEnabled = !deactivatable.IsEnabled;
                // A single object simply flips its own state.
                deactivatable.IsEnabled = isEnabled;

                SetControlsHeader(deactivatable);
            }
            else
            {
                if (obj is CGroupObject groupObj)
                {
                    var group = GetOneDeactivatableFromGroup(groupObj);
                    if (group != null)
                    {
                        // Every deactivatable member gets the opposite of the chosen member's
                        // state, so a mixed group ends up uniform.
                        bool isEnabled = !group.IsEnabled;

                        var deactivatebleObjects = groupObj.getObjects().Where(o => o is IDeactivatableObject);
                        foreach (IDeactivatableObject o in deactivatebleObjects.Cast<IDeactivatableObject>())
                        {
                            o.IsEnabled = isEnabled;
                        }

                        SetControlsHeader(group);
                    }
                }
            }

            MessageBus.sendMessage((int)MessageCode.AUTOSAVE_SET_AUTOSAVE_STATE, false);
            MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS);
        }
        #endregion

        /// <summary>
        /// Пункт меню, для дальнейшего его изменения
        /// </summary>
        private MenuItem menuItem;
    }
}
