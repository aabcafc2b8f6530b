/*
 * Holds one fire-load placement inside a room and works out its fire hazard category from the
 * enabled substance loadings beneath it, while building an explanatory LaTeX report in _latex.
 * UpdateCategory runs CalculateCategory, which first lets each loading and composite container
 * recompute its own category. It then sums explosion overpressure into a group total and a
 * maximum, and maps every loading to a category. The highest result wins; the В branch also
 * derives Hparam, Qsum, gsum and sometimes Lmin. Computed fields are exposed as hidden report
 * properties, and any failure in the update methods clears _latex before the exception is
 * rethrown.
 */
using telrara.Buses;
using telrara.Exceptions;
using telrara.Objects;
using categories.BaseClasses;
using categories.Exceptions;
using categories.Properties;
using LaTeX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static System.Math;
using Translations = telrara.Properties.Resources;

namespace categories.Objects
{
    /// <summary>
    /// Placement node of the model tree: its parent chain must reach a CRoom, and its children are
    /// loadings whose enabled state follows this object's IsEnabled.
    /// </summary>
    public class CPlacement : CObject, IPlacement
    {
        #region Поля

        /// <summary>
        /// Категория помещения (НПБ 110-03): A, Б, ..., Д
        /// </summary>
        private TRoomCategory _cat;

        /// <summary>
        /// Удельная пожарная нагрузка
        /// </summary>
        private double _gsum;

        /// <summary>
        /// Расчетное избыточное давление взрыва в помещении
        /// </summary>
        private double _dPsum;

        /// <summary>
        /// Расчетный суммарный тепловой эффект при сгорании горючего, МДж
        /// </summary>
        private double _Qsum;

        /// <summary>
        /// Параметр, характеризующий уровень воздействия пожара Hпар
        /// </summary>
        private double _Hparam;

        /// <summary>
        /// Удовлетворяет ли помещение усливию Q>0.64gH^2
        /// </summary>
        private bool _Q_above_064gH;

        #endregion Поля

        #region Конструкторы

        /// <summary>
        /// Leaves _Square at 30, _Height at NaN and _order at -1, so Height throws until a value is
        /// assigned and afterSetParent assigns an order.
        /// </summary>
        public CPlacement()
        {
        }

        /// <summary>
        /// Создание объекта c именем name, площадью square и высотой расположения пожарной нагрузки height
        /// </summary>
        public CPlacement(string name, double square, double height)
        {
            // The name is written straight to the base field, so no property-change path runs
            // during construction.
            base._name = name;
            _Square = square;
            _Height = height;
        }

        #endregion Конструкторы

        /// <summary>
        /// Инициализация объекта
        /// </summary>
        public override void initialize()
        {
            // Base initialisation runs first. The properties below are each created with their
            // backing field's name as a string, so renaming a field also needs that string
            // changed.
            base.initialize();

            // Свойства:

            #region Флаг активности -> _IsEnabled

            var p_IsEnabled = new CBoolProperty("IsEnabled", this, "_IsEnabled") { IsVisible = false, isAffectsTheResult = true };
            // Hidden but marked as affecting the result, so toggling activity counts as a change
            // to the calculation.
            addProperty(p_IsEnabled);

            #endregion Флаг активности -> _IsEnabled

            #region Описание -> _Description

            var p_Description = new CTextProperty("Description", this, "_Description")
            {
                DisplayName = Resources.Description,
                Category = "00_Identification",
                WidthEditField = 200.0
            };
            addProperty(p_Description);

            #endregion Описание -> _Description

            #region Площадь -> _Square

            // MinValue 1 keeps the area positive, which the gsum = Q/S step and the 10 m² floor in
            // the report rely on.
            var p_Square = new CDoubleProperty("Square", this, "_Square")
            {
                DisplayName = Resources.Square,
                Category = "01_Geom",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = Translations.muM2,
                MinValue = 1.0,
                isAffectsTheResult = true
            };
            addProperty(p_Square);

            #endregion Площадь -> _Square

            #region Высота расположения -> _Height

            // OnChange routes every edit through HeightUpdate, which clamps the height to the
            // room's lower cover level.
            var p = new CDoubleProperty("Height", this, "_Height")
            {
                DisplayName = Resources.MaxHeightOfLoadings,
                Category = "01_Geom",
                Format = "0.#",
                MeasureUnit = Translations.muMeter,
                MinValue = 0.0,
                isAffectsTheResult = true,
                OnChange = HeightUpdate
            };
            addProperty(p);

            #endregion Высота расположения -> _Height

            #region Категория (В1, ... Д) -> _cat

            // Category is stored as an integer property so the enum value can be persisted while
            // staying hidden from the editor.
            var pCategory = new CIntProperty("Category", this, "_cat") { IsVisible = false };
            addProperty(pCategory);

            #endregion Категория (В1, ... Д) -> _cat

            #region Внутренние свойства - оставлены для обратной совместимости

            // Clears the category and the report text before the result properties are registered,
            // so a fresh object starts without stale output.
            Reset();

            #region dPsum

            // The hidden properties from here on expose computed results for reports and for
            // lookups by name, such as getProperty("dPsum") in the explosion paragraph and
            // Str("Hparam") in the В calculation.
            var prop_dPsum = new CDoubleProperty("dPsum", this, "_dPsum")
            {
                DisplayName = "dPsum",
                isInReport = true,
                IsVisible = false,
                Format = "0.##",
                MeasureUnit = Translations.mukPa
            };
            addProperty(prop_dPsum);

            #endregion dPsum

            #region Qsum

            var propQsum = new CDoubleProperty("Qsum", this, "_Qsum")
            {
                DisplayName = "Qsum",
                isInReport = true,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = Translations.muMJ
            };
            addProperty(propQsum);

            #endregion Qsum

            #region gsum

            CDoubleProperty pgsum = new CDoubleProperty("gsum", this, "_gsum")
            {
                DisplayName = "gsum",
                isInReport = true,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = Translations.muMJPerM2
            };
            addProperty(pgsum);

            #endregion gsum

            #region Hparam

            var prop_Hparam = new CDoubleProperty("Hparam", this, "_Hparam")
            {
                DisplayName = "Hparam",
                isInReport = true,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = Translations.muMeter
            };
            addProperty(prop_Hparam);

            #endregion Hparam

            #region Q_above_064gH

            var prop_Q_above_064gH = new CBoolProperty("Q_above_064gH", this, "_Q_above_064gH")
            {
                DisplayName = "Q_above_064gH",
                isInReport = true,
                IsVisible = false
            };
            addProperty(prop_Q_above_064gH);

            #endregion Q_above_064gH

            #region Lmin

            var prop_Lmin = new CDoubleProperty("Lmin", this, "_Lmin")
            {
                DisplayName = "Lmin",
                isInReport = true,
                IsVisible = false,
                Format = "0.#",
                MeasureUnit = Translations.muMeter
            };
            addProperty(prop_Lmin);

            #endregion Lmin

            #region Order

            // Backs the Order property; -1 means no order has been assigned yet.
            var prop_Order = new CIntProperty("Order", this, "_order")
            {
                Category = "Order",
                DisplayName = "Order",
                IsVisible = false
            };
            addProperty(prop_Order);

            #endregion Order

            #endregion Внутренние свойства - оставлены для обратной совместимости
        }

        /// <summary>
        /// Наименование по умолчанию
        /// </summary>
        public override string getDefaultName() => Resources.Placement;

        //Конвертор объекта в объект родительского класса
        public override IObject castToParent(IObject obj) => obj.getObject<IRoom>();

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            // Reads the field directly, whereas the setter goes through setPropertyValue so
            // property-change handling applies.
            get
            {
                return _Description;
            }
            set
            {
                setPropertyValue("Description", value);
            }
        }

        /// <summary>
        /// Активен или неактивен
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Sets the field directly rather than through setPropertyValue, then pushes the
                // same value to every deactivatable child.
                _IsEnabled = value;

                // Устанавливаем это же состояние всем последователям

                foreach (var d in getChildsCast<IDeactivatableObject>())
                {
                    // Each child's notification flag is switched off while its IsEnabled changes
                    // and then restored. Without this, every child would raise its own change
                    // message; only this object reports the change below.
                    var tmpChangeEnabled = d.IsChangeNotificationEnabled;
                    d.IsChangeNotificationEnabled = false;
                    d.IsEnabled = value;
                    d.IsChangeNotificationEnabled = tmpChangeEnabled;
                }

                if (IsChangeNotificationEnabled)
                {
                    // Sends message 12 with the IsEnabled property as payload, and only when this
                    // object's own notifications are on.
                    MessageBus.sendMessage(12, getProperty("IsEnabled"));
                }
            }
        }

        /// <summary>
        /// Проверяет занесенное при создании значение активности. Если помещение курится, то оно не содержит нагрузок, значит,
        /// также необходимо сделать пожарную нагрузку неактивной.
        /// </summary>
        public void CheckDeactivatedAfterSetParent()
        {
            // Ignored when the parent is not a CRoom, so the stored flag stays as it was.
            if (_parent is CRoom r)
            {
                // Overwrites any stored activity flag. The placement is enabled only when the room
                // is enabled, is not a ventilation room and has no category set by the user
                // (CategoryByUser == rcUnknown).
                _IsEnabled = r.IsEnabled && !r.RoomFeature.IsVentilationRoom() && r.CategoryByUser == TRoomCategory.rcUnknown;
            }
        }

        /// <summary>
        /// Действия после назначения parent
        /// </summary>
        public override void afterSetParent()
        {
            base.afterSetParent();

            // Runs before the order assignment, so the activity flag already reflects the new
            // parent.
            CheckDeactivatedAfterSetParent();

            // Установка порядкого номера: он равен максимальному номеру + 1 от всех объектов-сыновей
            if (_order == -1 && _parent != null)
            {
                // Takes the largest sibling order plus one; for example, siblings numbered 0 and 2
                // give this placement 3. It runs only while _order is still -1, so an existing
                // order survives a re-parenting.
                Order = _parent.getChildsCast<IOrderedObject>().Max(x => x.Order) + 1;
            }
        }

        /// <summary>
        /// Код в LaTeX
        /// </summary>
        public string LatexCode
        {
            // Returns whatever report text has accumulated so far; it is empty after Reset or
            // after a failed update.
            get { return _latex.ToString(); }
        }

        /// <summary>
        /// Площадь
        /// </summary>
        public double Square
        {
            get { return _Square; }
            set { setPropertyValue("Square", value); }
        }

        /// <summary>
        /// Высота расположения пожарной нагрузки
        /// </summary>
        public double Height
        {
            get
            {
                // NaN marks a height that was never entered; reading it then throws
                // PropertyIsNotDefinedException instead of letting NaN flow into Hparam.
                if (!double.IsNaN(_Height))
                {
                    return _Height;
                }

                throw new PropertyIsNotDefinedException(getProperty("Height"));
            }
            set
            {
                setPropertyValue("Height", value);
            }
        }

        /// <summary>
        /// Вызывается после изменения высоты _Height
        /// </summary>
        private void HeightUpdate(object obj) => UpdatePropertiesCondition();

        /// <summary>
        /// Обновляет состояния свойств: видимость/не видимость, активность/неактивности,
        /// корректность значений свойств. Обновляет состояния дочерних объектов, если bWithChilds установлено в true.
        /// </summary>
        /// <param name="bWithChilds">true - обновить состояние дочерних объектов</param>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // Without an IRoom ancestor the height check is skipped and only the base update runs.
            var r = this.getObjectCast<IRoom>();

            // Проверка на Height
            if (r != null && _Height > r.CoverLowLevel)
            {
                var strHeight = r.getProperty("CoverLowLevel").ToFormattedString();

                // The message names the room, the placement, the height property, its old value
                // and the cover level it is being replaced with.
                var error = $"{r.Name}. {base.Name}:\n" +
                    string.Format(Resources.PropertyValueChangedByProgram,
                        getProperty("Height").DisplayName,
                        getProperty("Height").ToFormattedString(),
                        strHeight);

                var general = ParameterBus.getParameter("ProgramShortName", "FireCategories");
                DialogBus.Show(error, general, DialogButtons.OK, DialogIcon.Warning);

                // Written straight to the field, not through the Height setter, so the correction
                // does not go back through setPropertyValue and OnChange.
                _Height = r.CoverLowLevel;
            }

            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Загрузка с минимальным расчетным количеством (нужно для вычисления Lmin)
        /// </summary>
        /// <returns></returns>
        public ISingleSubstanceLoading GetLoadingWithMinQ()
        {
            // Stays null when there are no enabled single loadings; CalcLmin calls GetLmin on the
            // result without a null check.
            ISingleSubstanceLoading loading = null;
            double min = double.MaxValue;

            foreach (var item in CompositeLoadingExtentions.GetAllEnabledSingleLoadings(this))
            {
                double q;
                try
                {
                    // Reading q throws when the substance's q is undefined.
                    q = item.Key.Substance.q;
                }
                catch (PropertyIsNotDefinedException)
                {
                    // A loading with undefined q is returned at once and ends the search, ahead of
                    // any numeric minimum already found.
                    loading = item.Key;
                    break;
                }
                // A strict comparison, so on a tie the first loading met keeps its place.
                if (q < min)
                {
                    loading = item.Key;
                    min = q;
                }
            }
            return loading;
        }

        /// <summary>
        /// Метод, похожий на clone() этого объекта, но UUID у этого объекта будет таким же, как у исходного объекта obj
        /// </summary>
        public override IObject CloneWithoutAddingToModel()
        {
            // The base clone gets a new identity; copying this object's id back lets the copy
            // stand in for this object.
            var z = base.CloneWithoutAddingToModel();
            z.setId(getId());
            return z;
        }

        #region IPlacement

        /// <summary>
        /// Категория (А, Б, В1 - В4, Г, Д)
        /// </summary>
        public TRoomCategory Category
        {
            get { return _cat; }
            // Plain field assignment with no property notification; CalculateCategory and Reset
            // set the category through here.
            set { _cat = value; }
        }

        /// <summary>
        /// Удельная пожарная нагрузка
        /// </summary>
        public double gsum => _gsum;

        /// <summary>
        /// Имя картинки (относительно этого assembly)
        /// </summary>
        public string ImageName => "Placement.png";

        /// <summary>
        /// Min расстояние от зоны возможного образования пожара до ближайшей строительной конструкции перекрытия здания с регламентируемым пределом огнестойкости (Lmin)
        /// </summary>
        public double Lmin => _Lmin;

        /// <summary>
        /// Расчет Lmin
        /// </summary>
        public void CalcLmin()
        {
            // Picks the loading with the smallest q, or one whose q is undefined. Lmin is then
            // derived from the clear height, for example a cover level of 6 m and a height of 2 m
            // give Hparam 4 m.
            var ls = GetLoadingWithMinQ();

            _Hparam = this.getObjectCast<CRoom>().CoverLowLevel - Height;

            _Lmin = ls.GetLmin(_Hparam);
        }

        /// <summary>
        /// Wraps CalculateCategory so that a failure leaves no partial report text behind; the
        /// exception still reaches the caller.
        /// </summary>
        public void UpdateCategory()
        {
            try
            {
                CalculateCategory();
            }
            catch (Exception)
            {
                // Clears the whole accumulated report, including text written before the failing
                // step.
                _latex.Clear();
                throw;
            }
        }

        /// <summary>
        /// Определение категории участка по его пожарным нагрузкам
        /// </summary>
        void CalculateCategory()
        {
            // Casting to CRoom means the calculation needs a CRoom ancestor, not just any IRoom.
            var room = this.getObjectCast<CRoom>();
            // Категория устанавливается пользователем
            if (room.CategoryByUser != TRoomCategory.rcUnknown)
            {
                // A user-chosen category short-circuits the calculation: no loadings are examined
                // and no report text is written.
                Category = room.CategoryByUser;
                return;
            }

            var loadings = CompositeLoadingExtentions.GetAllEnabledSingleLoadings(this);

            if (!loadings.Any())
            {
                // A placement without enabled single loadings cannot be categorised, so it fails
                // here instead of falling through to rcUnknown.
                throw new ObjectIsEmptyException(this);
            }

            // Вновь спускаем category для нагрузок. Проверяем так же по тех. части
            foreach (var l in loadings.Keys)
            {
                // Solid loadings that already hold category text are left as they are; every other
                // loading is reset and recalculated against this placement.
                if (!(l is ISolidLoading) || string.IsNullOrEmpty(l.LatexCode_Category))
                {
                    l.Reset();
                    l.UpdateCategory(this);
                }
            }
            // Проставляем категории всем составным нагрузкам (IEnabled == true)
            GetAllChildsCast<ICompositeLoadingContainer>().Where(x => x.IsEnabled).ToList().ForEach(x => { x.UpdateCategory(this); });

            #region ДАВЛЕНИЕ ВЗРЫВА

            // Нагрузки, имеющие свойство is_in_group_DP
            var loadings_explosion = loadings.Keys.OfType<IExplosionLoading>();

            // Считаем dP для группы веществ (которая dP_group)
            double dP_group = 0.0;
            // The quantity that counts is capped by MaxQuantityInGroup. For example, dP 3 kPa with
            // quantity 2 and cap 1 adds 3; a second member with dP 4 kPa and quantity 1 adds 4, so
            // dP_group is 7 kPa.
            foreach (var l in loadings_explosion)
            {
                if (l.isInGroupDP)
                {
                    // Вещество должно быть обязательно в группе DP
                    dP_group += l.dP * Min(loadings[l], l.MaxQuantityInGroup);
                }
            }

            // Далее расчет dPsum производится как максимум из (dP_group и значения dP всех остальных веществ)
            const string propDPName = "dP";

            // dPsum
            _dPsum = Max(dP_group,
                (from expl in loadings_explosion
                 select expl.dP).DefaultIfEmpty(0.0).Max());

            #endregion ДАВЛЕНИЕ ВЗРЫВА

            #region Определение категории помещения по НПБ 110-03 (Приложение А)

            // Maps one loading to a category. Group members are judged by the group total, so
            // members of 3 and 4 kPa both exceed 5 kPa through the 7 kPa sum.
            Func<ISingleSubstanceLoading, TRoomCategory> getCategoryForLoading = (ISingleSubstanceLoading l) =>
            {
                if (l is IExplosionLoading loading)
                {
                    // The overpressure threshold is 5 kPa; only values strictly above it lead to
                    // categories А or Б.
                    if ((loading.isInGroupDP ? dP_group : loading.dP) > 5.0)
                    {
                        // А: ГГ, ЛВЖ, ГЖ
                        if (loading.Substance is CGas)
                        {
                            return TRoomCategory.rcA;
                        }

                        if (loading.Substance is CLiquid liq)
                        {
                            // A liquid with flash point Tvsp at or below 28 gives rcA, a higher
                            // one gives rcB.
                            if (liq.Tvsp <= 28.0)
                            {
                                return TRoomCategory.rcA;
                            }

                            return TRoomCategory.rcB;
                        }

                        // Б: Горючая пыль
                        if (loading.Substance is CDust)
                        {
                            return TRoomCategory.rcB;
                        }

                        // 15.12 - теперь вещества можно выбирать отделно
                        if (loading.Substance is CSpecificSubstance)
                        {
                            return TRoomCategory.rcA;
                        }

                        // Any other substance type above the threshold stops the calculation with
                        // an exception.
                        throw new NotImplementedException("Unknown substance.");
                    }
                    else if (room.RoomFeature == RoomFeature.CarService ||
                        room.RoomFeature == RoomFeature.CarParking)
                    {
                        return TRoomCategory.rcV;
                    }
                    else
                    {
                        // В: твердые, жидкие, пыль, металлы, горючие газы
                        if (loading.Substance is CGas)
                        {
                            // Здесь может быть две ситуации, когда dP < 5: и горючий газ применяется как топливо, и не применяется
                            if (loading.IsUsedAsFuel)
                            {
                                return TRoomCategory.rcG;
                            }

                            return TRoomCategory.rcD;
                        }

                        // В
                        return TRoomCategory.rcV;
                    }
                }

                // Не взрывоопасное вещество
                if (l is CNonburnableLoading notBurn)
                {
                    // Non-burnable loadings give rcG when hot and rcD when not.
                    if (notBurn.IsHot)
                    {
                        return TRoomCategory.rcG;
                    }
                    else
                    {
                        return TRoomCategory.rcD;
                    }
                }

                // Every other loading that is neither explosive nor non-burnable gives rcV.
                return TRoomCategory.rcV;
            };

            // The largest enum value among all loadings wins. The empty default cannot be reached
            // here, because an empty set already threw above.
            var maxCat = (from x in loadings.Keys
                          select getCategoryForLoading(x)).DefaultIfEmpty(TRoomCategory.rcUnknown).Max();

            #endregion Определение категории помещения по НПБ 110-03 (Приложение А)

            // Values at or above rcB are the explosion categories А and Б, per the comment below;
            // they get an overpressure table and summary paragraph.
            if (maxCat >= TRoomCategory.rcB)
            {
                // Категория: А и Б
                Category = maxCat;
                // A positive group sum switches to the five-column table that adds the capped
                // quantity and the group total.
                bool hasLiquids = dP_group > 0.0;
                double[] table_width = hasLiquids ? new double[] { 0.2, 0.2, 0.2, 0.2, 0.2 } : new double[] { 0.35, 0.35, 0.3 };

                using (var t = _latex.NewTable("Максимальное избыточное давление взрыва на участке", table_width))
                {
                    var header = new List<string> { Translations.Name, Resources.FireLoading, "Избыточное давление взрыва, кПа" };
                    if (hasLiquids)
                    {
                        header.Add("Количество при расчете суммарного давления взрыва");
                        header.Add("Суммарное давление взрыва, кПа");
                    }

                    t.AddRow(header);

                    // Group members are ordered by the shared object comparer so that the rows and
                    // the multirow cell line up.
                    var loadings_explosion_inGroup = loadings_explosion.Where(x => x.isInGroupDP)
                        .OrderBy(x => (IObject)x, CategoriesObjectComparer.GetInstance()).ToList();

                    // Recomputes the same capped sum as dP_group; it both sorts the group and
                    // fills its merged total cell.
                    var dP_group_inTable = (from exp in loadings_explosion_inGroup
                                            select exp.dP * Min(loadings[exp], exp.MaxQuantityInGroup)).DefaultIfEmpty(0.0).Sum();
                    int group_count = loadings_explosion_inGroup.Count;

                    // Sorts by the value that decided each loading's category, so the group sits
                    // as one block at its total, and the comparer breaks ties.
                    var loadings_exlosion_sort = loadings_explosion
                        .OrderByDescending(x => x.isInGroupDP ? dP_group_inTable : x.dP)
                        .ThenBy(x => (IObject)x, CategoriesObjectComparer.GetInstance());

                    // Ensures the group rows are written once, at the first group member reached
                    // in the sorted order.
                    bool isFirstInGroup = false;

                    foreach (var item in loadings_exlosion_sort)
                    {
                        if (item.isInGroupDP)
                        {
                            if (!isFirstInGroup)
                            {
                                for (int i = 0; i < loadings_explosion_inGroup.Count; i++)
                                {
                                    var L = new List<string> { loadings_explosion_inGroup[i].Name.ToLatexValidString(),
                                                                loadings_explosion_inGroup[i].Substance?.SubstanceName?.ToLatexValidString() ?? string.Empty };
                                    L.Add(loadings_explosion_inGroup[i].getProperty(propDPName).ToString());
                                    L.Add((Min(loadings[loadings_explosion_inGroup[i]], loadings_explosion_inGroup[i].MaxQuantityInGroup)).ToString());
                                    if (i == 0)
                                    {
                                        // Only the first group row carries the total, merged
                                        // across group_count rows.
                                        L.Add(CLatexTable.Multirow(group_count, $"{dP_group_inTable:0.##}"));
                                    }

                                    t.AddRow(L);
                                }

                                isFirstInGroup = true;
                            }
                        }
                        else
                        {
                            var s = item.getProperty(propDPName).ToString();

                            var L = new List<string> { item.Name.ToLatexValidString(),
                                                    item.Substance?.SubstanceName?.ToLatexValidString() ?? string.Empty,
                                                    $"{s}"
                                                };

                            // In the wider table a loading outside the group shows quantity 1 and
                            // repeats its own dP as its sum.
                            if (hasLiquids)
                            {
                                L.Add("1");
                                L.Add(s);
                            }

                            t.AddRow(L);
                        }
                    }
                }

                // Uses the formatted dPsum property, so the paragraph shows the same rounding as
                // the report field.
                string s1 = $"{getProperty("dPsum")}~{Translations.mukPa}";
                _latex.AddParagraph("\\bfseries Максимальное избыточное давление взрыва на участке «" +
                    Name.ToLatexValidString() + $"» составляет {s1}.");
            }
            else if (maxCat == TRoomCategory.rcV)
            {
                // Категория: В

                // Hparam
                _Hparam = room.CoverLowLevel - Height;
                // Hparam is formatted once and reused in both condition checks below.
                var s6 = this.Str("Hparam").ToLatexEquationString();

                // These results are rebuilt from scratch on each run; Lmin stays NaN unless the В4
                // branch calls CalcLmin.
                _Qsum = 0.0;
                _Lmin = double.NaN;

                _Q_above_064gH = false;

                foreach (var l in loadings)
                {
                    // Each loading's contribution is weighted by its quantity from the dictionary.
                    _Qsum += l.Value * CalcHelperDLL.CalcQ(l.Key.Substance.H, l.Key.FullMassForCategoryV, _Hparam, Height);
                }

                _gsum = CalcHelperDLL.Calc_gsum(Square, _Qsum, _Hparam);

                StringBuilder strChecked = null;

                // Расчет _latex
                if (_gsum > 2200.0)
                {
                    // gsum above 2200 gives В1 with no further check, so strChecked stays null and
                    // no condition section is written.
                    Category = TRoomCategory.rcV1;
                }
                else if (_gsum > 1400.0)
                {
                    strChecked = new StringBuilder();
                    var qsumr = this.StrF("Qsum");
                    // 1408 is 0.64 × 2200; with H = 4 m this gives 1408 × 16 = 22528 MJ, the value
                    // shown for 0.64·g·H².
                    var gH = 1408.0 * _Hparam * _Hparam;
                    var s4 = $"{gH:0.##}";
                    var s5 = room.Str("CoverLowLevel");

                    strChecked.AddParagraph($"Минимальное расстояние от поверхности пожарной нагрузки до нижнего пояса ферм перекрытия (покрытия): $H = {s5} - {this.Str("Height")} = {s6}$~м.");
                    strChecked.AddParagraph($"$Q = {qsumr}$; $0{{,}}64 g_т H^2 = 0{{,}}64 \\cdot 2200 \\cdot {s6}^2 = {s4}$~МДж.");

                    // Q > 0.64gH*H
                    if (CalcHelperDLL.Q_above_064gH_rcV1(_Qsum, _Hparam, _gsum))
                    {
                        _Q_above_064gH = true;
                        strChecked.AddParagraph("Условие выполняется.");
                        Category = TRoomCategory.rcV1;
                    }
                    else
                    {
                        strChecked.AddParagraph("Условие не выполняется.");
                        Category = TRoomCategory.rcV2;
                    }
                }
                else if (_gsum > 180.0)
                {
                    // 180.0 < g < 1400.0

                    strChecked = new StringBuilder();
                    var qsumr = this.StrF("Qsum").ToLatexEquationString();
                    // 896 is 0.64 × 1400; with H = 4 m this gives 896 × 16 = 14336 MJ.
                    var gH = 896.0 * _Hparam * _Hparam;
                    var s4 = $"{gH:0.##}";
                    var s5 = room.Str("CoverLowLevel");

                    strChecked.AddParagraph($"Минимальное расстояние от поверхности пожарной нагрузки до нижнего пояса ферм перекрытия (покрытия): $H = {s5} - {this.Str("Height")} = {s6}$~м.");
                    strChecked.AddParagraph($"$Q = {qsumr}$; $0{{,}}64 g_т H^2 = 0{{,}}64 \\cdot 1400 \\cdot {s6}^2 = {s4}$~МДж.");

                    // Q > 0.64gH*H
                    if (CalcHelperDLL.Q_above_064gH_rcV2(_Qsum, _Hparam, _gsum))
                    {
                        _Q_above_064gH = true;
                        strChecked.AddParagraph("Условие выполняется.");
                        Category = TRoomCategory.rcV2;
                    }
                    else
                    {
                        strChecked.AddParagraph("Условие не выполняется.");
                        Category = TRoomCategory.rcV3;
                    }
                }

                else if (_gsum > 0.0)
                {
                    // Условия (Б.4)
                    if (Square <= 10.0)
                    {
                        Category = TRoomCategory.rcV4;
                    }
                    else
                    {
                        Category = TRoomCategory.rcV3;
                    }

                    if (Category == TRoomCategory.rcV4)
                    {
                        // Calc Lmin

                        // Кол-во зон больше одной
                        if (room.getChildsCast<IPlacement>().Where(x => x.IsEnabled).Skip(1).Any())
                        {
                            CalcLmin();
                        }
                    }
                }

                // Условия отсутствуют
                else
                {
                    // A zero or negative gsum cannot be categorised within В, so the calculation
                    // stops.
                    throw new ConfigurationNotSupportedException("Удельная пожарная нагрузка равна нулю.", this);
                }

                // Подробное описание расчета для В1-В3 _latex

                _latex.AddSubSubSection("Определение удельной пожарной нагрузки");
                _latex.AddParagraph("Пожарная нагрузка на участке:");

                // The table lists each loading's contribution.
                _latex.AppendLine(GetLatexTableForQsum());

                _latex.AddParagraph("Удельная пожарная нагрузка определяется по формуле:");

                this.StrF("Qsum", out string strq, out string strqdim);

                string strs;
                string strsdim;
                // The formula shows the real area only above 10 m²; otherwise it shows 10.
                if (Square > 10.0)
                {
                    this.StrF("Square", out strs, out strsdim);
                }
                else
                {
                    strs = "10";
                    strsdim = "10~\\text{м²}";
                }

                // Appends the formula line; _latex is cleared only by Reset or on failure, so
                // running the calculation again without Reset appends a second copy.
                _latex.AddEquation($"g = Q/S = {strq}/{strs} = {this.StrF("gsum")},");
                _latex.AddParagraph("где:");

                using (CLatexTable t1 = _latex.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    t1.AddRow("$Q$ --", "суммарная пожарная нагрузка на участке", $"${strqdim}$");
                    t1.AddRow("$S$ --", "площадь участка" + (Square < 10.0 ? " (при площади менее 10~м², принимается значение 10~м²)" : ""), $"${strsdim}$");
                }

                // Если элемент not null, то была проведена проверка условия Б.5 - 196-ФЗ
                if (strChecked != null)
                {
                    _latex.AddSubSubSection("Проверка условия (Б.5) СП~12");

                    _latex.AddParagraph("Если при определении категорий В2 или В3 количество пожарной нагрузки $Q$, определённое по формуле (Б.2), отвечает " +
                        "неравенству $Q \\geqslant 0{,}64 g_т H^2$, то помещение будет относиться к категориям В1 или В2 соответственно.");
                    _latex.AppendLine(strChecked.ToString());
                }
            }
            else
            {
                // Category: Г - Д

                // Просто устанавливаем категорию
                Category = maxCat;
            }
        }

        private string GetLatexTableForQsum()
        {
            // Maps each direct enabled burnable child to its flattened single loadings and their
            // multiplied quantities.
            Dictionary<IObject, List<Tuple<ISingleSubstanceLoading, int>>> dicLatexLines = new Dictionary<IObject, List<Tuple<ISingleSubstanceLoading, int>>>();

            // Сбор информации о пожарных нагрузках
            foreach (var l in this.getChildsCast<ILoading>().Where(x => x.IsEnabled && !(x is INonburnableLoading)))
            {
                dicLatexLines.Add(l, GetSingleLoadingsWithQuantity(l, 1));
            }

            var qsum = 0.0;

            StringBuilder sb = new StringBuilder();

            // The quantity column appears only if some line has a quantity above 1; otherwise
            // index 3 is removed from the header and from every row.
            bool hasGroups = dicLatexLines.Values.Any(lst => lst.Any(t => t.Item2 > 1));

            // The seven-column widths include the quantity column; the six-column set is used
            // without it.
            double[] mas = (hasGroups) ?
                new double[] { 0.05, 0.20, 0.25, 0.10, 0.10, 0.15, 0.15 } :
                new double[] { 0.05, 0.25, 0.30, 0.10, 0.15, 0.15 };

            using (CLatexTable table = sb.NewTable("", mas))
            {
                var r_header = new List<string>
                {
                    "№",
                    Translations.Name,
                    Resources.FireLoading,
                    Resources.Quantity,
                    Resources.Mass,
                    Resources.LowerHeatingValue,
                    "Пожарная нагрузка"
                };

                if (!hasGroups)
                {
                    r_header.RemoveAt(3);
                }

                table.AddRow(r_header);

                int index = 0;

                foreach (var item in dicLatexLines.OrderBy(x => x.Key, CategoriesObjectComparer.GetInstance()))
                {
                    if (item.Key is ICompositeLoadingContainer comp)
                    {
                        // Merges repeats of the same single loading inside a container by summing
                        // their quantities, then orders them with the shared comparer.
                        var lx = item.Value.GroupBy(x => x.Item1).Select(group =>
                        new Tuple<ISingleSubstanceLoading, int>(group.Key, group.Sum(x => x.Item2)))
                        .OrderBy(x => (IObject)x.Item1, CategoriesObjectComparer.GetInstance()).ToList();

                        string subval = string.Format("{0} ({1}), в т.ч.:", comp.Name.ToLatexValidString(), comp.Quantity);

                        // The number cell spans the container's heading row plus all its sub-rows,
                        // hence lx.Count + 1.
                        table.AddRow(CLatexTable.MultirowTop(lx.Count + 1, (++index).ToString()), CLatexTable.MulticolumnLeft(r_header.Count - 1, subval));
                        foreach (var l in lx)
                        {
                            var load = l.Item1;
                            var quantity = l.Item2;
                            // Contribution is quantity × mass × H; for example, 2 × 5 kg × 40
                            // MJ/kg gives 400 MJ.
                            var valQ = (double)quantity * load.FullMassForCategoryV * load.Substance.H;

                            List<string> r = new List<string>
                            {
                                "",
                                load.Name.ToLatexValidString(),
                                load.Substance.SubstanceName.ToLatexValidString(),
                                quantity.ToString(),
                                $"{load.FullMassForCategoryV:0.###}~кг",
                                load.Substance.Str("H") + "~МДж/кг",
                                $"{valQ:0.###}~МДж"
                            };

                            if (!hasGroups)
                            {
                                r.RemoveAt(3);
                            }

                            table.AddRow(r);

                            qsum += valQ;
                        }
                    }
                    else
                    {
                        // ISingleSubstanceLoading
                        var l = item.Key as ISingleSubstanceLoading;

                        // A direct single loading yields one tuple with quantity 1 from
                        // GetSingleLoadingsWithQuantity.
                        var quantity = item.Value[0].Item2;

                        var valQ = (double)quantity * l.FullMassForCategoryV * l.Substance.H;

                        List<string> r = new List<string>
                        {
                            (++index).ToString(),
                            l.Name.ToLatexValidString(),
                            l.Substance.SubstanceName.ToLatexValidString(),
                            quantity.ToString(),
                            $"{l.FullMassForCategoryV:0.###}~кг",
                            l.Substance.Str("H") + "~МДж/кг",
                            $"{valQ:0.###}~МДж"
                        };

                        if (!hasGroups)
                        {
                            r.RemoveAt(3);
                        }

                        table.AddRow(r);

                        qsum += valQ;
                    }
                }

                // The total row appears only when more than one line was listed, and it shows the
                // stored _Qsum.
                if (dicLatexLines.SelectMany(x => x.Value).Skip(1).Any())
                {
                    table.AddRow(CLatexTable.MulticolumnLeft(r_header.Count - 1, "Всего:"), $"{_Qsum:0.#}~МДж");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends the class update to every enabled single loading and then to each enabled
        /// composite container; on any failure the report is cleared and the exception rethrown.
        /// </summary>
        public void UpdateClassPUE()
        {
            try
            {
                this.getObjectCast<IRoom>();
                var loadings = CompositeLoadingExtentions.GetAllEnabledSingleLoadings(this);

                foreach (var l in loadings.Keys)
                {
                    l.UpdateClassPUE(this);
                }

                // Так же надо спустить EnumValue для деактивов-- со всех составляющих их элементов
                GetAllChildsCast<ICompositeLoadingContainer>().Where(x => x.IsEnabled).ToList().ForEach(x =>
                {
                    x.UpdateClassPUE(this);
                });
            }
            catch (Exception)
            {
                _latex.Clear();
                throw;
            }
        }

        /// <summary>
        /// Same pattern as UpdateClassPUE, but only single loadings receive the update.
        /// </summary>
        public void UpdateClassFZ()
        {
            try
            {
                this.getObjectCast<IRoom>();
                var loadings = CompositeLoadingExtentions.GetAllEnabledSingleLoadings(this);

                foreach (var l in loadings.Keys)
                {
                    l.UpdateClassFZ(this);
                }
            }
            catch (Exception)
            {
                _latex.Clear();
                throw;
            }
        }

        //Обнуляет все вычесленные ранее значения в этом классе
        public void Reset()
        {
            // Only the category and report text are reset; Qsum, gsum, dPsum, Hparam and Lmin keep
            // their last values until the next calculation.
            Category = TRoomCategory.rcUnknown;
            _latex.Clear();
        }

        /// <summary>
        /// Adding or removing a child sends message 12 with this placement as payload.
        /// </summary>
        protected override void afterAddChild(IObject c) => MessageBus.sendMessage(12, this);

        public override void afterRemoveChild() => MessageBus.sendMessage(12, this);

        /// <summary>
        /// Plain field access with no notification; afterSetParent assigns the initial value
        /// through this setter.
        /// </summary>
        public int Order { get => _order; set => _order = value; }

        /// <summary>
        /// Удовлетворяет ли помещение усливию Q > 0.64gH^2 (нужно для определения категорий В1-В3)
        /// </summary>
        public bool isQ_above_064gH { get => _Q_above_064gH; }

        #endregion IPlacement

        #region Защищенные поля

        /// <summary>
        /// Backs Description; starts empty rather than null.
        /// </summary>
        protected string _Description = "";

        /// <summary>
        /// New placements start enabled until CheckDeactivatedAfterSetParent applies the parent
        /// room's state.
        /// </summary>
        protected bool _IsEnabled = true;

        /// <summary>
        /// Accumulates report text across calls; only Reset and the failure paths of the update
        /// methods clear it.
        /// </summary>
        protected StringBuilder _latex = new StringBuilder();
        protected double _Square = 30.0;
        /// <summary>
        /// NaN means not yet entered; the Height getter throws on it.
        /// </summary>
        private double _Height = double.NaN;
        /// <summary>
        /// NaN until CalcLmin runs; the В calculation resets it to NaN on each pass.
        /// </summary>
        private double _Lmin = double.NaN;
        /// <summary>
        /// -1 marks an unassigned order, which afterSetParent replaces.
        /// </summary>
        private int _order = -1;

        #region Get List<STuple<ISingleSubstanceLoading, int>>

        /// <summary>
        /// Все активные SingleLoading с указанием количества
        /// </summary>
        /// <param name="obj">Выбирать с определенного уровня</param>
        internal static List<Tuple<ISingleSubstanceLoading, int>> GetSingleLoadingsWithQuantity(IObject obj, int quantity)
        {
            // Walks the loading tree, multiplying quantities by each container's quantity on the
            // way down. For example, a container of 3 holding a composite whose container of 2
            // holds one single loading yields that loading with 6.
            var r = new List<Tuple<ISingleSubstanceLoading, int>>();

            if (obj is ICompositeLoading l)
            {
                // Выбираем только активные горючие нагрузки на определенном уровне
                var x = (from load in l.getChildsCast<ILoading>() where load.IsEnabled && !(load is INonburnableLoading) select load);

                // Only enabled, burnable children of a composite are followed; disabled or
                // non-burnable branches contribute nothing.
                r.AddRange(from load in x
                           from m in GetSingleLoadingsWithQuantity(load, quantity)
                           select m);
            }
            else
            {
                if (obj is ICompositeLoadingContainer lc)
                {
                    r.AddRange(GetSingleLoadingsWithQuantity(lc.CompositeLoading, quantity * lc.Quantity));
                }
                else if (obj is ISingleSubstanceLoading sl)
                {
                    // Any other object type adds nothing, so the result can be empty.
                    r.Add(new Tuple<ISingleSubstanceLoading, int>(sl, quantity));
                }
            }

            return r;
        }

        #endregion Get List<STuple<ISingleSubstanceLoading, int>>
    }

    #endregion Защищенные поля
}
