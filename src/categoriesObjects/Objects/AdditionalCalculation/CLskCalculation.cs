/*
 * Calculates the required area of легкосбрасываемые конструкции (ЛСК) for the room that is this
 * calculation's parent, and writes the full worked derivation into a LaTeX report. initialize
 * registers the editable properties. Once a parent is set, RefreshFromModel reads the room's
 * enabled explosion loadings into candidates, picks the design substance and auto-fills its
 * combustion parameters, while keeping any value the user has edited. Calculate refreshes again,
 * checks the required inputs and packs them into an LskInput for LskCalculator.Calculate. It then
 * renders the returned LskResult through WriteLatex and WriteLatexForKind. A change of kind or
 * substance re-runs the refresh and the visibility update; any other parameter edit only clears
 * the result.
 */
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Objects.AdditionalCalculation.Lsk;
using LaTeX;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace categories.Objects.AdditionalCalculation
{
    /// <summary>расчет площади легкосбрасываемых конструкций</summary>
    public class CLskCalculation : CAdditionalCalculation, IDynamicPropertiesCalculation
    {
        #region Конструкторы

        /// <summary>
        /// nameof yields the class name as a literal string, so the default name follows a rename
        /// of the class.
        /// </summary>
        public override string getDefaultName() => nameof(CLskCalculation);

        public override string Title => "Расчет площади легкосбрасываемых конструкций (ЛСК)";

        public override void initialize()
        {
            // The base setup runs first because the inherited Name property and ResultProperty,
            // both used further down, are not created in this method.
            base.initialize();

            // Hides the inherited Name property so the editor shows only the calculation
            // parameters.
            getProperty("Name").IsVisible = false;

            // --- выбор вида ЛСК (диалог) ---
            var kindProp = new CComboBoxProperty("Kind", this, "_Kind");
            // Each item's value is the int of an LskKind member. The Kind property casts
            // _Kind.Value back to LskKind, so the item values and the enum must stay aligned.
            kindProp.DisplayName = "Вид ЛСК";
            kindProp.WidthEditField = 220;
            kindProp.Items.Add("Разрушаемая – одинарное остекление", (int)LskKind.GlazingSingle);
            kindProp.Items.Add("Разрушаемая – двойное остекление", (int)LskKind.GlazingDouble);
            kindProp.Items.Add("Смещаемая панель в стене", (int)LskKind.ShiftWallPanel);
            kindProp.Items.Add("Вращаемая конструкция в стене", (int)LskKind.RotaryPanel);
            kindProp.Items.Add("Смещаемая панель в покрытии", (int)LskKind.RoofShiftPanel);
            // Kind decides which fields are visible, so a change goes through
            // OnDialogSelectionChanged rather than plain invalidation. Because this handler is set
            // here, the generic loop at the end of initialize leaves it in place, since that loop
            // only fills handlers that are still null.
            kindProp.OnChangedByUser = _ => OnDialogSelectionChanged();
            addProperty(kindProp);

            // --- выбор расчетного вещества (только при нескольких взрывоопасных веществах) ---
            var substanceChoice = new CComboBoxProperty("SubstanceChoice", this, "_SubstanceChoice");
            // The value -1 means Auto. Any other value is an index into _candidates, assigned by
            // RebuildSubstanceChoiceItems when the room's loadings are read.
            substanceChoice.DisplayName = "Расчетное вещество";
            substanceChoice.ToolTip = "Вещество, по которому выполняется расчет. «Авто» – вещество с максимальной " +
                "расчетной видимой скоростью распространения пламени Uр; масса горючего принимается суммарной " +
                "по всем нагрузкам помещения (прил. 3 Рекомендаций).";
            substanceChoice.WidthEditField = 220;
            // Until the first RebuildSubstanceChoiceItems, the Auto entry is the only item,
            // matching the default of _SubstanceChoice.
            substanceChoice.Items.Add(AutoSubstanceItem, -1);
            substanceChoice.OnChangedByUser = _ => OnDialogSelectionChanged();
            addProperty(substanceChoice);

            // --- источник данных о расчетном веществе ---
            var sourceProp = new CStringProperty("DataSource", this, "_DataSource");
            sourceProp.DisplayName = "Источник данных о веществе";
            // DataSource is never typed by the user. AutoFillSubstanceProperties writes either the
            // chosen candidate's Source text or a message saying the room has no explosion
            // loadings.
            sourceProp.IsReadOnly = true;
            sourceProp.WidthEditField = 220;
            addProperty(sourceProp);

            // --- параметры горючей среды (заполняются автоматически по прил. 2/3) ---
            var unmaxProp = new CDoubleProperty("Unmax", this, "_Unmax");
            // The nine substance properties from Unmax to RoMax share one pattern. The field
            // starts as NaN, and AutoFillSubstanceProperties fills it from the chosen candidate
            // through AutoValue. A user edit survives later refreshes because it no longer equals
            // the matching _auto field.
            unmaxProp.DisplayName = "Uнmax – макс. нормальная скорость пламени";
            unmaxProp.ToolTip = "Максимальная нормальная скорость распространения пламени (для смеси " +
                "стехиометрического состава). Заполняется автоматически по прил. 2 Рекомендаций; при " +
                "отсутствии вещества в прил. 2 – обязателен ручной ввод по справочным данным.";
            unmaxProp.Format = "0.###";
            unmaxProp.MeasureUnit = telrara.Properties.Resources.muMPerS;
            unmaxProp.MinValue = 0.001;
            addProperty(unmaxProp);

            var cnkprProp = new CDoubleProperty("Cnkpr", this, "_Cnkpr");
            // Cnkpr and Cmax come either from the LskTables lookup or from FillFromAppendix3. For
            // a substance found in neither source they stay NaN, and GetMissingRequiredValues then
            // lists them.
            cnkprProp.DisplayName = "Cнкпр – концентрация при НКПР";
            cnkprProp.ToolTip = "Массовая концентрация горючего в горючей среде, соответствующая НКПР. " +
                "Заполняется автоматически: по прил. 2 Рекомендаций, а если вещества нет в прил. 2 – " +
                "рассчитывается по прил. 3 из данных базы веществ.";
            cnkprProp.Format = "0.##";
            cnkprProp.MeasureUnit = telrara.Properties.Resources.mugPerM3;
            cnkprProp.MinValue = 0.001;
            addProperty(cnkprProp);

            var cmaxProp = new CDoubleProperty("Cmax", this, "_Cmax");
            cmaxProp.DisplayName = "Cmax – концентрация при Uнmax";
            cmaxProp.ToolTip = "Массовая концентрация горючего в горючей среде, соответствующая Uнmax. " +
                "Заполняется автоматически: по прил. 2 Рекомендаций, а если вещества нет в прил. 2 – " +
                "рассчитывается по прил. 3 из данных базы веществ.";
            cmaxProp.Format = "0.##";
            cmaxProp.MeasureUnit = telrara.Properties.Resources.mugPerM3;
            cmaxProp.MinValue = 0.001;
            addProperty(cmaxProp);

            var epsRnkprProp = new CDoubleProperty("EpsRnkpr", this, "_EpsRnkpr");
            // The εр pair decides which branch is used for Uр in Candidate.UpRelative, and which
            // formula the report shows (r.HasEpsR). If either value is NaN, the simplified 6.53
            // factor is used.
            epsRnkprProp.DisplayName = "εр.нкпр – тепловое расширение при НКПР";
            epsRnkprProp.ToolTip = "Степень теплового расширения продуктов горения при концентрации НКПР. " +
                "Заполняется автоматически по прил. 2 Рекомендаций. Если вещества нет в прил. 2, поле " +
                "остается незаполненным и расчет ведется по упрощенным зависимостям с коэффициентом 6,53 " +
                "(п. 2.5 Рекомендаций).";
            epsRnkprProp.Format = "0.##";
            epsRnkprProp.MinValue = 1.0;
            addProperty(epsRnkprProp);

            var epsRmaxProp = new CDoubleProperty("EpsRmax", this, "_EpsRmax");
            epsRmaxProp.DisplayName = "εр.max – тепловое расширение при Uнmax";
            epsRmaxProp.ToolTip = "Степень теплового расширения продуктов горения при концентрации, " +
                "соответствующей Uнmax. Заполняется автоматически по прил. 2 Рекомендаций. Если вещества " +
                "нет в прил. 2, поле остается незаполненным и расчет ведется по упрощенным зависимостям " +
                "с коэффициентом 6,53 (п. 2.5 Рекомендаций).";
            epsRmaxProp.Format = "0.##";
            epsRmaxProp.MinValue = 1.0;
            addProperty(epsRmaxProp);

            var epsSnkprProp = new CDoubleProperty("EpsSnkpr", this, "_EpsSnkpr");
            // The εс values are only written into the report when r.EpsSByDefault is false.
            // Otherwise the report states that the default value was taken.
            epsSnkprProp.DisplayName = "εс.нкпр – степень сжатия при НКПР";
            epsSnkprProp.ToolTip = "Степень сжатия продуктов горения при взрыве в замкнутом объеме при " +
                "концентрации НКПР. Заполняется автоматически по прил. 2 Рекомендаций. Если вещества нет в " +
                "прил. 2, поле остается незаполненным и εс принимается равной 8 (п. 2.6 Рекомендаций).";
            epsSnkprProp.Format = "0.##";
            epsSnkprProp.MinValue = 1.0;
            addProperty(epsSnkprProp);

            var epsSmaxProp = new CDoubleProperty("EpsSmax", this, "_EpsSmax");
            epsSmaxProp.DisplayName = "εс.max – степень сжатия при Uнmax";
            epsSmaxProp.ToolTip = "Степень сжатия продуктов горения при взрыве в замкнутом объеме при " +
                "концентрации, соответствующей Uнmax. Заполняется автоматически по прил. 2 Рекомендаций. " +
                "Если вещества нет в прил. 2, поле остается незаполненным и εс принимается равной 8 " +
                "(п. 2.6 Рекомендаций).";
            epsSmaxProp.Format = "0.##";
            epsSmaxProp.MinValue = 1.0;
            addProperty(epsSmaxProp);

            var roNkprProp = new CDoubleProperty("RoNkpr", this, "_RoNkpr");
            // The ρ pair drives the choice between formula (20) and the simplified formula (22) in
            // the report, through r.Ro0Simplified.
            roNkprProp.DisplayName = "ρнкпр – плотность смеси при НКПР";
            roNkprProp.ToolTip = "Плотность горючей среды при концентрации НКПР. Заполняется автоматически " +
                "по прил. 2 Рекомендаций. Если вещества нет в прил. 2, поле остается незаполненным и " +
                "плотность газа ρ0 рассчитывается по упрощенной формуле (22).";
            roNkprProp.Format = "0.###";
            roNkprProp.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
            roNkprProp.MinValue = 0.01;
            addProperty(roNkprProp);

            var roMaxProp = new CDoubleProperty("RoMax", this, "_RoMax");
            roMaxProp.DisplayName = "ρmax – плотность смеси при Uнmax";
            roMaxProp.ToolTip = "Плотность горючей среды при концентрации, соответствующей Uнmax. " +
                "Заполняется автоматически по прил. 2 Рекомендаций. Если вещества нет в прил. 2, поле " +
                "остается незаполненным и плотность газа ρ0 рассчитывается по упрощенной формуле (22).";
            roMaxProp.Format = "0.###";
            roMaxProp.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
            roMaxProp.MinValue = 0.01;
            addProperty(roMaxProp);

            // --- доп. данные для горючих пылей (расчет Uнmax по (dP/dt)max и Pmax) ---
            var dustDpDt = new CDoubleProperty("DustDPdt", this, "_DustDPdt");
            // The two dust fields are visible only when the chosen candidate is a dust.
            // GetMissingRequiredValues requires them only while Unmax is empty, and BuildInput
            // passes them only for dusts, sending NaN for gases and vapours.
            dustDpDt.DisplayName = "(dP/dt)max – скорость нарастания давления";
            dustDpDt.ToolTip = "Максимальная скорость нарастания давления при взрыве пылевоздушной смеси " +
                "(ГОСТ 12.1.041, ГОСТ 12.1.044 или справочные данные). Используется для расчета Uнmax пыли " +
                "по формулам (7)–(8) Рекомендаций.";
            dustDpDt.Format = "0.#";
            dustDpDt.MeasureUnit = "кПа/с";
            dustDpDt.MinValue = 0.1;
            addProperty(dustDpDt);

            var dustPmax = new CDoubleProperty("DustPmax", this, "_DustPmax");
            dustPmax.DisplayName = "Pmax – макс. давление взрыва пыли";
            dustPmax.Format = "0.#";
            dustPmax.MeasureUnit = telrara.Properties.Resources.mukPa;
            dustPmax.MinValue = 1.0;
            addProperty(dustPmax);

            // --- параметры помещения и охлаждения ---
            var thetaProp = new CDoubleProperty("Theta", this, "_Theta");
            // Theta is read-only here because RefreshFromModel copies room.Theta into _Theta on
            // every refresh. Its default of 20 applies only until a room has been read.
            thetaProp.DisplayName = "θз – загроможденность помещения";
            thetaProp.ToolTip = "Степень загроможденности помещения строительными конструкциями и " +
                "оборудованием. Задается в свойствах помещения.";
            thetaProp.IsReadOnly = true;
            thetaProp.Format = "0.#";
            thetaProp.MeasureUnit = telrara.Properties.Resources.muPercent;
            addProperty(thetaProp);

            var dpDopProp = new CDoubleProperty("DPdop", this, "_DPdop");
            // DPdop starts at 5. For slow-burning media the code does not lower it automatically;
            // WriteLatex only prints a warning when Unmax ≤ 0.15 and DPdop > 3.
            dpDopProp.DisplayName = "ΔPдоп – допустимое избыточное давление";
            dpDopProp.ToolTip = "Допустимое избыточное давление в помещении при горении взрывоопасной смеси " +
                "(п. 2.4 Рекомендаций): в общем случае 5 кПа, для медленно горящих сред (Uнmax ≤ 0,15 м/с) – 3 кПа.";
            dpDopProp.Format = "0.##";
            dpDopProp.MeasureUnit = telrara.Properties.Resources.mukPa;
            dpDopProp.MinValue = 0.1;
            dpDopProp.MaxValue = 75;
            addProperty(dpDopProp);

            // --- параметры ЛСК ---
            var thicknessProp = new CComboBoxProperty("GlassThickness", this, "_GlassThickness");
            // The item values are millimetres and reach LskInput as GlassThicknessMm. The default
            // _GlassThickness entry is the 4 mm item.
            thicknessProp.DisplayName = "Толщина стекла";
            thicknessProp.Items.Add("3 мм", 3);
            thicknessProp.Items.Add("4 мм", 4);
            thicknessProp.Items.Add("5 мм", 5);
            addProperty(thicknessProp);

            var aprProp = new CDoubleProperty("Apr", this, "_Apr");
            // Apr and Bpr stay visible for every kind and are always required by
            // GetMissingRequiredValues. The glazing report describes them as the opening, the
            // panel reports as the element size.
            aprProp.DisplayName = "aпр – размер проема (меньшая сторона)";
            aprProp.ToolTip = "Размер проема, перекрываемого элементом ЛСК, в направлении меньшей стороны.";
            aprProp.Format = "0.###";
            aprProp.MeasureUnit = telrara.Properties.Resources.muMeter;
            aprProp.MinValue = 0.05;
            addProperty(aprProp);

            var bprProp = new CDoubleProperty("Bpr", this, "_Bpr");
            bprProp.DisplayName = "bпр – размер проема (большая сторона)";
            bprProp.Format = "0.###";
            bprProp.MeasureUnit = telrara.Properties.Resources.muMeter;
            bprProp.MinValue = 0.05;
            addProperty(bprProp);

            var mLskProp = new CDoubleProperty("MLsk", this, "_MLsk");
            mLskProp.DisplayName = "Mлск – масса подвижной части элемента";
            mLskProp.Format = "0.#";
            mLskProp.MeasureUnit = telrara.Properties.Resources.muKg;
            mLskProp.MinValue = 0.1;
            addProperty(mLskProp);

            var prvProp = new CDoubleProperty("Prv", this, "_Prv");
            // Prv is shown for wall panels and for roof panels. Its field defaults to 0 rather
            // than NaN, so it counts as filled unless the user clears it.
            prvProp.DisplayName = "pр.в – расчетная ветровая нагрузка";
            prvProp.ToolTip = "Расчетная ветровая нагрузка по СП 20.13330 (с учетом коэффициента надежности).";
            prvProp.Format = "0.###";
            prvProp.MeasureUnit = telrara.Properties.Resources.mukPa;
            prvProp.MinValue = 0;
            addProperty(prvProp);

            var pdnProp = new CDoubleProperty("Pdn", this, "_Pdn");
            pdnProp.DisplayName = "pд.н – нагрузка отделения ЛСК";
            pdnProp.ToolTip = "Дополнительная нагрузка, которую необходимо приложить к ЛСК изнутри помещения " +
                "для ее отделения от ограждающей конструкции (по данным конструкции крепления).";
            pdnProp.Format = "0.###";
            pdnProp.MeasureUnit = telrara.Properties.Resources.mukPa;
            pdnProp.MinValue = 0;
            addProperty(pdnProp);

            var hingeProp = new CComboBoxProperty("Hinge", this, "_Hinge");
            // Item values are LskHinge members cast to int; HingeName turns them back into report
            // text.
            hingeProp.DisplayName = "Шарнир вращаемой ЛСК";
            hingeProp.Items.Add("Вертикальный", (int)LskHinge.Vertical);
            hingeProp.Items.Add("Горизонтальный нижний", (int)LskHinge.HorizontalBottom);
            hingeProp.Items.Add("Горизонтальный верхний", (int)LskHinge.HorizontalTop);
            addProperty(hingeProp);

            var hzpProp = new CDoubleProperty("Hzp", this, "_Hzp");
            hzpProp.DisplayName = "hз.п – заужение проема при вскрытии";
            hzpProp.ToolTip = "Величина заужения проема относительно плоскости конструкции при повороте ЛСК " +
                "(п. 2.17 Рекомендаций). 0 – проем освобождается полностью.";
            hzpProp.Format = "0.###";
            hzpProp.MeasureUnit = telrara.Properties.Resources.muMeter;
            hzpProp.MinValue = 0;
            addProperty(hzpProp);

            var psmProp = new CDoubleProperty("Psm", this, "_Psm");
            // Psm and Prsn apply only to roof panels. Both fields start as NaN, so a roof
            // calculation stays blocked until they are entered.
            psmProp.DisplayName = "pс.м – нагрузка от массы элемента покрытия";
            psmProp.ToolTip = "Нагрузка от собственной массы вскрывающегося облегченного элемента покрытия, " +
                "приходящаяся на единицу площади ЛСК. По СП 4.13130 расчетная нагрузка от массы " +
                "легкосбрасываемых конструкций покрытия должна составлять не более 0,7 кПа.";
            psmProp.Format = "0.###";
            psmProp.MeasureUnit = telrara.Properties.Resources.mukPa;
            psmProp.MinValue = 0.001;
            addProperty(psmProp);

            var prsnProp = new CDoubleProperty("Prsn", this, "_Prsn");
            prsnProp.DisplayName = "pр.сн – расчетная снеговая нагрузка";
            prsnProp.ToolTip = "Расчетная снеговая нагрузка на покрытие помещения по СП 20.13330 (с " +
                "коэффициентом надежности по нагрузке). Методика принимает, что очистка покрытия от снега " +
                "не производится; 0 – при организованной очистке. Нагрузка отделения pд.н и масса элемента " +
                "с учетом снега вычисляются автоматически (формулы (31)–(34)).";
            prsnProp.Format = "0.###";
            prsnProp.MeasureUnit = telrara.Properties.Resources.mukPa;
            prsnProp.MinValue = 0;
            addProperty(prsnProp);

            // результат
            ResultProperty.DisplayName = "Требуемая площадь ЛСК";
            ResultProperty.Format = "0.##";
            ResultProperty.MeasureUnit = telrara.Properties.Resources.muM2;

            // Переносим tooltip на строки не длиннее 80 символов для постоянной
            // ширины всплывающей подсказки.
            foreach (IProperty property in getProperties())
            {
                // This loop runs after every property has been added, so each non-empty tooltip,
                // including the long ones above, is wrapped once by TextUtils.WrapToolTip at 80
                // characters.
                if (!string.IsNullOrEmpty(property.ToolTip))
                    property.ToolTip = TextUtils.WrapToolTip(property.ToolTip, 80);
            }

            // оставшиеся параметры позволяют инвалидировать расчет без пересборки свойств
            foreach (IProperty property in getProperties())
            {
                // Only dialog properties that are editable and have no handler yet receive
                // InvalidateCalculation. Kind and SubstanceChoice keep their refresh handler, and
                // the read-only DataSource and Theta get none. Editing a number therefore clears
                // the result but does not re-read the room.
                if (IsDialogProperty(property) && !property.IsReadOnly && property.OnChangedByUser == null)
                    property.OnChangedByUser = _ => InvalidateCalculation();
            }

            // When no refresh has run yet, _candidates is empty and _chosen is null. This first
            // pass therefore hides SubstanceChoice and the dust fields, along with the fields that
            // do not match the default kind.
            UpdatePropertiesCondition();
        }

        #endregion Конструкторы

        #region Публичные свойства

        /// <summary>
        /// The stored combo value is cast straight to LskKind, so an item value outside the enum
        /// would give an undefined kind.
        /// </summary>
        public LskKind Kind => (LskKind)_Kind.Value;
        /// <summary>выбранное пользователем вещество (-1 - авто по максимальной Uр)</summary>
        public int SubstanceChoice => _SubstanceChoice.Value;
        public string DataSource => _DataSource;
        public double Unmax => _Unmax;
        public double Cnkpr => _Cnkpr;
        public double Cmax => _Cmax;
        public double EpsRnkpr => _EpsRnkpr;
        public double EpsRmax => _EpsRmax;
        public double EpsSnkpr => _EpsSnkpr;
        public double EpsSmax => _EpsSmax;
        public double RoNkpr => _RoNkpr;
        public double RoMax => _RoMax;
        public double DustDPdt => _DustDPdt;
        public double DustPmax => _DustPmax;
        public double Theta => _Theta;
        public double DPdop => _DPdop;
        /// <summary>
        /// Thickness in millimetres, taken from the selected combo item's value.
        /// </summary>
        public int GlassThickness => _GlassThickness.Value;
        public double Apr => _Apr;
        public double Bpr => _Bpr;
        public double MLsk => _MLsk;
        public double Prv => _Prv;
        public double Pdn => _Pdn;
        public LskHinge Hinge => (LskHinge)_Hinge.Value;
        public double Hzp => _Hzp;
        public double Psm => _Psm;
        public double Prsn => _Prsn;

        #endregion Публичные свойства

        #region диалог

        /// <summary>
        /// Combo selections are stored as display text plus int value. For _SubstanceChoice the Key
        /// (the substance name) is what RebuildSubstanceChoiceItems uses to find the candidate
        /// again after the list is rebuilt.
        /// </summary>
        private KeyValuePair<string, int> _Kind = new KeyValuePair<string, int>("Разрушаемая – одинарное остекление", 0);
        /// <summary>
        /// Defaults to the Auto entry, value -1.
        /// </summary>
        private KeyValuePair<string, int> _SubstanceChoice = new KeyValuePair<string, int>(AutoSubstanceItem, -1);
        private const string AutoSubstanceItem = "Авто (по максимальной Uр)";
        private KeyValuePair<string, int> _GlassThickness = new KeyValuePair<string, int>("4 мм", 4);
        private KeyValuePair<string, int> _Hinge = new KeyValuePair<string, int>("Вертикальный", 0);

        /// <summary>
        /// These strings must match the names given to the property constructors in initialize. A
        /// property missing from this set gets no generic invalidation handler. "Name" is
        /// deliberately absent.
        /// </summary>
        private static readonly HashSet<string> _dialogProperties = new HashSet<string>
        {
            "Kind", "SubstanceChoice", "DataSource", "Unmax", "Cnkpr", "Cmax", "EpsRnkpr", "EpsRmax",
            "EpsSnkpr", "EpsSmax", "RoNkpr", "RoMax", "DustDPdt", "DustPmax", "Theta", "DPdop",
            "GlassThickness", "Apr", "Bpr", "MLsk", "Prv", "Pdn", "Hinge", "Hzp", "Psm", "Prsn"
        };

        /// <summary>независимые параметры расчета, значения которых предлагаются при редактировании</summary>
        public bool IsDialogProperty(IProperty property) => _dialogProperties.Contains(property.Name);

        /// <summary>
        /// The order matters. The result is cleared first, then the room is re-read so that
        /// ChooseCandidate sees the new SubstanceChoice and visibility follows the new Kind, and
        /// only then are listeners told that visibility changed. Without a parent room,
        /// RefreshFromModel returns early and the event fires with visibility unchanged.
        /// </summary>
        private void OnDialogSelectionChanged()
        {
            InvalidateCalculation();
            RefreshFromModel();
            PropertiesVisibilityChanged?.Invoke();
        }

        /// <summary>
        /// Visibility by kind: glazing shows GlassThickness; both wall kinds show MLsk, Prv and
        /// Pdn; rotary adds Hinge and Hzp; roof shows Psm, Prsn and Prv. Apr, Bpr and DPdop are not
        /// touched here. The base update runs last.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            bool kindGlazing = Kind == LskKind.GlazingSingle || Kind == LskKind.GlazingDouble;
            bool kindPanel = Kind == LskKind.ShiftWallPanel || Kind == LskKind.RotaryPanel;
            bool kindRotary = Kind == LskKind.RotaryPanel;
            bool kindRoof = Kind == LskKind.RoofShiftPanel;
            // The null-conditional comparison makes isDust false when no candidate is chosen.
            bool isDust = _chosen?.IsDust == true;

            SetVisible("GlassThickness", kindGlazing);
            SetVisible("Psm", kindRoof);
            SetVisible("Prsn", kindRoof);
            SetVisible("MLsk", kindPanel);
            SetVisible("Prv", kindPanel || kindRoof);
            SetVisible("Pdn", kindPanel);
            SetVisible("Hinge", kindRotary);
            SetVisible("Hzp", kindRotary);
            SetVisible("DustDPdt", isDust);
            SetVisible("DustPmax", isDust);
            // выбор вещества нужен только при нескольких взрывоопасных веществах
            SetVisible("SubstanceChoice", _candidates.Count > 1);

            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Unknown names are ignored because getProperty's result is null-checked.
        /// </summary>
        private void SetVisible(string propertyName, bool isVisible)
        {
            IProperty p = getProperty(propertyName);
            if (p != null) p.IsVisible = isVisible;
        }

        #endregion диалог

        #region источник данных о горючих веществах

        /// <summary>
        /// Null when the parent is not an IRoom. RefreshFromModel and Calculate then stop early.
        /// </summary>
        private IRoom Room => _parent as IRoom;

        /// <summary>
        /// Raised only from OnDialogSelectionChanged, after the refresh has recomputed visibility.
        /// </summary>
        public event Action PropertiesVisibilityChanged;

        /// <summary>вызывается при изменении исходных данных расчета (вещество, помещение)</summary>
        public event Action CalculationInvalidated;

        /// <summary>
        /// Reads the room's loadings as soon as the calculation is attached, so candidates and
        /// auto-filled values exist before any Calculate.
        /// </summary>
        public override void afterSetParent()
        {
            base.afterSetParent();
            RefreshFromModel();
        }

        /// <summary>
        /// Clear comes from the base class and runs before the event, so listeners see the result
        /// already reset.
        /// </summary>
        private void InvalidateCalculation()
        {
            Clear();
            CalculationInvalidated?.Invoke();
        }

        /// <summary>Перечитать вещества помещения и заполнить неизменявшиеся вручную свойства</summary>
        public void RefreshFromModel()
        {
            // Without a room nothing is read and the previous candidates, choice and field values
            // remain as they were.
            IRoom room = Room;
            if (room == null) return;

            // Unlike the substance values, Theta is overwritten unconditionally on every refresh.
            _Theta = room.Theta;

            // This order is required. Candidates must exist before the choice list is rebuilt; the
            // rebuild remaps SubstanceChoice before ChooseCandidate reads it; the chosen candidate
            // feeds the auto-fill; and visibility depends on both _chosen and _candidates.
            BuildCandidates(room);
            RebuildSubstanceChoiceItems();
            _chosen = ChooseCandidate();
            AutoFillSubstanceProperties();

            UpdatePropertiesCondition();
        }

        /// <summary>Кандидат – взрывоопасная нагрузка помещения (о каждой - отдельной записью)</summary>
        private sealed class Candidate
        {
            /// <summary>
            /// Quantity is the count paired with the loading by GetAllEnabledSingleLoadings.
            /// BuildCandidates multiplies each loading's mass by it when summing _mTotal.
            /// </summary>
            public IExplosionLoading Loading;
            public int Quantity;
            public string Name;
            /// <summary>
            /// True only when LskTables found the substance. In that case all nine values below
            /// come from the table.
            /// </summary>
            public bool FromAppendix2;
            public bool IsDust;
            public bool IsHydrogen;

            /// <summary>
            /// NaN means no data. A table hit fills all nine values, while FillFromAppendix3 fills
            /// at most Cnkpr and Cmax. Unmax then stays NaN and must be entered by the user, or
            /// derived for dusts from (dP/dt)max.
            /// </summary>
            public double Unmax = double.NaN;
            public double Cnkpr = double.NaN;
            public double Cmax = double.NaN;
            public double EpsRnkpr = double.NaN;
            public double EpsRmax = double.NaN;
            public double EpsSnkpr = double.NaN;
            public double EpsSmax = double.NaN;
            public double RoNkpr = double.NaN;
            public double RoMax = double.NaN;
            public string Source = "";

            /// <summary>Uр (отн.) = 0,5·Uн.р·(εр.нкпр + εр.max) при заполненных значениях εр, иначе 6,53·Uн.р</summary>
            public double UpRelative(double unmaxOverride = double.NaN)
            {
                // An override lets a user-entered Unmax be ranked without changing the candidate.
                // Example: Unmax 0.4 gives Uн.р 0.22; without εр this returns 6.53·0.22 ≈ 1.437,
                // and with εр 7 and 8 it returns 0.5·0.22·15 = 1.65.
                double unmax = double.IsNaN(unmaxOverride) ? Unmax : unmaxOverride;
                if (double.IsNaN(unmax)) return double.NaN;
                double unr = 0.55 * unmax;
                if (double.IsNaN(EpsRnkpr) || double.IsNaN(EpsRmax))
                    return 6.53 * unr; // формула (5) Рекомендаций, если нет данных о тепловом расширении
                return 0.5 * unr * (EpsRnkpr + EpsRmax);
            }
        }

        /// <summary>
        /// Rebuilt on every refresh; list positions are the values stored in SubstanceChoice.
        /// </summary>
        private readonly List<Candidate> _candidates = new List<Candidate>();
        private Candidate _chosen;
        /// <summary>
        /// Total mass over all used loadings, not only the chosen one. It is NaN until the first
        /// BuildCandidates and is reset to 0 there.
        /// </summary>
        private double _mTotal = double.NaN;

        /// <summary>
        /// Null becomes an empty string, and case, surrounding spaces and ё/е differences vanish.
        /// For example " Водород" becomes "водород", which is what BuildCandidates compares
        /// against.
        /// </summary>
        private static string NormalizeName(string name) =>
            (name ?? string.Empty).Trim().ToLowerInvariant().Replace('ё', 'е');

        /// <summary>
        /// Catches any exception thrown by the getter and returns the fallback. Loading and
        /// substance properties are read through it so that one incomplete object does not abort
        /// the whole refresh.
        /// </summary>
        private static T GetSafe<T>(Func<T> getter, T fallback)
        {
            try { return getter(); }
            catch { return fallback; }
        }

        /// <summary>
        /// Собрать кандидатов - все Usable-нагрузки в Enabled-размещениях.
        /// Горючее массой 0 не исключается: включенная расчетная нагрузка прямо указывает,
        /// что расчет выполняется по ней, даже при неполных данных.
        /// </summary>
        private void BuildCandidates(IRoom room)
        {
            _candidates.Clear();
            _mTotal = 0;

            // Only enabled placements are scanned, and only their enabled single loadings that
            // implement IExplosionLoading are kept.
            var singles = new List<KeyValuePair<ISingleSubstanceLoading, int>>();
            if (room != null)
            {
                foreach (IPlacement placement in room.getChildsCast<IPlacement>()
                         .Where(p => p.IsEnabled))
                    singles.AddRange(placement.GetAllEnabledSingleLoadings()
                        .Where(kv => kv.Key is IExplosionLoading));
            }

            // сначала берем расчетные (dP > 0), иначе - все Usable
            var effective = singles.Where(kv =>
                GetSafe(() => ((IExplosionLoading)kv.Key).dP, 0.0) > 0).ToList();
            // A loading whose dP cannot be read counts as dP 0. Example: dP values 0, 2.1 and 0
            // keep only the second loading; if all three are 0, all three are used.
            if (effective.Count == 0) effective = singles;

            foreach (var kv in effective)
            {
                // The cast cannot fail because singles was already filtered to IExplosionLoading
                // keys.
                var loading = (IExplosionLoading)kv.Key;
                var substance = GetSafe(() => loading.Substance, null);
                // A loading without a readable substance is skipped entirely, including its mass,
                // so it never appears in _candidates or _mTotal.
                if (substance == null) continue;

                // Hydrogen is recognised only by the exact normalised name, not by the alias.
                var c = new Candidate
                {
                    Loading = loading,
                    Quantity = kv.Value,
                    Name = substance.SubstanceName,
                    IsDust = substance is IDust,
                    IsHydrogen = NormalizeName(substance.SubstanceName) == "водород"
                };

                // масса во взрыве по расчету категории нагрузки (m_for_Z: у жидкости - пары, а не разлитая жидкость);
                // GetSafe: m/M/T/nkpv могут бросить исключение в производ. классах при m=0
                _mTotal += GetSafe(() => loading.getPropertyValue<double>("m_for_Z"), 0.0) * kv.Value;

                // The lookup tries the substance name first and then its alias.
                LskTables.LskSubstanceData data = LskTables.FindSubstance(substance.SubstanceName)
                                        ?? LskTables.FindSubstance(substance.Alias);
                if (data != null)
                {
                    c.FromAppendix2 = true;
                    c.Unmax = data.Unmax;
                    c.Cnkpr = data.Cnkpr;
                    c.Cmax = data.Cmax;
                    c.EpsRnkpr = data.EpsRnkpr;
                    c.EpsRmax = data.EpsRmax;
                    c.EpsSnkpr = data.EpsSnkpr;
                    c.EpsSmax = data.EpsSmax;
                    c.RoNkpr = data.RoNkpr;
                    c.RoMax = data.RoMax;
                    c.Source = "прил. 2 Рекомендаций (" + data.Name + ")";
                }
                else
                {
                    // Uses the room's temperature T as t0 for the volume-fraction conversion in
                    // FillFromAppendix3.
                    FillFromAppendix3(c, substance, Room.T);
                    // The Source text tells the report reader how the values were obtained. For
                    // dusts it names the 3·Cнкпр rule; for vapours it notes that Uнmax is entered
                    // by the user.
                    c.Source = c.IsDust
                        ? "НКПВ из базы данных, Cmax = 3·Cнкпр (прил. 3); Uнmax – по (dP/dt)max"
                        : "расчет по прил. 3 Рекомендаций; Uнmax – ввод пользователя";
                }

                // Every candidate is added, however incomplete its data, so ChooseCandidate and
                // the report can still list it.
                _candidates.Add(c);
            }
        }

        /// <summary>
        /// Расчет показателей пожаровзрывоопасности для вещества, которого нет
        /// в прилож. 2 Рекомендаций, – по данным его характеристик (прил. 3).
        /// </summary>
        private static void FillFromAppendix3(Candidate candidate, IBurnableSubstance substance, double t0)
        {
            // Example: t0 = 20 °C gives t0k = 1 + 0.0734 = 1.0734. At 0 °C the factor is exactly
            // 1.
            double t0k = 1.0 + 0.00367 * t0; // температурный коэффициент объемной доли (прил. 3)

            // For dusts only the concentrations are set. Example: nkpv 20 gives Cnkpr 20 and Cmax
            // 60. If nkpv cannot be read, both stay NaN.
            if (substance is IDust dust)
            {
                double nkpv = GetSafe(() => dust.nkpv, double.NaN);
                if (!double.IsNaN(nkpv))
                {
                    candidate.Cnkpr = nkpv;   // НКПВ – нижний концентрационный предел воспламенения
                    candidate.Cmax = 3 * nkpv; // прил. 3: концентрация при максимальном давлении взрыва
                }
                return; // Uнmax горючей пыли определяется по (dP/dt)max и Pmax (формулы (7)-(8))
            }

            // A substance that is neither dust nor IVapor gets no computed values.
            if (!(substance is IVapor vapor)) return;

            double molarMass = GetSafe(() => vapor.M, double.NaN);
            // Without a molar mass no concentration can be converted, so all values stay NaN.
            if (double.IsNaN(molarMass)) return;

            double clow = GetSafe(() => vapor.Clow, double.NaN);
            double betaL = substance is ISingleVapor sv ? GetSafe(() => sv.beta, double.NaN) : double.NaN;
            // beta and C are read only for ISingleVapor. Cnkpr uses Clow and falls back to beta;
            // Cmax uses C and falls back to beta; with neither, the value stays NaN. Example: M
            // 16, Clow 5, t0 20 gives 10·16·5 / (22.413·1.0734) = 800 / 24.058 ≈ 33.25.
            double stoechY = substance is ISingleVapor sv2 ? GetSafe(() => sv2.C, double.NaN) : double.NaN;

            // концентрация при НКПР (прил. 3): через НКПР в объемных долях, иначе через БКПР
            if (!double.IsNaN(clow))
                candidate.Cnkpr = (10.0 * molarMass * clow) / (22.413 * t0k);
            else if (!double.IsNaN(betaL))
                candidate.Cnkpr = (44.62 * molarMass) / (t0k * (8.684 * betaL + 4.679));

            // концентрация при Uнmax - концентрационное соотношение реагентов (прил. 3)
            if (!double.IsNaN(stoechY))
                candidate.Cmax = (10.0 * molarMass * stoechY) / (22.413 * t0k);
            else if (!double.IsNaN(betaL))
                candidate.Cmax = (44.62 * molarMass) / (t0k * (1.0 + 4.84 * betaL));
        }

        /// <summary>Строим варианты выбора расчетного вещества. «Авто» – вещество с максимальной Uр.</summary>
        private void RebuildSubstanceChoiceItems()
        {
            // If the property is missing or is not a combo box, the method returns without
            // touching _SubstanceChoice.
            if (!(getProperty("SubstanceChoice") is CComboBoxProperty substanceChoice)) return;

            // The list becomes Auto plus one entry per distinct name. For duplicate names only the
            // first candidate's index is offered.
            substanceChoice.Items.Clear();
            substanceChoice.Items.Add(AutoSubstanceItem, -1);
            for (int i = 0; i < _candidates.Count; i++)
            {
                string name = _candidates[i].Name;
                if (!substanceChoice.Items.ContainsKey(name))
                    substanceChoice.Items.Add(name, i);
            }

            // Candidate order can change between refreshes, so a manual choice is found again by
            // name and its index updated. If the name has disappeared, the choice falls back to
            // Auto.
            if (_SubstanceChoice.Value >= 0)
            {
                string chosenName = _SubstanceChoice.Key;
                int index = _candidates.FindIndex(c => c.Name == chosenName);
                _SubstanceChoice = index >= 0
                    ? new KeyValuePair<string, int>(chosenName, index)
                    : new KeyValuePair<string, int>(AutoSubstanceItem, -1);
            }
        }

        /// <summary>
        /// Расчетное вещество: выбранное пользователем, иначе – с максимальной расчетной видимой
        /// скоростью распространения пламени Uр=f(Uнmax;εр.нкпр;εр.max). При неполных данных – первое.
        /// </summary>
        private Candidate ChooseCandidate()
        {
            // Null here leads AutoFillSubstanceProperties to write the no-loadings message, and
            // Calculate to stop with a notice.
            if (_candidates.Count == 0) return null;

            // An index out of range falls through to the automatic choice rather than failing.
            if (SubstanceChoice >= 0 && SubstanceChoice < _candidates.Count)
                return _candidates[SubstanceChoice];

            // Candidates without Uр sort last. Example: A = 1.4, B = NaN, C = 1.65 picks C. If
            // every value is NaN, OrderByDescending keeps the original order, so the first
            // candidate is chosen.
            return _candidates
                .OrderByDescending(c => double.IsNaN(c.UpRelative()) ? double.MinValue : c.UpRelative())
                .First();
        }

        /// <summary>
        /// Значение автозаполняемого свойства заменяется новым автоматическим значением, если оно
        /// пусто или не было изменено вручную; значение, введенное вручную, сохраняется.
        /// </summary>
        private static double AutoValue(double current, ref double lastAuto, double newAuto)
        {
            // Example: with lastAuto 0.4, a current value of 0.4 or NaN takes the new value 0.38,
            // while a user value of 0.5 is kept.
            bool unchanged = double.IsNaN(current) || current == lastAuto;
            // lastAuto is updated even when a manual value is kept, so the next comparison is
            // against the latest auto value.
            lastAuto = newAuto;
            return unchanged ? newAuto : current;
        }

        /// <summary>Заполнить свойства горючей среды данными расчетного вещества (прил. 2/3)</summary>
        private void AutoFillSubstanceProperties()
        {
            // With no candidate, the substance fields keep whatever values they had; only the
            // DataSource text changes.
            if (_chosen == null)
            {
                _DataSource = "нет взрывоопасных нагрузок в помещении";
                return;
            }

            // An auto value that becomes NaN also replaces an untouched field. Switching from a
            // table substance to one outside the table empties Unmax unless the user had typed it.
            _Unmax = AutoValue(_Unmax, ref _autoUnmax, _chosen.Unmax);
            _Cnkpr = AutoValue(_Cnkpr, ref _autoCnkpr, _chosen.Cnkpr);
            _Cmax = AutoValue(_Cmax, ref _autoCmax, _chosen.Cmax);
            _EpsRnkpr = AutoValue(_EpsRnkpr, ref _autoEpsRnkpr, _chosen.EpsRnkpr);
            _EpsRmax = AutoValue(_EpsRmax, ref _autoEpsRmax, _chosen.EpsRmax);
            _EpsSnkpr = AutoValue(_EpsSnkpr, ref _autoEpsSnkpr, _chosen.EpsSnkpr);
            _EpsSmax = AutoValue(_EpsSmax, ref _autoEpsSmax, _chosen.EpsSmax);
            _RoNkpr = AutoValue(_RoNkpr, ref _autoRoNkpr, _chosen.RoNkpr);
            _RoMax = AutoValue(_RoMax, ref _autoRoMax, _chosen.RoMax);
            _DataSource = _chosen.Source;
        }

        #endregion источник данных о горючих веществах

        #region Проверка готовности данных

        /// <summary>
        /// Theta defaults to 20 % and DPdop to 5 kPa, so neither is reported missing before the
        /// first edit.
        /// </summary>
        private double _Theta = 20.0;
        private double _DPdop = 5.0;
        private double _DustDPdt = double.NaN;
        private double _DustPmax = double.NaN;
        private string _DataSource = "";
        private double _Unmax = double.NaN;
        /// <summary>
        /// Each _auto field holds the last value written by AutoFillSubstanceProperties; AutoValue
        /// compares the current field against it to detect a manual edit.
        /// </summary>
        private double _autoUnmax = double.NaN;
        private double _Cnkpr = double.NaN;
        private double _autoCnkpr = double.NaN;
        private double _Cmax = double.NaN;
        private double _autoCmax = double.NaN;
        private double _EpsRnkpr = double.NaN;
        private double _autoEpsRnkpr = double.NaN;
        private double _EpsRmax = double.NaN;
        private double _autoEpsRmax = double.NaN;
        private double _EpsSnkpr = double.NaN;
        private double _autoEpsSnkpr = double.NaN;
        private double _EpsSmax = double.NaN;
        private double _autoEpsSmax = double.NaN;
        private double _RoNkpr = double.NaN;
        private double _autoRoNkpr = double.NaN;
        private double _RoMax = double.NaN;
        private double _autoRoMax = double.NaN;
        private double _Apr = double.NaN;
        private double _Bpr = double.NaN;
        private double _MLsk = double.NaN;
        /// <summary>
        /// Prv, Pdn and Hzp default to 0, so they pass the NaN check unless the user clears them.
        /// </summary>
        private double _Prv;
        private double _Pdn;
        private double _Hzp;
        private double _Psm = double.NaN;
        private double _Prsn = double.NaN;

        /// <summary>
        /// Требуемые свойства, которые пользователь обязан заполнить перед расчетом. Свойства
        /// выбранного вещества (Unmax, Cnkpr, Cmax) могут оставаться пустыми, если вещество не
        /// найдено в прилож. 2 – тогда ввод является обязательным.
        /// </summary>
        public IReadOnlyList<string> GetMissingRequiredValues()
        {
            // Collects display names in check order; Calculate prints them as a list and stops
            // when any are present.
            var missing = new List<string>();
            void Check(string propertyName, double value)
            {
                // NaN вместо обязательного значения возникает и после произвольной
                // очистки пользовательского ввода.
                if (double.IsNaN(value))
                {
                    IProperty property = getProperty(propertyName);
                    if (property != null) missing.Add(property.DisplayName);
                }
            }

            bool kindPanel = Kind == LskKind.ShiftWallPanel || Kind == LskKind.RotaryPanel;
            bool isDust = _chosen?.IsDust == true;

            // для пылей Uнmax рассчитывается по (dP/dt)max и Pmax – обязательны эти данные,
            // а не Uнmax, который еще отсутствует
            if (double.IsNaN(_Unmax))
            {
                // While Unmax is empty, a dust needs (dP/dt)max and Pmax to derive it, and any
                // other substance needs Unmax itself, which is then always reported. Once Unmax is
                // filled, the dust inputs are not required.
                if (isDust)
                {
                    Check("DustDPdt", _DustDPdt);
                    Check("DustPmax", _DustPmax);
                }
                else
                {
                    Check("Unmax", _Unmax);
                }
            }

            // These five are required for every kind. Glazing adds nothing more, because
            // GlassThickness is a combo box with a default item.
            Check("Cnkpr", _Cnkpr);
            Check("Cmax", _Cmax);
            Check("DPdop", _DPdop);
            Check("Apr", _Apr);
            Check("Bpr", _Bpr);

            // Wall panels need mass, wind load and separation load; only the rotary kind also
            // needs the opening narrowing Hzp.
            if (kindPanel)
            {
                Check("MLsk", _MLsk);
                Check("Prv", _Prv);
                Check("Pdn", _Pdn);
                if (Kind == LskKind.RotaryPanel) Check("Hzp", _Hzp);
            }

            // The roof kind takes its separation load and element mass from the formulas in the
            // report, so it asks for Psm, Prsn and Prv instead of Pdn and MLsk.
            if (Kind == LskKind.RoofShiftPanel)
            {
                Check("Psm", _Psm);
                Check("Prsn", _Prsn);
                Check("Prv", _Prv);
            }

            return missing;
        }

        #endregion Проверка готовности данных

        #region Расчет

        /// <summary>Расчет требуемой площади ЛСК</summary>
        public override void Calculate()
        {
            // Clearing and re-reading the room first means the report always uses the room's
            // current loadings and the current substance choice.
            Clear();
            RefreshFromModel();

            IRoom room = Room;
            // Each early exit below writes a notice to the report and returns, leaving Result as
            // Clear left it.
            if (room == null)
            {
                _latex.AddParagraph("Расчет ЛСК: не найдено помещение-родитель.");
                return;
            }

            _latex.AddSubSection("Расчет площади легкосбрасываемых конструкций");
            _latex.AddParagraph("Расчет выполнен по методике, изложенной в Рекомендациях «Расчет " +
                "параметров легкосбрасываемых конструкций для взрывопожароопасных помещений " +
                "промышленных объектов» (М.: ВНИИПО, 2015). Номера формул и таблиц приведены по тексту Рекомендаций.");

            if (_chosen == null)
            {
                _latex.AddParagraph("\\textbf{В помещении не найдено включенных газо-, паро- или " +
                    "пылевоздушных нагрузок – расчет ЛСК невозможен.}");
                return;
            }

            // Checked before BuildInput so that missing values are listed by name instead of
            // reaching LskCalculator as NaN.
            IReadOnlyList<string> missing = GetMissingRequiredValues();
            if (missing.Count > 0)
            {
                _latex.AddParagraph("\\textbf{Не все необходимые значения заданы. Заполните " +
                    "следующие свойства:}");
                foreach (string name in missing)
                    _latex.AddParagraph("– " + name.ToLatexValidString() + ";");
                return;
            }

            LskInput input = BuildInput(room, out List<string> inputErrors);
            if (inputErrors.Count > 0)
            {
                foreach (string error in inputErrors)
                    _latex.AddParagraph("\\textbf{" + error.ToLatexValidString() + "}");
                return;
            }

            // Input passes here with all room and user values. Any error from the calculator ends
            // the report without a Result.
            LskResult result = LskCalculator.Calculate(input);
            if (!result.IsOk)
            {
                foreach (string error in result.Errors)
                    _latex.AddParagraph("\\textbf{" + error.ToLatexValidString() + "}");
                return;
            }

            WriteLatex(room, input, result);

            // An infinite area is stored as NaN, so the result field shows no number rather than
            // infinity.
            Result = double.IsInfinity(result.Slsk) ? double.NaN : result.Slsk;
        }

        private LskInput BuildInput(IRoom room, out List<string> errors)
        {
            errors = new List<string>();
            // Length and width are read through GetSafe and reported when missing. Height is read
            // directly.
            double length = GetSafe(() => room.Length, double.NaN);
            double width = GetSafe(() => room.Width, double.NaN);
            if (double.IsNaN(length) || double.IsNaN(width))
                errors.Add("Для расчета ЛСК требуется задать длину помещения (коэффициент формы Kф и " +
                    "проверка соотношения габаритов, п. 2.9 Рекомендаций).");

            // коэффициент участия во взрыве расчетного вещества (при отсутствии данных - 1)
            double z = GetSafe(() => _chosen.Loading.Z, double.NaN);
            // Example: Z that cannot be read, or equals 0 or -0.2, becomes 1, so all of the mass
            // counts as taking part in the explosion.
            if (double.IsNaN(z) || z <= 0) z = 1.0;

            // The dust inputs are passed only for a dust; for other substances they are NaN
            // whatever the fields hold.
            return new LskInput
            {
                RoomLength = length,
                RoomWidth = width,
                RoomHeight = room.Height,
                Theta = _Theta,
                T0 = room.T,
                Unmax = _Unmax,
                DustDPdt = _chosen.IsDust ? _DustDPdt : double.NaN,
                DustPmax = _chosen.IsDust ? _DustPmax : double.NaN,
                M = _mTotal,
                Z = z,
                Cnkpr = _Cnkpr,
                Cmax = _Cmax,
                EpsRnkpr = _EpsRnkpr,
                EpsRmax = _EpsRmax,
                EpsSnkpr = _EpsSnkpr,
                EpsSmax = _EpsSmax,
                RoNkpr = _RoNkpr,
                RoMax = _RoMax,
                IsHydrogen = _chosen.IsHydrogen,
                IsDust = _chosen.IsDust,
                IsLowSpeedDust = _chosen.IsDust && IsLowSpeedDustName(_chosen.Name),
                DPdop = _DPdop,
                Kind = Kind,
                GlassThicknessMm = GlassThickness,
                Apr = _Apr,
                Bpr = _Bpr,
                MLsk = _MLsk,
                Prv = _Prv,
                Pdn = _Pdn,
                Hinge = Hinge,
                Hzp = _Hzp,
                Psm = _Psm,
                Prsn = _Prsn
            };
        }

        /// <summary>Пылевоздушная смесь типа муки (Uнm ≤ 0,15 м/с, примечание 5 к формуле (5))</summary>
        private static bool IsLowSpeedDustName(string name)
        {
            // Substring matching on the normalised name. Example: "Мука пшеничная" matches "мука",
            // and "Зерновая пыль" matches "зерн".
            string n = NormalizeName(name);
            return n.Contains("мука") || n.Contains("мучн") || n.Contains("крахмал") || n.Contains("зерн");
        }

        // --- форматирование величин для отчета LaTeX ---

        private static string F(double value, string format = "0.###")
        {
            // F returns the plain formatted number from CLatexExtentions.ToLatexString; FU returns
            // its variant that includes the unit.
            CLatexExtentions.ToLatexString(value, format, out string text);
            return text;
        }

        private static string FU(double value, string unit, string format = "0.###")
        {
            CLatexExtentions.ToLatexString(value, format, out _, unit, out string textWithUnit);
            return textWithUnit;
        }

        /// <summary>
        /// The report follows the derivation step by step. It returns early after the β_μ check
        /// when no extra structures are needed, and otherwise ends with the kind-specific part and
        /// the area.
        /// </summary>
        private void WriteLatex(IRoom room, LskInput input, LskResult r)
        {
            // --- геометрия и свободный объем ---
            _latex.AddParagraph("Геометрические размеры помещения: длина $a_п = " + F(input.RoomLength, "0.##") +
                "$~м, ширина $b_п = " + F(input.RoomWidth, "0.##") + "$~м, высота $h_п = " +
                F(input.RoomHeight, "0.##") + "$~м. Геометрический объем помещения:");
            _latex.AddEquation("V_{пом} = a_п \\cdot b_п \\cdot h_п = " + F(input.RoomLength, "0.##") +
                " \\cdot " + F(input.RoomWidth, "0.##") + " \\cdot " + F(input.RoomHeight, "0.##") + " = " +
                FU(r.Vpom, "м³", "0.##") + ".");
            _latex.AddParagraph("Степень загроможденности помещения строительными конструкциями и " +
                "оборудованием $\\theta_з = " + F(input.Theta, "0.#") + "$~\\%. Свободный объем помещения " +
                "(формула (19)):");
            _latex.AddEquation("V_{св} = V_{пом} (1 - 0{,}01\\,\\theta_з) = " + F(r.Vpom, "0.##") +
                " \\cdot (1 - 0{,}01 \\cdot " + F(input.Theta, "0.#") + ") = " + FU(r.Vsv, "м³", "0.##") + ".");
            _latex.AddParagraph("Расчетная температура воздуха в помещении $t_0 = " + F(input.T0, "0.#") +
                "$~°C. Допустимое избыточное давление в помещении $\\Delta P_{доп} = " +
                FU(input.DPdop, "кПа", "0.##") + "$ (п. 2.4 Рекомендаций).");
            // Only a warning is printed; the DPdop value used in the calculation is not changed.
            if (r.Unmax <= 0.15 && input.DPdop > 3.0)
                _latex.AddParagraph("\\textbf{Внимание:} для медленно горящих сред ($U_{нmax} \\le " +
                    "0{,}15$~м/с) $\\Delta P_{доп}$ следует принимать равным 3~кПа (п. 2.4 Рекомендаций).");

            // --- расчетное вещество и исходные данные горючей среды ---
            if (_candidates.Count > 1)
            {
                // The selection table is printed only when there is more than one candidate,
                // matching the visibility of SubstanceChoice.
                _latex.AddParagraph("В помещении обращается несколько горючих веществ. В соответствии с прил.~3 " +
                    "Рекомендаций расчет проводится по веществу с максимальной расчетной видимой скоростью " +
                    "распространения пламени $U_р$, масса горючего принимается равной суммарной массе веществ, " +
                    "участвующих во взрыве:");
                using (var table0 = _latex.NewTable("Выбор расчетного вещества:", 0.40, 0.30, 0.30))
                {
                    table0.AddRow("\\textbf{Вещество}", "\\textbf{$U_{нmax}$, м/с}", "\\textbf{$U_р$ (отн.), м/с}");
                    foreach (Candidate c in _candidates)
                    {
                        // Matched by reference, so only the candidate actually used is marked,
                        // even when two rows share a name.
                        string mark = ReferenceEquals(c, _chosen) ? "~– \\textbf{расчетное}" : string.Empty;
                        table0.AddRow((c.Name).ToLatexValidString() + mark,
                            double.IsNaN(c.Unmax) ? "нет данных" : "$" + F(c.Unmax, "0.###") + "$",
                            double.IsNaN(c.UpRelative()) ? "–" : "$" + F(c.UpRelative(), "0.##") + "$");
                    }
                }
            }

            _latex.AddParagraph("Расчетное вещество: \\textbf{" + _chosen.Name.ToLatexValidString() +
                "}. Источник показателей пожаровзрывоопасности: " + _DataSource.ToLatexValidString() + ".");
            _latex.AddParagraph("Масса горючего, поступающего в помещение при аварии (по расчету категории согласно " +
                "СП~12.13130): $m = " + FU(input.M, "кг", "0.###") + "$; коэффициент участия горючего во взрыве $Z = " +
                F(input.Z, "0.###") + "$.");

            using (var table = _latex.NewTable("Показатели пожаровзрывоопасности расчетного вещества:", 0.60, 0.40))
            {
                table.AddRow("Показатель", "Значение");
                // When LskCalculator derived Unmax from the dust data, the source values are
                // listed together with the derived Unmax.
                if (r.UnmaxFromDust)
                {
                    table.AddRow("$(dP/dt)_{max}$, кПа/с", "$" + F(input.DustDPdt, "0.##") + "$");
                    table.AddRow("$P_{max}$, кПа", "$" + F(input.DustPmax, "0.##") + "$");
                    table.AddRow("$U_{нmax}$, м/с", "$" + F(r.Unmax, "0.###") + "$ (расчет по формуле (7))");
                }
                else table.AddRow("$U_{нmax}$, м/с", "$" + F(r.Unmax, "0.###") + "$");
                table.AddRow("$C_{НКПР}$, г/м³", "$" + F(input.Cnkpr, "0.##") + "$");
                table.AddRow("$C_{max}$, г/м³", "$" + F(input.Cmax, "0.##") + "$");
                table.AddRow("$\\varepsilon_{р.НКПР}$ / $\\varepsilon_{р.max}$",
                    r.HasEpsR
                        ? "$" + F(input.EpsRnkpr, "0.##") + "$ / $" + F(input.EpsRmax, "0.##") + "$"
                        : "нет данных");
                table.AddRow("$\\varepsilon_{с.НКПР}$ / $\\varepsilon_{с.max}$",
                    r.EpsSByDefault ? "нет данных" : "$" + F(input.EpsSnkpr, "0.##") + "$ / $" + F(input.EpsSmax, "0.##") + "$");
                table.AddRow("$\\rho_{НКПР}$ / $\\rho_{max}$, кг/м³",
                    r.Ro0Simplified
                        ? "нет данных"
                        : "$" + F(input.RoNkpr, "0.###") + "$ / $" + F(input.RoMax, "0.###") + "$");
            }

            // --- Uнmax для пылей: максимальная скорость нарастания давления ---
            if (r.UnmaxFromDust)
            {
                // Printed only for dusts, where r.Re and formula (7) produced Unmax.
                _latex.AddParagraph("Эквивалентный радиус помещения (формула (8)):");
                _latex.AddEquation("r_э = 0{,}62 \\sqrt[3]{V_{пом}} = 0{,}62 \\cdot \\sqrt[3]{" + F(r.Vpom, "0.##") +
                    "} = " + FU(r.Re, "м", "0.###") + ".");
                _latex.AddParagraph("Для пылевоздушной смеси максимальная нормальная скорость распространения " +
                    "пламени рассчитывается по максимальной скорости нарастания давления при взрыве и максимальному " +
                    "давлению взрыва (формула (7)):");
                _latex.AddEquation("U_{нmax} = \\left(\\frac{dP}{dt}\\right)_{max} r_э \\Big/ (1200\\,P_{max}) = " +
                    F(input.DustDPdt, "0.##") + " \\cdot " + F(r.Re, "0.###") + " \\Big/ (1200 \\cdot " +
                    F(input.DustPmax, "0.##") + ") = " + FU(r.Unmax, "м/с", "0.###") + ".");
            }

            // --- скорость и степень расширения ---
            _latex.AddParagraph("Расчетная нормальная скорость распространения пламени (формула (6)):");
            _latex.AddEquation("U_{н.р} = 0{,}55\\,U_{нmax} = 0{,}55 \\cdot " + F(r.Unmax, "0.###") + " = " +
                FU(r.Unr, "м/с", "0.###") + ".");

            // r.EpsSClamped adds the step that raises a computed εс below 6 to 6.
            if (r.EpsSByDefault)
            {
                _latex.AddParagraph("Данные о степени сжатия продуктов горения отсутствуют – в соответствии " +
                    "с п.~2.6 Рекомендаций принято $\\varepsilon_с = " + F(r.EpsS, "0.##") + "$.");
            }
            else
            {
                _latex.AddParagraph("Расчетная степень сжатия продуктов горения при взрыве в замкнутом " +
                    "объеме (формула (9)):");
                _latex.AddEquation("\\varepsilon_с = 0{,}5\\,(\\varepsilon_{с.НКПР} + \\varepsilon_{с.max}) = " +
                    "0{,}5 \\cdot (" + F(input.EpsSnkpr, "0.##") + " + " + F(input.EpsSmax, "0.##") + ") = " +
                    F(r.EpsS, "0.##") + (r.EpsSClamped ? " < 6 \\Rightarrow \\varepsilon_с = 6." : "."));
            }

            // --- коэффициенты мu, αи, βμ ---
            _latex.AddParagraph("Коэффициент степени заполнения объема помещения взрывоопасной смесью и ее участия во " +
                "взрыве (формула (13)):");
            // The raw μv is shown, and when it exceeds 1 the text adds the step that caps it at 1.
            _latex.AddEquation("\\mu_v = \\frac{2000\\,m Z}{V_{св} (C_{НКПР} + C_{max})} = \\frac{2000 \\cdot " +
                F(input.M, "0.###") + " \\cdot " + F(input.Z, "0.###") + "}{" + F(r.Vsv, "0.##") + " \\cdot (" +
                F(input.Cnkpr, "0.##") + " + " + F(input.Cmax, "0.##") + ")} = " + F(r.MuVraw, "0.###") +
                (r.MuVraw > 1.0 ? " > 1 \\Rightarrow \\mu_v = 1." : "."));

            // The same HasEpsR flag as in Candidate.UpRelative decides between the εр formula and
            // the 6.53 form.
            if (r.HasEpsR)
            {
                _latex.AddParagraph("Объем пламени и расчетный объем горения (формулы (10)–(12)):");
                _latex.AddEquation("V_{пл} = 0{,}5\\,\\mu_v V_{пом} (\\varepsilon_{р.НКПР} + \\varepsilon_{р.max}) = " +
                    "0{,}5 \\cdot " + F(r.MuV, "0.###") + " \\cdot " + F(r.Vpom, "0.##") + " \\cdot (" +
                    F(input.EpsRnkpr, "0.##") + " + " + F(input.EpsRmax, "0.##") + ") = " + FU(r.Vpl, "м³", "0.##") + ",");
            }
            else
            {
                _latex.AddParagraph("Объем пламени и расчетный объем горения (формулы (10)–(12), упрощенная " +
                    "зависимость):");
                _latex.AddEquation("V_{пл} = 6{,}53\\,\\mu_v V_{пом} = 6{,}53 \\cdot " + F(r.MuV, "0.###") + " \\cdot " +
                    F(r.Vpom, "0.##") + " = " + FU(r.Vpl, "м³", "0.##") + ",");
            }
            // V is the smaller of Vpl and Vpom. Example: Vpl 900 with Vpom 720 gives V = 720.
            _latex.AddEquation(r.Vpl >= r.Vpom
                    ? "V_{пл} \\ge V_{пом} \\Rightarrow V = V_{пом} = " + FU(r.V, "м³", "0.##") + "."
                    : "V_{пл} < V_{пом} \\Rightarrow V = V_{пл} = " + FU(r.V, "м³", "0.##") + ".");

            _latex.AddParagraph("Показатель интенсификации взрывного горения $\\alpha$ определен по табл.~1 " +
                "Рекомендаций линейной интерполяцией при $\\theta_з = " + F(input.Theta, "0.#") + "$~\\% и " +
                "$V = " + F(r.V, "0.##") + "$~м³ (доля крупногабаритных конструкций и оборудования принята " +
                "$0{,}6\\,\\theta_з$, малогабаритных – $0{,}4\\,\\theta_з$, примечание~4 к табл.~1):" );
            _latex.AddEquation("\\alpha_{мал} = " + F(r.AlphaSmall, "0.##") + "; \\quad \\alpha_{круп} = " +
                F(r.AlphaLarge, "0.##") + ";");
            // The appended factor text depends only on whether AlphaModifier is 1, above 1
            // (printed as 1,3) or below 1 (printed as 0,5).
            string alphaCalc = r.AlphaModifier == 1.0
                ? "."
                : r.AlphaModifier > 1.0
                    ? " \\cdot 1{,}3 = " + F(r.Alpha, "0.##") + " \\text{ (смесь с } U_{н.р} > 0{,}5 " +
                        "\\text{ м/с, примечание 5)}."
                    : " \\cdot 0{,}5 = " + F(r.Alpha, "0.##") + " \\text{ (пылевоздушная смесь типа муки, " +
                        "примечание 5)}.";
            // Alpha is divided by the modifier to print the base value first. Example: Alpha 2.6
            // with modifier 1.3 prints 2, then "· 1,3 = 2,6".
            _latex.AddEquation("\\alpha = 0{,}4\\,\\alpha_{мал} + 0{,}6\\,\\alpha_{круп} = 0{,}4 \\cdot " +
                F(r.AlphaSmall, "0.##") + " + 0{,}6 \\cdot " + F(r.AlphaLarge, "0.##") + " = " +
                F(r.Alpha / r.AlphaModifier, "0.##") + alphaCalc);

            _latex.AddParagraph("Коэффициент $\\beta_\\mu$, учитывающий степень заполнения объема помещения " +
                "взрывоопасной смесью (формулы (14)–(16)):");
            _latex.AddEquation("\\mu_1 = \\frac{0{,}01\\,\\Delta P_{доп}}{\\varepsilon_с - 1} = \\frac{0{,}01 \\cdot " +
                F(input.DPdop, "0.##") + "}{" + F(r.EpsS, "0.##") + " - 1} = " + F(r.Mu1, "0.####") +
                "; \\quad \\mu_2 = \\frac{1{,}3}{\\varepsilon_с} = \\frac{1{,}3}{" + F(r.EpsS, "0.##") + "} = " +
                F(r.Mu2, "0.####") + ";");
            // Three cases: μv ≤ μ1 gives β_μ = 0, μv ≥ μ2 gives 1, and in between the linear
            // ratio. Example: μ1 0.01, μ2 0.2, μv 0.1 gives 0.09 / 0.19 ≈ 0.474.
            if (r.MuV <= r.Mu1)
                _latex.AddEquation("\\mu_v = " + F(r.MuV, "0.###") + " \\le \\mu_1 \\Rightarrow \\beta_\\mu = 0 \\text{ (формула (14))}.");
            else if (r.MuV >= r.Mu2)
                _latex.AddEquation("\\mu_v = " + F(r.MuV, "0.###") + " \\ge \\mu_2 \\Rightarrow \\beta_\\mu = 1 \\text{ (формула (15))}.");
            else
                _latex.AddEquation("\\mu_1 < \\mu_v < \\mu_2 \\Rightarrow \\beta_\\mu = \\frac{\\mu_v - \\mu_1}{" +
                    "\\mu_2 - \\mu_1} = \\frac{" + F(r.MuV, "0.###") + " - " + F(r.Mu1, "0.####") + "}{" +
                    F(r.Mu2, "0.####") + " - " + F(r.Mu1, "0.####") + "} = " + F(r.BetaMu, "0.###") +
                    " \\text{ (формула (16))}.");

            // With β_μ = 0 the required opening area would be zero, so only warnings follow and no
            // area is printed.
            if (r.BetaMu <= 0.0)
            {
                _latex.AddParagraph("\\textbf{Поскольку $\\beta_\\mu = 0$, избыточное давление при сгорании " +
                    "образующейся смеси не превысит допустимого значения – устройство дополнительных " +
                    "легкосбрасываемых конструкций расчетом не требуется.}");
                WriteWarnings(r);
                return;
            }

            // --- Kf: Рекомендации п. 2.9, выражение (17)/(18) ---
            double longSide = Math.Max(input.RoomLength, input.RoomWidth);
            // The shorter plan side is b. Height is compared with the longer side to choose
            // formula (17) with h or (18) with a. Example: 12 × 6 m with h = 4 m uses (17), with
            // 6² + 4².
            double shortSide = Math.Min(input.RoomLength, input.RoomWidth);
            double height = input.RoomHeight;
            bool heightIsShortest = height <= longSide;
            _latex.AddParagraph("Коэффициент, учитывающий влияние формы помещения и эффект истечения продуктов " +
                $"горения (формула ({(heightIsShortest ? 17 : 18)}), так как " +
                "$h_п = " + F(height, "0.##") + "~\\text{м} " + (heightIsShortest ? "\\le" : ">") +
                " a_п = " + F(longSide, "0.##") + "~\\text{м}$):");
            _latex.AddEquation("K_ф = \\frac{0{,}5\\,(b_п^2 + " + (heightIsShortest ? "h_п^2" : "a_п^2") + ")}{" +
                "\\sqrt[3]{V_{пом}^2}} = \\frac{0{,}5 \\cdot (" + F(shortSide, "0.##") + "^2 + " +
                F(heightIsShortest ? height : longSide, "0.##") + "^2)}{\\sqrt[3]{" + F(r.Vpom, "0.##") +
                "^2}} = " + F(r.KfRaw, "0.###") + ".");
            // The explanation depends on μv. Below 0.01 the value is fixed; below μ2 it is
            // interpolated; otherwise text appears only when Kf differs from the raw value,
            // meaning it was limited to 0.35…1.
            if (r.MuV < 0.01)
            {
                _latex.AddParagraph("Поскольку $\\mu_v < 0{,}01$, принимается $K_ф = " + F(r.Kf, "0.###") +
                    "$ (п.~2.9 Рекомендаций).");
            }
            else if (r.MuV < r.Mu2)
            {
                _latex.AddParagraph("Поскольку $0{,}01 < \\mu_v < \\mu_2$, значение $K_ф$ определено " +
                    "линейной интерполяцией между 1 и расчетным значением: $K_ф = " + F(r.Kf, "0.###") +
                    "$ (п.~2.9 Рекомендаций).");
            }
            else if (Math.Abs(r.Kf - r.KfRaw) > 1e-9)
            {
                _latex.AddParagraph("Расчетное значение $K_ф$ выходит за пределы диапазона $0{,}35 \\ldots 1$, " +
                    "поэтому принимается $K_ф = " + F(r.Kf, "0.###") + "$ (п.~2.9 Рекомендаций).");
            }

            // --- плотность газа ---
            _latex.AddParagraph(r.Ro0Simplified
                ? "Расчетная плотность газа в помещении перед воспламенением. Справочные данные о " +
                    "плотности горючей среды отсутствуют, поэтому расчет выполнен по формуле (22):"
                : "Расчетная плотность газа в помещении перед воспламенением (формула (20)):");
            // μv* divides by Z; with Z = 1 it equals μv.
            _latex.AddEquation("\\mu_v^* = \\frac{\\mu_v}{Z} = \\frac{" + F(r.MuV, "0.###") + "}{" +
                F(input.Z, "0.###") + "} = " + F(r.MuVstar, "0.###") + ";");
            _latex.AddEquation(r.Ro0Simplified
                    ? "\\rho_0 = \\frac{0{,}036\\,\\mu_v^* + 1{,}294}{1 + 0{,}00367\\,t_0} = \\frac{0{,}036 \\cdot " +
                        F(r.MuVstar, "0.###") + " + 1{,}294}{1 + 0{,}00367 \\cdot " + F(input.T0, "0.#") +
                        "} = " + FU(r.Ro0, "кг/м³", "0.###") + "."
                    : "\\rho_0 = \\frac{0{,}5367\\,\\mu_v^* (\\rho_{НКПР} + \\rho_{max})}{1 + 0{,}00367\\,t_0} + " +
                        "(1 - \\mu_v^*) \\frac{1{,}294}{1 + 0{,}00367\\,t_0} = \\frac{0{,}5367 \\cdot " +
                        F(r.MuVstar, "0.###") + " \\cdot (" + F(input.RoNkpr, "0.###") + " + " +
                        F(input.RoMax, "0.###") + ")}{1 + 0{,}00367 \\cdot " + F(input.T0, "0.#") + "} + (1 - " +
                        F(r.MuVstar, "0.###") + ") \\frac{1{,}294}{1 + 0{,}00367 \\cdot " + F(input.T0, "0.#") +
                        "} = " + FU(r.Ro0, "кг/м³", "0.###") + ".");

            // --- требуемая площадь разгерметизированных проемов ---
            _latex.AddParagraph("Требуемая площадь открытых проемов в наружном ограждении помещения, при которой " +
                "избыточное давление при взрывном горении не превысит $\\Delta P_{доп}$ (формула (2)):");
            // Every factor printed here comes from r, so the printed equation matches the values
            // the calculator used.
            _latex.AddEquation("S_{откр.тр} = \\frac{0{,}105\\,U_{н.р}\\,\\alpha\\,(\\varepsilon_с - 1)\\,\\beta_\\mu K_ф \\sqrt[3]{V_{св}^2} " +
                "\\sqrt{\\rho_0}}{\\sqrt{\\Delta P_{доп}}} = \\frac{0{,}105 \\cdot " + F(r.Unr, "0.###") + " \\cdot " +
                F(r.Alpha, "0.##") + " \\cdot (" + F(r.EpsS, "0.##") + " - 1) \\cdot " + F(r.BetaMu, "0.###") +
                " \\cdot " + F(r.Kf, "0.###") + " \\cdot \\sqrt[3]{" + F(r.Vsv, "0.##") + "^2} \\cdot \\sqrt{" +
                F(r.Ro0, "0.###") + "}}{\\sqrt{" + F(input.DPdop, "0.##") + "}} = " + FU(r.Sotkr, "м²", "0.##") + ".");

            if (r.HasEpsR)
                _latex.AddParagraph("Расчетная видимая скорость распространения пламени (формула (4)):");
            else
                _latex.AddParagraph("При отсутствии данных о степени теплового расширения продуктов горения " +
                    "расчетная видимая скорость распространения пламени определяется по формуле (5):");
            _latex.AddEquation(r.HasEpsR
                    ? "U_р = 0{,}5\\,\\alpha\\,U_{н.р} (\\varepsilon_{р.НКПР} + \\varepsilon_{р.max}) = 0{,}5 \\cdot " +
                        F(r.Alpha, "0.##") + " \\cdot " + F(r.Unr, "0.###") + " \\cdot (" + F(input.EpsRnkpr, "0.##") +
                        " + " + F(input.EpsRmax, "0.##") + ") = " + FU(r.Up, "м/с", "0.##") + ";"
                    : "U_р = 6{,}53\\,\\alpha\\,U_{н.р} = 6{,}53 \\cdot " + F(r.Alpha, "0.##") + " \\cdot " +
                        F(r.Unr, "0.###") + " = " + FU(r.Up, "м/с", "0.##") + ";");
            // The 65 m/s limit only changes the conclusion text; the area is still computed and
            // printed below.
            _latex.AddParagraph("$U_р = " + F(r.Up, "0.##") + "$~м/с " + (r.UpIsOk
                ? "$\\le 65$~м/с – эффективное использование ЛСК для снижения избыточного давления взрыва возможно."
                : "$> 65$~м/с – \\textbf{применение ЛСК по данной методике неэффективно}."));

            // --- тип ЛСК и площадь ---
            WriteLatexForKind(input, r);
            // Warnings are printed before the final area, and also on the early β_μ = 0 exit.
            WriteWarnings(r);

            // The area is printed only when it is finite and the opening coefficient is positive;
            // otherwise the report ends after the warnings.
            if (!double.IsInfinity(r.Slsk) && r.Kvskr > 0.0)
            {
                _latex.AddParagraph("Требуемая площадь ЛСК в наружном ограждении помещения (формула (1)):");
                _latex.AddEquation("S_{ЛСК} \\ge \\frac{S_{откр.тр}}{K_{вскр}^{ЛСК}} = \\frac{" + F(r.Sotkr, "0.##") +
                    "}{" + F(r.Kvskr, "0.###") + "} = " + FU(r.Slsk, "м²", "0.##") + ".");
                if (r.SLskElement > 0.0)
                {
                    // The small epsilon stops rounding noise from adding an element. Example: 12.0
                    // / 2.0 gives 6 elements, and 12.1 / 2.0 = 6.05 gives 7.
                    int n = (int)Math.Ceiling(r.Slsk / r.SLskElement - 1e-9);
                    _latex.AddParagraph("Площадь одного элемента ЛСК составляет $" + FU(r.SLskElement, "м²", "0.###") +
                        "$ – " + $"требуется не менее \\textbf{{{n}}} элементов принятого типа.");
                }
                _latex.AddParagraph("\\textbf{Требуемая площадь легкосбрасываемых конструкций составляет не менее " +
                    F(r.Slsk, "0.##") + "~м².}");
            }
        }

        /// <summary>
        /// Each kind prints its own derivation of the opening coefficient K_вскр. The two glazing
        /// kinds and the two wall kinds share a branch, told apart by input.Kind.
        /// </summary>
        private void WriteLatexForKind(LskInput input, LskResult r)
        {
            switch (input.Kind)
            {
                case LskKind.GlazingSingle:
                case LskKind.GlazingDouble:
                    {
                        // Only the wording and the table number (2 for single, 3 for double
                        // glazing) differ between the two glazing kinds.
                        string kindName = input.Kind == LskKind.GlazingSingle ? "одинарное" : "двойное";
                        string kindNameGenitive = input.Kind == LskKind.GlazingSingle ? "одинарного" : "двойного";
                        _latex.AddParagraph("В качестве ЛСК принято " + kindName + " глухое остекление (разрушаемая " +
                            "ЛСК). Размеры остекленного проема: $" + F(input.Apr, "0.###") + " \\times " +
                            F(input.Bpr, "0.###") + "$~м, " + $"толщина стекла $h_{{ст}} = {input.GlassThicknessMm}$~мм.");
                        _latex.AddParagraph("Расчетные размеры и площадь стекла (формулы (24)–(27)):");
                        _latex.AddEquation("a_{ст} = a_{пр} + 3 h_{ст} = " + F(r.Ast, "0.###") + "\\text{ м}; \\quad " +
                            "b_{ст} = b_{пр} + 3 h_{ст} = " + F(r.Bst, "0.###") + "\\text{ м}; \\quad S_{ст} = " +
                            FU(r.Sst, "м²", "0.###") + "; \\quad \\lambda_{ст} = a_{ст}/b_{ст} = " +
                            F(r.LambdaSt, "0.###") + ".");
                        _latex.AddParagraph("Коэффициенты $K_{Sh}$ (табл. 4) и $K_\\lambda$ (табл. 5), приведенное " +
                            "давление вскрытия остекления (формула (23)):");
                        _latex.AddEquation("K_{Sh} = " + F(r.KSh, "0.###") + "; \\quad K_\\lambda = " + F(r.KLambda, "0.###") +
                            "; \\quad \\Delta P_{доп}^* = \\frac{\\Delta P_{доп}}{K_{Sh} K_\\lambda} = \\frac{" +
                            F(input.DPdop, "0.##") + "}{" + F(r.KSh, "0.###") + " \\cdot " + F(r.KLambda, "0.###") + "} = " +
                            FU(r.DPdopStar, "кПа", "0.##") + ".");
                        _latex.AddParagraph("Коэффициент вскрытия " + kindNameGenitive + " остекления при взрыве " +
                            $"(табл.~{(input.Kind == LskKind.GlazingSingle ? 2 : 3)} Рекомендаций, линейная " +
                            "интерполяция):");
                        _latex.AddEquation("K_{вскр}^{ЛСК} = " + F(r.Kvskr, "0.###") + ".");
                        break;
                    }

                case LskKind.ShiftWallPanel:
                case LskKind.RotaryPanel:
                    {
                        bool rotary = input.Kind == LskKind.RotaryPanel;
                        // The rotary kind adds the hinge text and prints formula (29) with a floor
                        // of 1 kPa; the shifting panel prints formula (30) with a floor of 2 kPa.
                        string panelName = rotary ? "вращаемая конструкция в стене (" + HingeName(input.Hinge) +
                            " шарнир)" : "смещаемая панель в стене";
                        _latex.AddParagraph("В качестве ЛСК принята " + panelName + ". Размеры элемента: $" +
                            F(input.Apr, "0.###") + " \\times " + F(input.Bpr, "0.###") + "$~м (площадь $" +
                            FU(r.SLskElement, "м²", "0.###") + "$), масса подвижной части $M_{ЛСК} = " + FU(input.MLsk, "кг", "0.#") +
                            "$. Расчетная ветровая нагрузка $p_{р.в} = " + FU(input.Prv, "кПа", "0.###") +
                            "$, нагрузка отделения ЛСК $p_{д.н} = " + FU(input.Pdn, "кПа", "0.###") + "$.");
                        _latex.AddParagraph("Избыточное давление начала вскрытия ЛСК (формула" + $" ({(rotary ? 29 : 30)}), " +
                            "принимается большее из двух значений):" );
                        _latex.AddEquation(rotary
                            ? "\\Delta p_{вскр} = \\max(1;\\ 2{,}5\\,p_{р.в} + p_{д.н}) = \\max(1;\\ 2{,}5 \\cdot " +
                                F(input.Prv, "0.###") + " + " + F(input.Pdn, "0.###") + ") = " + FU(r.DpVskr, "кПа", "0.##") + "."
                            : "\\Delta p_{вскр} = \\max(2;\\ 3{,}5\\,p_{р.в} + p_{д.н}) = \\max(2;\\ 3{,}5 \\cdot " +
                                F(input.Prv, "0.###") + " + " + F(input.Pdn, "0.###") + ") = " + FU(r.DpVskr, "кПа", "0.##") + ".");
                        // Example: DPdop 5 kPa gives a limit of 0.77·5 = 3.85 kPa. The verdict
                        // text follows r.DpVskrIsOk rather than comparing the two values again
                        // here.
                        _latex.AddParagraph("Проверка п.~2.14: $\\Delta p_{вскр} = " + F(r.DpVskr, "0.##") + "$~кПа " +
                            (r.DpVskrIsOk ? "$\\le$" : "$>$") + " $0{,}77\\,\\Delta P_{доп} = " +
                            F(0.77 * input.DPdop, "0.##") + "$~кПа – условие " +
                            (r.DpVskrIsOk ? "выполняется." : "\\textbf{НЕ выполняется}."));
                        _latex.AddParagraph("Коэффициент формирования взрывной нагрузки $K_{п.в}$ (формула (35), табл. 6):");
                        _latex.AddEquation("K_\\Delta = \\frac{\\Delta P_{доп}}{\\Delta p_{вскр}} = \\frac{" +
                            F(input.DPdop, "0.##") + "}{" + F(r.DpVskr, "0.##") + "} = " + F(r.KDelta, "0.##") +
                            "; \\quad K_{п.в} = " + F(r.Kpv, "0.####") + ".");
                        _latex.AddParagraph("Критерий $Y$ и коэффициент влияния собственной массы $K_{с.м}$ " +
                            "(формула (36), п. 2.16):");
                        // The opening pressure is multiplied by 1000 so the numerator shows
                        // pascals, which makes Y dimensionless against mass times 9.81.
                        _latex.AddEquation("Y = \\frac{\\Delta p_{вскр} S_{ЛСК_i}}{M_{ЛСК}\\,g} = \\frac{" +
                            F(r.DpVskr * 1000.0, "0") + " \\cdot " + F(r.SLskElement, "0.###") + "}{" +
                            F(input.MLsk, "0.#") + " \\cdot 9{,}81} = " + F(r.Y, "0.##") + "; \\quad K_{с.м} = " +
                            F(r.Ksm, "0.###") + ".");
                        // Only the rotary kind prints K_з.п; the shifting panel's equation still
                        // contains r.Kzp as computed.
                        if (rotary)
                        {
                            _latex.AddParagraph("Коэффициент заужения проема при вскрытии (формулы (40)–(41); " +
                                "принято полное открывание конструкции не менее чем на 90°):");
                            _latex.AddEquation("K_{з.п} = " + F(r.Kzp, "0.###") + ".");
                        }
                        _latex.AddParagraph("Коэффициент вскрытия ЛСК (формула (28)):");
                        _latex.AddEquation("K_{вскр}^{ЛСК} = \\frac{S_{откр.тр} (a_{ЛСК} + b_{ЛСК})\\, \\Delta p_{вскр} " +
                            "K_{с.м} K_{з.п}}{K_{п.в}\\,\\alpha^3 U_{н.р}^3 \\sqrt{\\rho_0}\\,M_{ЛСК}} = \\frac{" +
                            F(r.Sotkr, "0.##") + " \\cdot (" + F(input.Apr, "0.###") + " + " + F(input.Bpr, "0.###") +
                            ") \\cdot " + F(r.DpVskr, "0.##") + " \\cdot " + F(r.Ksm, "0.###") + " \\cdot " +
                            F(r.Kzp, "0.###") + "}{" + F(r.Kpv, "0.####") + " \\cdot " + F(r.Alpha, "0.##") +
                            "^3 \\cdot " + F(r.Unr, "0.###") + "^3 \\cdot \\sqrt{" + F(r.Ro0, "0.###") + "} \\cdot " +
                            F(input.MLsk, "0.#") + "} = " + F(r.KvskrRaw, "0.###") +
                            (r.KvskrRaw > 1.0 ? " > 1 \\Rightarrow K_{вскр}^{ЛСК} = 1." : "."));
                        break;
                    }

                case LskKind.RoofShiftPanel:
                    // The snow wording depends on whether Prsn is above 0, matching the tooltip's
                    // rule that 0 means the roof is cleared.
                    _latex.AddParagraph("В качестве ЛСК приняты облегченные смещаемые элементы покрытия помещения " +
                        "(п.~2.14в Рекомендаций; прил.~1, вариант~4). Размеры единичной ЛСК: $" +
                        F(input.Apr, "0.###") + " \\times " + F(input.Bpr, "0.###") + "$~м (площадь $" +
                        FU(r.SLskElement, "м²", "0.###") + "$). Нагрузка от собственной массы элемента $p_{с.м} = " + FU(input.Psm, "кПа", "0.###") +
                        "$, расчетная снеговая нагрузка $p_{р.сн} = " + FU(input.Prsn, "кПа", "0.###") +
                        "$ " + (input.Prsn > 0 ? "(принято, что очистка покрытия от снега не производится), " :
                        "(принята организованная очистка покрытия от снега), ") + "расчетная ветровая нагрузка $p_{р.в} = " +
                        FU(input.Prv, "кПа", "0.###") + "$.");
                    _latex.AddParagraph("Дополнительная нагрузка отделения ЛСК – наибольшее значение, " +
                        "удовлетворяющее условиям (32)–(34):");
                    // The three terms are recomputed here only for display; the final value is
                    // r.PdnCalculated. Example: Prv 0.3, Psm 0.5, Prsn 1.0 gives terms 0.25, 0 and
                    // 0.75, so 0.75.
                    _latex.AddEquation("p_{д.н} = \\max\\left(2{,}5\\,p_{р.в} - p_{с.м};\\ 0;\\ 0{,}5\\,(p_{с.м} + " +
                        "p_{р.сн})\\right) = \\max\\left(" + F(2.5 * input.Prv - input.Psm, "0.###") + ";\\ 0;\\ " +
                        F(0.5 * (input.Psm + input.Prsn), "0.###") + "\\right) = " + FU(r.PdnCalculated, "кПа", "0.###") +
                        ".");
                    _latex.AddParagraph("Избыточное давление начала вскрытия ЛСК (формула (31), принимается " +
                        "большее из двух значений):" );
                    _latex.AddEquation("\\Delta p_{вскр} = \\max(1{,}5;\\ p_{с.м} + p_{д.н} + p_{р.сн}) = " +
                        "\\max(1{,}5;\\ " + F(input.Psm, "0.###") + " + " + F(r.PdnCalculated, "0.###") + " + " +
                        F(input.Prsn, "0.###") + ") = " + FU(r.DpVskr, "кПа", "0.##") + ".");
                    _latex.AddParagraph("Проверка п.~2.14: $\\Delta p_{вскр} = " + F(r.DpVskr, "0.##") + "$~кПа " +
                        (r.DpVskrIsOk ? "$\\le$" : "$>$") + " $0{,}77\\,\\Delta P_{доп} = " +
                        F(0.77 * input.DPdop, "0.##") + "$~кПа – условие " +
                        (r.DpVskrIsOk ? "выполняется." : "\\textbf{НЕ выполняется}."));
                    _latex.AddParagraph("Масса элемента ЛСК с учетом снеговой нагрузки:");
                    // Loads are shown in pascals. Example: Psm 0.5, Prsn 1.0 and a 1.5 × 3 m
                    // element give 1500·4.5 / 9.81 ≈ 688.1 kg.
                    _latex.AddEquation("M_{ЛСК} = \\frac{(p_{с.м} + p_{р.сн})\\,a_{пр} b_{пр}}{g} = \\frac{(" +
                        F(input.Psm * 1000.0, "0") + " + " + F(input.Prsn * 1000.0, "0") + ") \\cdot " +
                        F(input.Apr, "0.###") + " \\cdot " + F(input.Bpr, "0.###") + "}{9{,}81} = " +
                        FU(r.MLskCalculated, "кг", "0.#") + ".");
                    _latex.AddParagraph("Коэффициент формирования взрывной нагрузки $K_{п.в}$ (формула (35), табл. 6):");
                    _latex.AddEquation("K_\\Delta = \\frac{\\Delta P_{доп}}{\\Delta p_{вскр}} = \\frac{" +
                        F(input.DPdop, "0.##") + "}{" + F(r.DpVskr, "0.##") + "} = " + F(r.KDelta, "0.##") +
                        "; \\quad K_{п.в} = " + F(r.Kpv, "0.####") + ".");
                    _latex.AddParagraph("Критерий $Y$ и коэффициент влияния собственной массы $K_{с.м}$ " +
                        "(формулы (36)–(37), п. 2.16):");
                    _latex.AddEquation("Y = \\frac{\\Delta p_{вскр} S_{ЛСК_i}}{M_{ЛСК}\\,g} = \\frac{" +
                        F(r.DpVskr * 1000.0, "0") + " \\cdot " + F(r.SLskElement, "0.###") + "}{" +
                        F(r.MLskCalculated, "0.#") + " \\cdot 9{,}81} = " + F(r.Y, "0.##") +
                        "; \\quad K_{с.м} = 1 - \\frac{1}{Y} = " + F(r.Ksm, "0.###") + ".");
                    _latex.AddParagraph("Коэффициент вскрытия ЛСК (формула (28), для смещаемых ЛСК " +
                        "$K_{з.п} = 1$):");
                    _latex.AddEquation("K_{вскр}^{ЛСК} = \\frac{S_{откр.тр} (a_{ЛСК} + b_{ЛСК})\\, \\Delta p_{вскр} " +
                        "K_{с.м} K_{з.п}}{K_{п.в}\\,\\alpha^3 U_{н.р}^3 \\sqrt{\\rho_0}\\,M_{ЛСК}} = \\frac{" +
                        F(r.Sotkr, "0.##") + " \\cdot (" + F(input.Apr, "0.###") + " + " + F(input.Bpr, "0.###") +
                        ") \\cdot " + F(r.DpVskr, "0.##") + " \\cdot " + F(r.Ksm, "0.###") + " \\cdot 1}{" +
                        F(r.Kpv, "0.####") + " \\cdot " + F(r.Alpha, "0.##") + "^3 \\cdot " + F(r.Unr, "0.###") +
                        "^3 \\cdot \\sqrt{" + F(r.Ro0, "0.###") + "} \\cdot " + F(r.MLskCalculated, "0.#") + "} = " +
                        F(r.KvskrRaw, "0.###") + (r.KvskrRaw > 1.0
                            ? " > 1 \\Rightarrow K_{вскр}^{ЛСК} = 1." : "."));
                    break;
            }
        }

        /// <summary>
        /// An undefined hinge value yields an empty string, leaving a gap in the rotary panel
        /// description.
        /// </summary>
        private static string HingeName(LskHinge hinge)
        {
            switch (hinge)
            {
                case LskHinge.Vertical: return "вертикальный";
                case LskHinge.HorizontalBottom: return "горизонтальный нижний";
                case LskHinge.HorizontalTop: return "горизонтальный верхний";
                default: return "";
            }
        }

        /// <summary>
        /// Each warning from LskResult becomes its own bold-prefixed paragraph, escaped through
        /// ToLatexValidString.
        /// </summary>
        private void WriteWarnings(LskResult r)
        {
            foreach (string warning in r.Warnings)
                _latex.AddParagraph("\\textbf{Внимание:} " + warning.ToLatexValidString());
        }

        #endregion Расчет
    }
}
