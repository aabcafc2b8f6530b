/*
 * Builds a user-defined dependency chart for a room or a vapor or dust apparatus. The user picks
 * one of the parent's enabled descendants, then one of that object's visible whitelisted
 * properties as X, plus a range and a step count. Calc clones the parent and sweeps that property
 * on the clone across the range. At each value it reruns the category update and records a result
 * property (dPsum or dP) as Y in a private list that Points exposes. The property change handlers
 * reseed the range, clear the stored points and post report-update messages. SaveToPng runs Calc,
 * then hands the chart to an optional renderer, returning errors instead of throwing them.
 */
using System.Linq;

namespace categories.Objects
{
    /// <summary>
    /// Пользовательский график зависимости.
    /// </summary>
    public class CCustomChart : telrara.Objects.CObject, categories.BaseClasses.ICustomChart
    {
        /// <summary>
        /// Hidden enabled flag, true by default; CheckDeactivatedAfterSetParent can only turn it
        /// off, never back on.
        /// </summary>
        protected bool _IsEnabled = true;

        /// <summary>
        /// Object chosen in the first combo box. It stays null until the user picks one or
        /// CheckParameters fills it with the parent. Its runtime type decides which property names
        /// GetInputParametersList offers.
        /// </summary>
        protected telrara.Objects.IObject _InputParameterObject;

        /// <summary>
        /// A property of the real model object, never of a clone. Calc finds the matching property
        /// on its clone by reference comparison first, then by name.
        /// </summary>
        protected telrara.Objects.IProperty _InputParameter;

        /// <summary>
        /// Lower bound of the X range. OnInputParameterChange seeds it from the chosen property's
        /// current value, and Calc reads it directly.
        /// </summary>
        protected double _InputParameterMinimum;

        /// <summary>
        /// Upper bound of the X range. Nothing here requires it to be at least the minimum; the
        /// integer branch of Calc handles an inverted range.
        /// </summary>
        protected double _InputParameterMaximum;

        /// <summary>
        /// Stored as a text/number pair so the combo box can show the key and Calc can use the
        /// number. The default is 10 steps.
        /// </summary>
        protected System.Collections.Generic.KeyValuePair<string, int> _InputParameterSteps = new System.Collections.Generic.KeyValuePair<string, int>("10", 10);

        /// <summary>
        /// Computed (x, y) points in sweep order. Only Clear and Calc change the list, and Points
        /// returns it read-only.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, double>>
            _calcData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, double>>();

        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        public override void initialize()
        {
            // Base initialization runs before any property of this chart is registered.
            base.initialize();

            // The flag is not shown in the property grid but is marked as affecting the result.
            telrara.Objects.CBoolProperty prIsEnabled = new telrara.Objects.CBoolProperty("IsEnabled", this, nameof(_IsEnabled))
            {
                IsVisible = false,
                isAffectsTheResult = true
            };
            addProperty(prIsEnabled);

            // Object selector for X. Its items come from GetInputParameterObjectsList(root), and a
            // change cascades into OnInputObjectChange, which picks a default parameter.
            telrara.Objects.CComboBoxLinkProperty prInputParameterObject =
                new telrara.Objects.CComboBoxLinkProperty("InputParameterObject", this, nameof(_InputParameterObject))
            {
                DisplayName = categories.Properties.Resources.InputParameterObject,
                GetItemsFunction = GetInputParameterObjectsList,
                Category = "02_" + categories.Properties.Resources.Property_02_Input,
                OnChange = OnInputObjectChange
            };
            addProperty(prInputParameterObject);

            // Parameter selector. Its items depend on the current _InputParameterObject, and a
            // change goes to OnInputParameterChange, which reseeds the range.
            telrara.Objects.CComboBoxLinkToPropertyProperty prInputParameter =
                new telrara.Objects.CComboBoxLinkToPropertyProperty("InputParameter", this, nameof(_InputParameter))
                {
                    DisplayName = categories.Properties.Resources.InputParameter,
                    GetItemsFunction = GetInputParametersList,
                    Category = "02_" + categories.Properties.Resources.Property_02_Input,
                    OnChange = OnInputParameterChange

                };
            addProperty(prInputParameter);

            // The "0.###" format shows at most three decimals; changes go to
            // OnInputParameterRangeChange, which discards stale points.
            telrara.Objects.CDoubleProperty prInputParameterMinimum =
                new telrara.Objects.CDoubleProperty("InputParameterMinimum", this, nameof(_InputParameterMinimum))
                {
                    DisplayName = categories.Properties.Resources.InputParameterMinimum,
                    Category = "03_" + categories.Properties.Resources.Property_03_Calc,
                    Format = "0.###",
                    OnChange = OnInputParameterRangeChange

                };
            addProperty(prInputParameterMinimum);

            // Same display format and handler as the minimum, so editing either bound clears the
            // calculated points.
            telrara.Objects.CDoubleProperty prInputParameterMaximum =
                new telrara.Objects.CDoubleProperty("InputParameterMaximum", this, nameof(_InputParameterMaximum))
                {
                    DisplayName = categories.Properties.Resources.InputParameterMaximum,
                    Category = "03_" + categories.Properties.Resources.Property_03_Calc,
                    Format = "0.###",
                    OnChange = OnInputParameterRangeChange
                };
            addProperty(prInputParameterMaximum);

            // Combo box items are keyed "1" to "50" with matching ints, so through the UI the step
            // count stays between 1 and 50. The InputParameterSteps setter does not enforce that
            // range.
            telrara.Objects.CComboBoxProperty prInputParameterSteps =
                new telrara.Objects.CComboBoxProperty("InputParameterSteps", this, nameof(_InputParameterSteps))
                {
                    DisplayName = categories.Properties.Resources.InputParameterSteps,
                    Items = System.Linq.Enumerable.Range(1, 50).ToDictionary(
                        i => i.ToString(), i => i),
                    Category = "03_" + categories.Properties.Resources.Property_03_Calc,
                    OnChange = OnInputParameterRangeChange
                };
            addProperty(prInputParameterSteps);
        }

        public override string getDefaultName()
        {
            return categories.Properties.Resources.CustomChart;
        }

        /// <summary>
        /// Returns the object's room view if it has one, otherwise its vapor apparatus view,
        /// otherwise its dust apparatus view. An object with none of these yields null, as does a
        /// null argument.
        /// </summary>
        public override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            if (obj is null)
            {
                return null;
            }

            telrara.Objects.IObject o = obj.getObject<categories.BaseClasses.IRoom>() ??
                                    obj.getObject<categories.BaseClasses.ITechApparateVapor>() ?? obj.getObject<categories.BaseClasses.ITechApparateDust>();

            return o;
        }

        /// <summary>
        /// Fixed image file name, independent of the chart's state.
        /// </summary>
        public string ImageName
        {
            get
            {
                return "CustomChart.png";
            }
        }

        /// <summary>Объект включен</summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }

            set
            {
                // The setter goes through the registered "IsEnabled" property rather than writing
                // the field, while the getter reads the field directly.
                setPropertyValue("IsEnabled", value);
            }
        }

        /// <summary>
        /// Проверить действен ли элемент после установки родителя.
        /// </summary>
        public void CheckDeactivatedAfterSetParent()
        {
            // Деактивируем в случае...
            if (_parent is telrara.Objects.IDeactivatableObject parentDeact && !parentDeact.IsEnabled)
            {
                // ... ЕСЛИ родитель - деактивирован
                _IsEnabled = false;
            }
            else if (_parent is categories.BaseClasses.IRoom parentRoom)
            {
                // или ...
                if (parentRoom.RoomFeature != categories.BaseClasses.RoomFeature.None || parentRoom.CategoryByUser != categories.BaseClasses.TRoomCategory.rcUnknown)
                {
                    // ... ЕСЛИ родитель - спец.помещение или категория помещения установлена пользователем
                    _IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// После установки родителя.
        /// </summary>
        public override void afterSetParent()
        {
            // The check reads _parent, so it runs only after the base handling of the new parent.
            base.afterSetParent();
            CheckDeactivatedAfterSetParent();
        }

        /// <summary>
        /// Список объектов, которые могут быть использованы в качестве входных параметров графика.
        /// </summary>
        /// <param name="root">Корневой объект, объекты которого возвращаются. Обычно для ComboBox'а</param>
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> GetInputParameterObjectsList(telrara.Objects.IObject root)
        {
            // Stays empty when root is neither a room nor a vapor or dust apparatus, and also when
            // root is null.
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();
            if (root is categories.BaseClasses.IRoom room)
            {
                // The room itself always comes first in the list.
                System.Collections.Generic.List<telrara.Objects.IObject> objects = new System.Collections.Generic.List<telrara.Objects.IObject>() { room };
                // Only enabled placements are walked, in the order returned by
                // getChildsCastSorted; each one contributes itself and its qualifying descendants.
                foreach (categories.BaseClasses.IPlacement placement in room.getChildsCastSorted<categories.BaseClasses.IPlacement>().Where(x => x.IsEnabled))
                {
                    objects.AddRange(GetObjectsRecursive(placement));
                }
                // Distinct drops repeated objects, keeping first occurrences and their order. Each
                // entry shows the object's Name and carries the object itself as the value.
                result.AddRange(objects.Distinct().Select(x => new System.Collections.Generic.KeyValuePair<string, object>(x.Name, x)));
            }
            else if (root is categories.BaseClasses.ITechApparateVapor || root is categories.BaseClasses.ITechApparateDust)
            {
                // For an apparatus the list is the apparatus, then its enabled pipelines, then its
                // enabled evaporation surfaces. Only direct children are checked.
                result.Add(new System.Collections.Generic.KeyValuePair<string, object>(root.Name, root));
                result.AddRange(root.getChildsCastSorted<categories.BaseClasses.IPipeline>().Where(c => c.IsEnabled).Select(pipe => new System.Collections.Generic.KeyValuePair<string, object>(pipe.Name, pipe)));
                result.AddRange(root.getChildsCastSorted<categories.BaseClasses.IEvaporationSurface>().Where(c => c.IsEnabled).Select(surf => new System.Collections.Generic.KeyValuePair<string, object>(surf.Name, surf)));
            }
            return result;
        }

        /// <summary>
        /// Walks the tree below a placement. A placement yields itself plus everything found under
        /// its enabled explosion loadings and composite containers. An explosion loading yields
        /// itself plus its enabled pipelines and surfaces. A composite container yields its nested
        /// results, or nothing if those are empty. Any other type yields an empty list.
        /// </summary>
        private static System.Collections.Generic.List<telrara.Objects.IObject> GetObjectsRecursive(telrara.Objects.IObject obj)
        {
            if (obj is categories.BaseClasses.IPlacement placement)
            {
                System.Collections.Generic.List<telrara.Objects.IObject> objects = new System.Collections.Generic.List<telrara.Objects.IObject>() { placement };
                foreach (categories.BaseClasses.ILoading c in placement.getChildsCastSorted<categories.BaseClasses.ILoading>())
                {
                    if (c.IsEnabled)
                    {
                        // Enabled loadings of any other kind are skipped together with their
                        // children.
                        if (c is categories.BaseClasses.IExplosionLoading || c is categories.BaseClasses.ICompositeLoadingContainer)
                        {
                            objects.AddRange(GetObjectsRecursive(c));
                        }
                    }
                }
                return objects;
            }
            else if (obj is categories.BaseClasses.IExplosionLoading expl)
            {
                System.Collections.Generic.List<telrara.Objects.IObject> objects = new System.Collections.Generic.List<telrara.Objects.IObject>() { expl };
                objects.AddRange(expl.getChildsCastSorted<categories.BaseClasses.IPipeline>().Where(c => c.IsEnabled));
                objects.AddRange(expl.getChildsCastSorted<categories.BaseClasses.IEvaporationSurface>().Where(c => c.IsEnabled));
                return objects;
            }
            else if (obj is categories.BaseClasses.ICompositeLoadingContainer compositeLoadingContainer)
            {
                System.Collections.Generic.
                    List<telrara.Objects.IObject> objects = new System.Collections.Generic.List<telrara.Objects.IObject>();
                // Descends into the container's CompositeLoading, not into the container's own
                // children, using the same enabled and type filter as the placement branch.
                foreach (categories.BaseClasses.ILoading c in compositeLoadingContainer.CompositeLoading.getChildsCastSorted<categories.BaseClasses.ILoading>().Where(
                             x => x.IsEnabled && (x is categories.BaseClasses.IExplosionLoading || x is categories.BaseClasses.ICompositeLoadingContainer)))
                {
                    objects.AddRange(GetObjectsRecursive(c));
                }
                // A container with nothing to offer is left out entirely. For example, a container
                // holding only disabled loadings returns an empty list instead of itself.
                if (objects.Any())
                {
                    objects.Insert(0, compositeLoadingContainer);
                    return objects;
                }
            }
            // Reached both for types not handled above and for a composite container whose search
            // found nothing.
            return new System.Collections.Generic.List<telrara.Objects.IObject>();
        }

        /// <summary>
        /// Список объектов, которые могут быть использованы в качестве входных параметров графика.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> GetInputParameterObjectsList()
        {
            // This overload is the one Calc mirrors: Calc calls the private overload once on the
            // real parent and once on its clone.
            return GetInputParameterObjectsList(_parent);
        }

        /// <summary>
        /// Объект родитель на графике Y. От него берется свойство, значение которого будет использоваться как координата Y.
        /// По умолчанию равен родителю графика.
        /// </summary>
        public telrara.Objects.IObject InputParameterObject
        {
            get
            {
                return _InputParameterObject;
            }

            set
            {
                // The setter writes through the registered "InputParameterObject" property, not
                // through the field.
                getProperty("InputParameterObject").setValue(value);
            }
        }

        /// <summary>
        /// Sets the input object to the parent when none is chosen yet. It does nothing if the
        /// property is absent or already holds a value.
        /// </summary>
        public void CheckParameters()
        {
            telrara.Objects.CComboBoxLinkProperty prInputParameterObject =
                getProperty("InputParameterObject") as telrara.Objects.CComboBoxLinkProperty;
            if (!(prInputParameterObject is null) && prInputParameterObject.getValue() is null)
            {
                prInputParameterObject.setValue(_parent);
            }
        }

        /// <summary>
        /// Получить все свойства для выбранного объекта InputParameterObject.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> GetInputParametersList()
        {
            // Returns an empty list when no object is chosen or when the object's type is not
            // handled below.
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();
            if (_InputParameterObject is null)
            {
                return result;
            }

            string[] availablePropertyNames;
            // The first matching interface wins. For example, an object implementing both
            // IInPipelineGas and IInPipeline gets "d", "L", "q", "P" rather than only "q". When
            // adding types, keep the more specific interfaces above the general ones.
            if (_InputParameterObject is categories.BaseClasses.IRoom)
            {
                // Помещение
                availablePropertyNames = new[] { "Square", "Length", "Height", "A_hour" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IPlacement)
            {
                // Технологическое помещение
                availablePropertyNames = new[] { "Square" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IGasLoading)
            {
                // Горючий равномерно рассредоточенный газ 
                availablePropertyNames = new[] { "V", "P", "t", "GasDiffusionTime", "SwitchOffTime" };
            }
            else if (_InputParameterObject is categories.BaseClasses.ILiquidLoading)
            {
                // Жидкость
                availablePropertyNames = new[] { "V", "t", "SwitchOffTime",
                    "m_spray_without_vent",
                    "Tspraying"
                                                                                                        };
            }

            else if (_InputParameterObject is categories.BaseClasses.IDustLoading)
            {
                // Пыль
                availablePropertyNames = new[] {
                     "Mdust",
                     "SwitchOffTime", "Kfire", "DustF",
                     "mroom1", "mroom2", "beta1", "beta2", "Fp1", "Fp2", "Gp1", "Gp2", "Tdusting1", "Tdusting2", "alpha", "Vdust", "VdustConeHeight" };
            }
            else if (_InputParameterObject is categories.BaseClasses.ICompositeLoadingContainer)
            {
                // Смесь
                availablePropertyNames = new[] {
                     "Quantity"
                    };
            }
            else if (_InputParameterObject is categories.BaseClasses.IInPipelineGas)
            {
                // Горючий газ входной
                availablePropertyNames = new[] { "d", "L", "q", "P" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IInPipelineLiquid)
            {
                // Жидкость входной
                availablePropertyNames = new[] { "d", "L", "q" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IInPipeline)
            {
                // Трубопровод входной
                availablePropertyNames = new[] { "q" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IOutPipelineGas)
            {
                // Горючий газ выходной
                availablePropertyNames = new[] { "d", "L", "P" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IOutPipelineLiquid)
            {
                // Жидкость выходной
                availablePropertyNames = new[] { "d", "L" };
            }
            else if (_InputParameterObject is categories.BaseClasses.IEvaporationSurface)
            {
                // Испаряющаяся поверхность
                availablePropertyNames = new[] { "Square", "Mass" };
            }
            else if (_InputParameterObject is categories.BaseClasses.ITechApparateLiquefiedGas)
            {
                // Сжиженный горючий газ
                availablePropertyNames = new[] { "V", "P", "t", "LiquidVolumeRate", "SwitchOffTime", "PanSquare", "PanTemp" };
            }
            else if (_InputParameterObject is categories.BaseClasses.ITechApparateGas)
            {
                // Горючий газ
                availablePropertyNames = new[] { "V", "P", "t", "SwitchOffTime" };
            }
            else if (_InputParameterObject is categories.BaseClasses.ITechApparateLiquid)
            {
                // Жидкость
                availablePropertyNames = new[] {
                    "V", "t", "SwitchOffTime",
                    "PanSquare",
                    "m_spray_without_vent"
                };
            }
            else if (_InputParameterObject is categories.BaseClasses.ITechApparateDust)
            {
                // Взвесь горючей пыли
                availablePropertyNames = new[] { "Mdust", "MdustNearApp", "Disp", "Kfire", "SwitchOffTime", "Vdust", "VdustConeHeight" };
            }
            else
            {
                // Unhandled object types offer no parameters, which makes First() in
                // OnInputObjectChange throw.
                return result;
            }

            // The entries keep the array's order. Each name is expected to exist on the object,
            // because the returned property is used without a null check. Hidden properties are
            // left out.
            foreach (string prName in availablePropertyNames)
            {
                telrara.Objects.IProperty pr = _InputParameterObject.getProperty(prName);
                if (pr.IsVisible)
                {
                    // The visible DisplayName is the key, and the property object itself is the
                    // value stored into _InputParameter.
                    result.Add(new System.Collections.Generic.KeyValuePair<string, object>(pr.DisplayName, pr));
                }
            }

            return result;
        }

        /// <summary>
        /// Входной параметр(свойство у InputParameterObject), используемый как X.
        /// </summary>
        public telrara.Objects.IProperty InputParameter
        {
            get
            {
                return _InputParameter;
            }
        }

        /// <summary>
        /// Начало диапазона Х при расчете.
        /// </summary>
        public double InputParameterMinimum
        {
            get
            {
                return _InputParameterMinimum;
            }

            set
            {
                // Writes the field directly. Unlike editing through the property grid, this does
                // not call OnInputParameterRangeChange, so stored points are kept.
                _InputParameterMinimum = value;
            }
        }

        /// <summary>
        /// Конец диапазона Х при расчете.
        /// </summary>
        public double InputParameterMaximum
        {
            get
            {
                return _InputParameterMaximum;
            }

            set
            {
                // Writes the field directly, with no notification and no clearing of points.
                _InputParameterMaximum = value;
            }
        }

        /// <summary>
        /// Количество точек между InputParameterMinimum и InputParameterMaximum при расчете.
        /// </summary>
        public int InputParameterSteps
        {
            get
            {
                // Only the numeric half of the pair is exposed.
                return _InputParameterSteps.Value;
            }

            set
            {
                // Rebuilds the whole pair so the combo box text stays in step with the number. The
                // value is not checked against the 1 to 50 items.
                _InputParameterSteps = new System.Collections.Generic.KeyValuePair<string, int>(value.ToString(), value);
            }
        }

        /// <summary>
        /// Дефолтное значение для входного параметра.
        /// </summary>
        public void OnInputObjectChange(object obj)
        {
            // With no object chosen, the current parameter is left as it is.
            if (_InputParameterObject is null)
            {
                return;
            }

            // Selects the first offered property as the default parameter. First() throws if the
            // object has no visible whitelisted property.
            _ = getProperty("InputParameter").setValue(GetInputParametersList().First().Value);
        }

        /// <summary>
        /// Значение установлено.
        /// </summary>
        public void OnInputParameterChange(object obj)
        {
            // Old points belong to the previous parameter, so they are discarded before any report
            // update.
            Clear();
            telrara.Buses.MessageBus.sendMessage((int)telrara.Info.MessageCode.UPDATE_OBJECT_REPORT, this);
            if (_InputParameter is telrara.Objects.CDoubleProperty prDouble)
            {
                telrara.Objects.CDoubleProperty prInputParameterMinimum = getProperty("InputParameterMinimum") as telrara.Objects.CDoubleProperty;
                telrara.Objects.CDoubleProperty prInputParameterMaximum = getProperty("InputParameterMaximum") as telrara.Objects.CDoubleProperty;
                // Double parameters get plus or minus 20 percent, clipped to the property's
                // limits. For example, a value of 50 gives 40 to 60; a value of 100 with MaxValue
                // 110 gives 80 to 110.
                double min = System.Math.Max(prDouble.getValue() * 0.8, prDouble.MinValue);
                double max = System.Math.Min(prDouble.getValue() * 1.2, prDouble.MaxValue);
                _ = prInputParameterMinimum.setValue(min);
                _ = prInputParameterMaximum.setValue(max);
                // Both bounds take the input's measure unit so the range is displayed in the same
                // units.
                prInputParameterMinimum.MeasureUnit = prInputParameterMaximum.MeasureUnit = prDouble.MeasureUnit;
            }
            else if (_InputParameter is telrara.Objects.CIntProperty prInt)
            {
                telrara.Objects.CDoubleProperty prInputParameterMinimum = getProperty("InputParameterMinimum") as telrara.Objects.CDoubleProperty;
                telrara.Objects.CDoubleProperty prInputParameterMaximum = getProperty("InputParameterMaximum") as telrara.Objects.CDoubleProperty;
                // Integer parameters get half to double the value, with integer division and a
                // floor of 1. For example, 7 gives 3 to 14 and 1 gives 1 to 2. A value of 0 gives
                // min 1 and max 0, which Calc's inverted-range rule turns into 1 and 2.
                int min = System.Math.Max(prInt.getValue() / 2, 1);
                int max = prInt.getValue() * 2;
                _ = prInputParameterMinimum.setValue(min);
                _ = prInputParameterMaximum.setValue(max);
                // The bounds are double properties but take the integer parameter's unit.
                prInputParameterMinimum.MeasureUnit = prInputParameterMaximum.MeasureUnit = prInt.MeasureUnit;
            }

            // Sent after the bounds have changed, so the report shows the new range.
            telrara.Buses.MessageBus.sendMessage((int)telrara.Info.MessageCode.UPDATE_OBJECT_REPORT, this);
        }

        /// <summary>
        /// Диапазон или количество точек расчёта изменились.
        /// </summary>
        public void OnInputParameterRangeChange(object obj)
        {
            // Any change of range or step count makes the stored points stale.
            Clear();
            telrara.Buses.MessageBus.sendMessage((int)telrara.Info.MessageCode.UPDATE_OBJECT_REPORT, this);
            telrara.Buses.MessageBus.sendMessage((int)telrara.Info.MessageCode.UPDATE_OBJECT_REPORT, this);
        }

        /// <summary>
        /// Очистить расчётные данные.
        /// </summary>
        public void Clear()
        {
            // Points stays empty until the next Calc.
            _calcData.Clear();
        }

        /// <summary>
        /// Расчитать значения графика.
        /// </summary>
        public void Calc()
        {
            // Clearing first means every early return or exception below leaves Points empty
            // rather than stale.
            Clear();
            // Only parents that castToParent accepts are calculated; any other parent silently
            // yields no points.
            if (!(_parent is categories.BaseClasses.IRoom)
                && !(_parent is categories.BaseClasses.ITechApparateVapor)
                && !(_parent is categories.BaseClasses.ITechApparateDust))
            {
                return;
            }


            // The sweep works on a detached clone, so changing the parameter never touches the
            // user's model.
            telrara.Objects.IObject clone = _parent.CloneWithoutAddingToModel();

            // Локальные объекты можно оставить, но они никак не влияют на расчет
            // (даже рисовать не будет, т.к. рисуем только ICustomChart объекты)
            while (clone.getChild<categories.BaseClasses.ICustomChart>() is categories.BaseClasses.ICustomChart cchild)
            {
                // Removes every custom chart child from the clone, repeating until getChild finds
                // none.
                clone.removeChild(cchild);
            }

            // Меняемый параметр
            telrara.Objects.IProperty calculatingProp = null;
            // Both lists come from the same traversal. Index i in the original list is assumed to
            // match index i in the clone's list, which relies on identical order and filtering.
            var origObjects = GetInputParameterObjectsList(_parent).Select(kv => kv.Value as telrara.Objects.IObject).ToList();
            var cloneObjects = GetInputParameterObjectsList(clone).Select(kv => kv.Value as telrara.Objects.IObject).ToList();
            // Finds the original object that owns _InputParameter by reference. It then takes the
            // property with the same name from the clone at the same index, and stops at the first
            // match.
            for (int i = 0; calculatingProp is null && i < origObjects.Count; i++)
            {
                foreach (telrara.Objects.IProperty pr in origObjects[i].getProperties())
                {
                    if (ReferenceEquals(pr, _InputParameter))
                    {
                        calculatingProp = cloneObjects[i].getProperty(_InputParameter.Name);
                        break;
                    }
                }
            }
            // Thrown when no parameter is selected or its owner is no longer among the reachable
            // enabled objects.
            if (calculatingProp is null)
            {
                throw new categories.Exceptions.CustomChartUpdateException(Name + ": не определён входной параметр.", this);
            }

            // Список диапазонов значений
            System.Collections.Generic.List<double> valueList;
            // Double parameters produce steps + 1 evenly spaced values with both ends included.
            // For example, min 0, max 10 and 4 steps give 0, 2.5, 5, 7.5, 10.
            if (calculatingProp is telrara.Objects.CDoubleProperty)
            {
                valueList = new System.Collections.Generic.List<double>();
                int steps = _InputParameterSteps.Value;
                for (int i = 0; i <= steps; i++)
                {
                    double v = _InputParameterMinimum + i * (_InputParameterMaximum - _InputParameterMinimum) / steps;
                    valueList.Add(v);
                }
            }
            else if (calculatingProp is telrara.Objects.CIntProperty)
            {
                // Integer parameters use only whole numbers inside the range. For example, 2.3 to
                // 7.8 becomes 3 to 7.
                int minI = (int)System.Math.Ceiling(_InputParameterMinimum);
                int maxI = (int)System.Math.Floor(_InputParameterMaximum);
                if (minI > maxI)
                {
                    // An empty range is widened to two values. For example, min 1 and max 0 give 1
                    // and 2.
                    maxI = minI + 1;
                }

                int minMaxDiff = maxI - minI + 1;
                int steps = _InputParameterSteps.Value;
                // A small range is taken whole. For example, 3 to 7 with 10 steps gives 3, 4, 5,
                // 6, 7.
                if (minMaxDiff <= steps)
                {
                    valueList = System.Linq.Enumerable.Range(minI, minMaxDiff).Select(v => (double)v).ToList();
                }
                else
                {
                    valueList = new System.Collections.Generic.List<double>();
                    // A larger range is sampled at `steps` rounded positions. For example, 0 to 99
                    // with 10 steps gives a spacing of 11 and the values 0, 11, ..., 99. A single
                    // step gives spacing 0 and just minI.
                    double step = steps > 1 ? (double)(minMaxDiff - 1) / (steps - 1) : 0;
                    for (int i = 0; i < steps; i++)
                    {
                        int rndI = (int)System.Math.Round(i * step);
                        valueList.Add(minI + rndI);
                    }
                    // Rounding can repeat values; Distinct removes them and keeps ascending order.
                    valueList = new System.Collections.Generic.List<double>(valueList.Distinct());
                }
            }
            else
            {
                // Parameters that are neither double nor int produce no points.
                return;
            }

            // Only the clone's property is changed here, once, before the sweep.
            calculatingProp.isAffectsTheResult = false;
            foreach (double x in valueList)
            {
                // Every point reuses the same clone, so the last x remains set on it after the
                // loop.
                double y = CalcOne(clone, calculatingProp, x);
                _calcData.Add(new System.Collections.Generic.KeyValuePair<double, double>(x, y));
            }
        }

        /// <summary>
        /// Расчитать значение графика
        /// </summary>
        /// <param name="calcRoot">Корневой расчетный элемент</param>
        /// <param name="_calculatingProp">Меняемый параметр</param>
        /// <param name="x">Значение меняемого параметра</param>
        private double CalcOne(telrara.Objects.IObject calcRoot, telrara.Objects.IProperty _calculatingProp, double x)
        {
            // The double is written through setValue even for an integer property; in that case
            // the value is always whole.
            _ = _calculatingProp.setValue(x);

            // Only roots that are rooms or outdoor installations are recalculated. Any other clone
            // skips both switches and gives y = 0.
            try
            {
                // Запускаем расчет
                switch (calcRoot)
                {
                    case categories.BaseClasses.IRoom room:
                        room.UpdateCategory();
                        break;
                    case categories.BaseClasses.IOutdoorInstallation technology:
                        technology.UpdateCategory();
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Ловим ошибки категорирования
                if (e is categories.Exceptions.ICategoriesException)
                {
                    // Произошла ошибка расчета категорий
                    throw new categories.Exceptions.CustomChartUpdateException(e.Message, _parent);
                }
                else
                {
                    // Category calculation errors are rethrown above as chart errors naming the
                    // real parent with the same message. Every other exception propagates
                    // unchanged, and SaveToPng wraps it.
                    throw;
                }
            }

            // Расчет.
            double y = 0;
            // Y starts at 0, so a root with no matching case, or only negative or NaN results,
            // reports 0.
            switch (calcRoot)
            {
                case categories.BaseClasses.IRoom room:
                    // For a room, Y is the largest dPsum over all placements returned by
                    // getChildsCast, with no IsEnabled filter here. For example, 12.5, NaN and 30
                    // give 30.
                    foreach (categories.BaseClasses.IPlacement placement in room.getChildsCast<categories.BaseClasses.IPlacement>())
                    {
                        // The unboxing cast requires the stored value to be a boxed double.
                        double temp = (double)placement.getProperty("dPsum").getValueAsObject();
                        if (!System.Double.IsNaN(temp))
                        {
                            y = System.Math.Max(y, temp);
                        }
                    }
                    break;
                case categories.BaseClasses.IOutdoorInstallation technology:
                    // For an outdoor installation Y is its dP value taken as is, NaN included, and
                    // it must also be a boxed double.
                    y = (double)technology.getProperty("dP").getValueAsObject();
                    break;
            }

            return y;
        }

        /// <summary>
        /// Список точек для абсцисс и ординат.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<double, double>> Points
        {
            get
            {
                // Returns the live list, so a caller's view changes on the next Clear or Calc.
                return _calcData;
            }
        }

        /// <summary>
        /// Подпись к оси Х.
        /// </summary>
        public string AxisXTitle
        {
            get
            {
                // Without a parameter the generic label is used. Otherwise the label is "owner.
                // name" with ", unit" added when a unit exists. For example, owner "Room 1", name
                // "Height" and unit "m" give "Room 1. Height, m".
                return _InputParameter is null
                    ? categories.Properties.Resources.InputParameter
                    : _InputParameter.LinkedObject.Name + ". " + _InputParameter.DisplayName +
                    (string.IsNullOrWhiteSpace(_InputParameter.MeasureUnit) ? "" : ", " + _InputParameter.MeasureUnit);
            }
        }

        /// <summary>
        /// Подпись к ост Y.
        /// </summary>
        public string AxisYTitle
        {
            get
            {
                // The Y title is a fixed resource string, whatever parameter is chosen.
                return categories.Properties.Resources.CustomChartAxisYTitle;
            }
        }

        /// <summary>
        /// Сохранить график в формате PNG.
        /// </summary>
        /// <param name="filename">Имя файла.</param>
        /// <returns>Ошибка при вычислении и отрисовке графика. Иначе null.</returns>
        public categories.Exceptions.CustomChartUpdateException SaveToPng(string filename)
        {
            // Failures are returned rather than thrown. Chart errors pass through unchanged, and
            // any other exception is wrapped with the resource prefix and its message.
            try
            {
                Calc();
            }
            catch (categories.Exceptions.CustomChartUpdateException exc)
            {
                return exc;
            }
            catch (System.Exception exc)
            {
                return new categories.Exceptions.CustomChartUpdateException(categories.Properties.Resources.CustomChartUpdateException + " " + exc.Message, this);
            }

            // With no renderer registered nothing is written, yet the method still returns null as
            // for success.
            categories.BaseClasses.ChartBus.Renderer?.SaveCustomChart(this, filename);
            return null;
        }
    }
}
