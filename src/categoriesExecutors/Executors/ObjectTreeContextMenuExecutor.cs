using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using categories.Info;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Executors;
using categories.Model;
using categories.Properties;

namespace categories.Executors
{
    /// <summary>
    /// Исполнитель для формирования контекстного меню древовидного представления объекта (по правой кнопке мыши объекта в кат. перечне объектов)
    /// </summary>
    public class ObjectTreeContextMenuExecutor : CExecutor
    {

        /// <summary>
        /// Метод вызывается один раз при запуске приложения.
        /// Регистрирует исполнитель в менеджере состояний.
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)CategoriesQueryCode.CREATE_OBJECT_TREE_CONTEXT_MENU);
        }

        /// <summary>
        /// Метод вызывается в основном цикле работы приложения и используется для обработки поступивших запросов.
        /// </summary>
        /// <param name="query"></param>
        public override void execute(IQuery query)
        {
            if (query == null) return;

            // Если передано неверное меню
            ContextMenu menu = query.getParameter<ContextMenu>("Menu", null);
            if (menu == null) return;

            // Очищаем меню
            menu.Items.Clear();

            // Если активный объект не выбран, то показывать нечего
            IObject selectedObject = _model.Cursor.Object;
            if (selectedObject == null) return;

            // Если выбранный объект не является веществом, то показываем родительские пункты меню
            var instruments = ParameterBus.getParameter<telrara.Instruments.CInstrumentController>("InstrumentController")?.GetInstruments();
            // Ancestors are listed for every object except substances. Substances get the database
            // and composite-loading items instead.
            if (!(selectedObject is ISubstance))
            {
                IObject parent = selectedObject.getParent();
                // Each ancestor is inserted at index 0, so the topmost one ends up first. For a
                // room in a building under a root, the menu starts with root, then building, and
                // each has a submenu of its own items.
                while (parent != null)
                {
                    var parentMenuItem = new MenuItem { Header = new TextBlock { Text = parent.Name } };
                    AddMenuItems(parentMenuItem.Items, instruments, parent);
                    menu.Items.Insert(0, parentMenuItem);
                    parent = parent.getParent();
                }
            }
            else
            {
                AddMenuItem(menu.Items, instruments, "DBManagerInstrument");
                AddMenuItem(menu.Items, instruments, "CreateCompositeLoadingInstrument");
            }

            // В контекстном меню выбранного объекта остаются пункты, инструментов,
            // которые не будут отображаться на панели инструментов
            var selectedObjectMenuIndex = menu.Items.Count;
            // The index is taken before the object's own items are added, so the separator and the
            // disabled title can be inserted in front of them.
            AddMenuItems(menu.Items, instruments, selectedObject);
            // The title appears only when the object has its own items and has a parent. A
            // top-level object's items are shown without a title.
            if (menu.Items.Count > selectedObjectMenuIndex && selectedObject.getParent() != null)
            {
                menu.Items.Insert(selectedObjectMenuIndex, new Separator());
                // Создаем и вставляем в меню место для неактивного пункта с названием выбранного объекта.
                var parentNameMenuItem = new MenuItem
                {
                    Header = new TextBlock { Text = selectedObject.Name + ":" },
                    IsEnabled = false
                };
                // The title is disabled only to make it unclickable. The Loaded handler restores
                // its normal text colour.
                parentNameMenuItem.Loaded += MenuItem_Loaded;
                menu.Items.Insert(selectedObjectMenuIndex + 1, parentNameMenuItem);
            }

            // Задействованные пункты
            menu.Items.Add(new Separator());
            AddMenuItem(menu.Items, instruments, "DeactivateObjectInstrument");
            AddMenuItem(menu.Items, instruments, "CopyObjectInstrument");
            AddMenuItem(menu.Items, instruments, "PasteObjectInstrument");
            AddMenuItem(menu.Items, instruments, "DeleteObjectInstrument");

            // Добавляем инструмент для вызова окна с перечнем найденных объектов.
            menu.Items.Add(new Separator());
            AddMenuItem(menu.Items, instruments, "FindObjectsInstrument");

            // МАСШТАБИРОВАНИЕ ИКОНОК МЕНЮ (в соответствие с настройками приложения пользователя) 
            double scale = ConfigBus.UIScale;
            // The scale is applied to the whole menu, including submenus built above.
            menu.LayoutTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>
        /// Определяет в зависимости от типа объекта какие пункты отображаются в контекстном меню
        /// </summary>
        /// <param name="items">пункты контекстного меню</param>
        /// <param name="instruments">список всех инструментов</param>
        /// <param name="obj">выбранный объект</param>
        private void AddMenuItems(ItemCollection items, IReadOnlyList<IInstrument> instruments, IObject obj)
        {
            // Checks run in order and the first matching type wins. An object implementing several
            // of these interfaces gets only the first branch's items.
            if (obj is ISubstanceManager) // Продукты
            {
                AddMenuItem(items, instruments, "DBManagerInstrument");
                AddMenuItem(items, instruments, "CreateCompositeLoadingInstrument");
            }
            else if (obj is ISubstance) // Вещества
            {
                // у веществ нет пунктов меню
            }
            else if (obj is ICompositeLoadingManager) // Расчет нагрузки для помещения
            {
                AddMenuItem(items, instruments, "CreateCompositeLoadingInstrument");
            }
            else if (obj is IBuilding) // Корпус
            {
                AddMenuItem(items, instruments, "AddRoomInstrument");
            }
            else if (obj is IBlock) // Помещение-блок
            {
                AddMenuItem(items, instruments, "ChangeBlockInstrument");
            }
            else if (obj is IRoom room) // Помещение
            {
                AddMenuItem(items, instruments, "AddPlacementInstrument");
                AddMenuItem(items, instruments, "AddCustomChartInstrument");
                AddMenuItem(items, instruments, "ChangeBlockInstrument");
                if (!room.RoomFeature.IsVentilationRoom())
                {
                    AddToVentMenuItem(room, items);
                }
            }
            else if ((obj is IPlacement) || (obj is ICompositeLoading))  // Блок(и) ГГ, пыли или ЛВЖ - Размещение ГГ, пыли или ЛВЖ
            {
                AddMenuItem(items, instruments, "AddGasLoadingInstrument");
                AddMenuItem(items, instruments, "AddLiquefiedGasLoadingInstrument");
                AddMenuItem(items, instruments, "AddLiquidLoadingInstrument");
                AddMenuItem(items, instruments, "AddDustLoadingInstrument");
                AddMenuItem(items, instruments, "AddSolidLoadingInstrument");
                AddMenuItem(items, instruments, "AddNonburnableLoadingInstrument");
                AddMenuItem(items, instruments, "AddCompositeLoadingInstrument");
            }
            else if (obj is ICompositeLoadingContainer) // Составная нагрузка
            {

            }
            else if (obj is ISingleSubstanceLoading || obj is IOutdoorInstallation) // Нагрузка или наружная установка
            {
                // An object without a "SubstanceName" property gets no items.
                if (obj.getProperty("SubstanceName") is not IProperty substanceNameProperty) return;
                object substance = substanceNameProperty.getValueAsObject();

                // Vapour or dust adds an inlet pipeline, vapour alone adds an outlet pipeline, and
                // liquid adds an evaporation surface. A substance matching several types gets each
                // matching item.
                if (substance is IVapor or IDust)
                {
                    AddMenuItem(items, instruments, "AddInPipelineInstrument");
                }

                if (substance is IVapor)
                {
                    AddMenuItem(items, instruments, "AddOutPipelineInstrument");
                }

                if (substance is ILiquid)
                {
                    AddMenuItem(items, instruments, "AddEvaporationSurfaceInstrument");
                }
            }
            else if (obj is IPipeline || (obj is IEvaporationSurface)) // Трубопровод или Поддон
            {

            }
            else if (obj is CGroupObject group) // Группа объектов
            {
                // All is true for an empty group, so an empty group also gets the block item.
                if ((group.getObjects().All(x => x is IRoom)))
                {
                    AddMenuItem(items, instruments, "ChangeBlockInstrument");
                }
            }
        }

        /// <summary>
        /// Изменяет цвет основного текста (не заголовка) неактивного пункта меню на стандартный
        /// </summary>
        /// <param name="sender">загружаемый в данный момент пункт меню</param>
        /// <param name="e"></param>
        private void MenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Searches depth-first and returns the first TextBlock found in the item's visual
            // tree. The tree exists only once the item is loaded.
            TextBlock FindTextBlock(DependencyObject obj)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    var textBlock = child as TextBlock;
                    if (textBlock != null)
                        return textBlock;
                    var textBlockFromChild = FindTextBlock(child);
                    if (textBlockFromChild != null)
                        return textBlockFromChild;
                }
                return null;
            }

            // Only disabled items are recoloured. Enabled items keep their template colours.
            if (sender is MenuItem menuItem && !menuItem.IsEnabled)
            {
                // если пункт неактивен, изменить цвет на стандартный (отмена поблечивания)
                TextBlock textBlock1 = FindTextBlock(menuItem);
                if (textBlock1 != null)
                    textBlock1.Foreground = SystemColors.ControlTextBrush;
            }
        }

        /// <summary>
        /// Добавляет пункт меню
        /// </summary>
        /// <param name="items">список пунктов</param>
        /// <param name="instruments">список инструментов</param>
        /// <param name="instrumentName">название инструмента</param>
        private void AddMenuItem(ItemCollection items, IReadOnlyList<IInstrument> instruments, string instrumentName)
        {
            // Instruments are matched by the exact name of their class. An unknown or missing
            // instrument adds nothing.
            var instrument = instruments.FirstOrDefault(x => x.GetType().Name.Equals(instrumentName));
            if (instrument == null) return;

            // The tooltip is used as a resource key, first in the telrara resources and then in
            // categories. If neither has it, the raw tooltip text is used.
            var header = telrara.Properties.Resources.ResourceManager.GetString(instrument.getToolTip())
                         ?? categories.Properties.Resources.ResourceManager.GetString(instrument.getToolTip())
                         ?? instrument.getToolTip();

            var menuItem = new MenuItem
            {
                Header = header,
                Icon = GetIconFromInstrument(instrument),
                InputGestureText = instrument.getHotKeyToolTip(),
                IsEnabled = instrument.getEnabled()
            };
            menuItem.Click += (sender, e) => { instrument.select(); };
            items.Add(menuItem);
        }

        /// <summary>
        /// Создает меню установки вытяжки из помещения
        /// </summary>
        /// <param name="room"></param>
        /// <param name="items"></param>
        private void AddToVentMenuItem(IRoom room, ItemCollection items)
        {
            var objects = _model.getObjectsCastSorted<IRoom>().Where(x => x.RoomFeature.IsVentilationRoom());

            if (objects.Any())
            {
                var createMenuItem = new MenuItem
                {
                    Header = categories.Properties.Resources.AddToVentRoom
                };
                items.Add(createMenuItem);

                foreach (var obj in objects)
                {
                    var lst = obj.RoomsThatVentilationExtractingFrom;
                    var menuItem = new MenuItem
                    {
                        Header = obj.Name
                    };
                    // A room already in a ventilation room's list gets a disabled entry. Add is
                    // therefore only offered for ids that ContainsKey reports absent.
                    if (lst.ContainsKey(room.getId()))
                    {
                        menuItem.IsEnabled = false;                    
                    }
                    else
                    {
                        // The handler captures lst and room, so the room is added to that
                        // ventilation room's list at click time.
                        menuItem.Click += (sender, e) => { lst.Add(room.getId(), room); };
                    }                  

                    createMenuItem.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// Получение ресурса с иконкой из инструмента-меню
        /// </summary>
        /// <param name="instrument"></param>
        /// <returns></returns>
        private object GetIconFromInstrument(IInstrument instrument)
        {
            // Only push-button instruments with a linked menu item supply an icon. All others
            // yield no icon.
            if (instrument is CPushButtonInstrument pushButtonInstrument)
            {
                if (pushButtonInstrument.LinkedMenuItem != null)
                    return pushButtonInstrument.LinkedMenuItem.Icon;
            }

            return null;
        }
    }
}
