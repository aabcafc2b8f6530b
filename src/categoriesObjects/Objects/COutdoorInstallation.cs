/*
 * Serves as the abstract base for an outdoor installation: it registers the editable, hidden and
 * report-only properties, keeps an automatic or user-chosen category and PUE class, and builds
 * LaTeX report text. Derived classes supply the substance lookup, the Ef calculation and the
 * category and class updates. Calc_QBurning reads _Ffire, which this class never assigns, writes
 * the intermediate q-fields and appends the heat-flux derivation to _latexCategory. Both LaTeX
 * builders only grow until Reset clears them. Enabling, parent changes, child changes and property
 * edits trigger visibility refreshes and bus messages.
 */
using System.Collections.Generic;
using LaTeX;
using telrara.Objects;
using categories.BaseClasses.Properties;
using categories.Properties;
using categories.BaseClasses;
using System.Text;
using telrara.Buses;
using System;
using System.Linq;
using telrara.Model;
using NLog;

namespace categories.Objects
{

    /// <summary>
    /// Класс, описывающий наружную установку.
    /// </summary>
    abstract class COutdoorInstallation : CObject, IOutdoorInstallation, IObjectWithSubstance, IObjectWithClassPUE, IReportingObject, IDeactivatableObject, IOrderedObject
    {

        /// <summary>
        /// Bound by field name to the Description and IsEnabled properties registered in
        /// initialize.
        /// </summary>
        protected string _Description = "";
        protected bool _IsEnabled = true;

        /// <summary>
        /// The category buffer receives the heat-flux derivation and chart figures; the class
        /// buffer is only cleared in Reset and read here. LatexCode joins them with the category
        /// part first.
        /// </summary>
        protected System.Text.StringBuilder _latexCategory = new System.Text.StringBuilder();
        protected System.Text.StringBuilder _latexClassPUE = new System.Text.StringBuilder();


        /// <summary>
        /// Bound to the "SubstanceName" property; Calc_QBurning dereferences it (psi) in its d &lt;
        /// 60 branch, so it must be non-null whenever that branch runs.
        /// </summary>
        protected IBurnableSubstance _Substance;

        // Признак того, вещество используется как топливо или окислитель
        protected bool _IsUsedAsFuel;

        // Расчётная температура воздуха для параметров А и Б
        protected double _Tatm = ParameterBus.getParameter<IModel>("Model")?.getFirstObject<CProjectSettings>()?.AtmosphereTemperature ?? 61;

        // Параметр "Масса", кг
        protected double _m = 500;

        // Метод определения среднеповерхностной плотности потока излуения пламени установки
        protected KeyValuePair<string, int> _CalcEfMethod;

        // Среднеповерхностная плотность потока излучения пламени
        protected double _Ef;

        // Площадь пожара (пролива)
        protected double _Ffire;

        // Имена свойств, которые наследники убирают или перестраивают
        protected const string _propName_SubstanceName = "SubstanceName", _propName_CategoryByUser = "CategoryByUser", _propName_Ef = "Ef",
            _propName_CalcEfMethod = "CalcEfMethod", _propName_Tatm = "Tatm", _propName_IsUsedAsFuel = "IsUsedAsFuel";

        // Промежуточные величины расчёта интенсивности теплового излучения
        protected double _qDf;
        /// <summary>
        /// Air density from Tatm, 29 / (22.413·(1 + 0.00367·t)); at t = 20 this gives 29 / 24.06 ≈
        /// 1.205.
        /// </summary>
        protected double _qRoatm;
        /// <summary>
        /// Flame height by formula B.26, with the storage height added for solid installations
        /// whose StorageHeight is positive.
        /// </summary>
        protected double _qHf;
        /// <summary>
        /// Relative flame height h = 2H/d.
        /// </summary>
        protected double _qh;
        /// <summary>
        /// S = 60/d, that is 2r/d with r = 30 m; S stays above 1 only while d &lt; 60, which keeps
        /// sqrt(S² − 1) and (S − 1)/(S + 1) valid.
        /// </summary>
        protected double _qS;
        /// <summary>
        /// B = (1 + S²)/(2S); it exceeds 1 whenever S &gt; 1, so sqrt(B² − 1) in F_H is real.
        /// </summary>
        protected double _qB;
        /// <summary>
        /// A = (h² + S² + 1)/(2S); with S &gt; 1 it also exceeds 1, keeping sqrt(A² − 1) real.
        /// </summary>
        protected double _qA;
        protected double _qFv;
        protected double _qFh;
        protected double _qFq;
        /// <summary>
        /// Atmospheric transmittance exp(−0.0007·(30 − 0.5d)), using the same 30 m distance as S.
        /// </summary>
        protected double _qTau;
        /// <summary>
        /// Result: fixed at 200 in the large-fire branch, otherwise Ef·Fq·τ.
        /// </summary>
        protected double _QBurning;


        /// <summary>
        /// Calc_Ef is called from Calc_QBurning after the geometry is computed and must leave _Ef
        /// set, because the result is multiplied by it straight after.
        /// </summary>
        public abstract bool TrySelectSubstanceFromExisting();
        public abstract void Calc_Ef();
        public abstract void UpdateCategory();
        public abstract void UpdateClassPUE();


        /// <summary>
        /// Категория наружной установки.
        /// </summary>
        protected TOutdoorCategory _Category;

        /// <summary>
        /// Категория наружной установки в текстовом виде.
        /// </summary>
        protected string _CategoryToString;

        /// <summary>
        /// Класс наружной установки.
        /// </summary>
        protected string _ClassPUEToString;

        /// <summary>
        /// Registers every property in a fixed order, then calls Reset last, because the Category
        /// setter inside Reset looks up the "SubstanceName" property, which must already exist.
        /// </summary>
        public override void initialize()
        {
            // Base registration runs first, so the properties added here follow the base ones.
            base.initialize();

            //
            // ПАРАМЕТРЫ
            //

            // Параметр "Включено"
            CBoolProperty pIsEnabled = new CBoolProperty("IsEnabled", this, nameof(_IsEnabled));
            // Hidden from the editor but still marked as affecting the result, so toggling enable
            // counts as a result change.
            pIsEnabled.IsVisible = false;
            pIsEnabled.isAffectsTheResult = true;
            addProperty(pIsEnabled);

            // Each visible editable property takes ++iOrder·10, giving Description 10,
            // SubstanceName 20, IsUsedAsFuel 30, CategoryByUser 40, Tatm 50, CalcEfMethod 60, Ef
            // 70 and m 80.
            int iOrder = 0;

            // Параметр "Description : Описание объекта"
            CTextProperty pDescription = new CTextProperty("Description", this, nameof(_Description));
            pDescription.DisplayName = Resources.Description;
            pDescription.Category = "00_Identification";
            pDescription.Order = ++iOrder * 10;
            pDescription.WidthEditField = 200;
            addProperty(pDescription);

            // Параметр "Вещество/Материал"
            CDBFlammableSubstancesProperty pSubstance = new CDBFlammableSubstancesProperty("SubstanceName", this, nameof(_Substance));
            pSubstance.DisplayName = Resources.FireLoading;
            pSubstance.Category = "00_Identification";
            pSubstance.Order = ++iOrder * 10;
            pSubstance.MinWidthEditField = 200;
            pSubstance.WidthEditField = 200;
            addProperty(pSubstance);

            // Параметр "Используется как топливо или окислитель"
            CBoolProperty pIsUsedAsFuel = new CBoolProperty("IsUsedAsFuel", this, nameof(_IsUsedAsFuel));
            pIsUsedAsFuel.DisplayName = Resources.IsUsedAsFuel;
            pIsUsedAsFuel.Category = "00_Identification";
            pIsUsedAsFuel.Order = ++iOrder * 10;
            pIsUsedAsFuel.isInReport = true;
            pIsUsedAsFuel.isAffectsTheResult = true;

            // Changing the fuel flag only refreshes visibility; nothing is recalculated here.
            pIsUsedAsFuel.OnChange = (object c) => UpdatePropertiesCondition();
            addProperty(pIsUsedAsFuel);

            // Параметр, указывающий, вычисляется ли категория наружной установки, или категория устанавливается пользователем
            CComboBoxProperty pCategoryByUser = new CComboBoxProperty("CategoryByUser", this, nameof(_CategoryByUser));
            pCategoryByUser.Category = "00_Identification";
            pCategoryByUser.DisplayName = Resources.SpecifyCategory;
            pCategoryByUser.Order = ++iOrder * 10;

            // Если пользователь нажмет кнопку "Определить", то категория наружной установки высчитывается программой
            pCategoryByUser.Items.Add("ДН", (int)TOutdoorCategory.ocD);
            // The Calculate item is stored as 0, the same value as the default of _CategoryByUser,
            // so a new object starts in automatic mode.
            pCategoryByUser.Items.Add("ГН", (int)TOutdoorCategory.ocG);
            pCategoryByUser.Items.Add(Resources.Calculate, 0);

            pCategoryByUser.WidthEditField = 200;
            pCategoryByUser.isAffectsTheResult = true;
            // Selecting an item copies it into Category and resets ClassPUE through
            // CategoryByUserUpdate.
            pCategoryByUser.OnChange = CategoryByUserUpdate;
            addProperty(pCategoryByUser);

            // Параметр "Расчетная температура воздуха (t)"
            CDoubleProperty pTatm = new CDoubleProperty("Tatm", this, nameof(_Tatm));
            pTatm.DisplayName = Resources.Tatm;
            pTatm.isInReport = true;
            pTatm.Category = "01_Calc";
            pTatm.Order = ++iOrder * 10;
            pTatm.Format = "0.#";
            pTatm.MeasureUnit = telrara.Properties.Resources.muDegree;
            // The editor accepts temperatures from −60 to 100.
            pTatm.MinValue = -60;
            pTatm.MaxValue = 100;
            pTatm.isAffectsTheResult = true;
            pTatm.OnChange = (object c) => UpdatePropertiesCondition();
            addProperty(pTatm);

            // Метод определения среднеповерхностной плотности потока излучения пламени установки
            CComboBoxProperty pCalcEfMethod = new CComboBoxProperty("CalcEfMethod", this, nameof(_CalcEfMethod));
            pCalcEfMethod.DisplayName = Resources.CalcEfMethodShort;
            pCalcEfMethod.ToolTip = Resources.CalcEfMethodToolTip;
            pCalcEfMethod.Category = "01_Calc";
            pCalcEfMethod.Order = ++iOrder * 10;
            pCalcEfMethod.isAffectsTheResult = true;
            // The method value is read through CalcEfMethod after the property system has stored
            // the new selection.
            pCalcEfMethod.OnChange = (object _) =>
            {
                // для метода с номером 4 плотность потока излучения пламени
                // сразу задается равной 40 кВт/м²
                if (CalcEfMethod.Value == 4)
                    _Ef = 40;

                UpdatePropertiesCondition();
            };

            addProperty(pCalcEfMethod);

            // Параметр "Среднеповерхностная плотность потока излучения пламени (Ef)"
            CDoubleProperty pEf = new CDoubleProperty("Ef", this, nameof(_Ef));
            // Ef reuses the method's display name and tooltip; only a lower bound of 0 is set.
            pEf.DisplayName = Resources.CalcEfMethodShort;
            pEf.ToolTip = Resources.CalcEfMethodToolTip;
            pEf.Category = "01_Calc";
            pEf.Order = ++iOrder * 10;
            pEf.isInReport = true;
            pEf.Format = "0.#";
            pEf.MeasureUnit = telrara.Properties.Resources.mukVattPerM2;
            pEf.MinValue = 0;
            pEf.isAffectsTheResult = true;

            addProperty(pEf);


            // Category and ClassPUE are kept as hidden int properties bound to the enum fields,
            // not shown in the editor.
            CIntProperty pCategory = new CIntProperty("Category", this, nameof(_Category));
            pCategory.IsVisible = false;
            addProperty(pCategory);


            CIntProperty pClassPUE = new CIntProperty("ClassPUE", this, nameof(_ClassPUE));
            pClassPUE.IsVisible = false;
            addProperty(pClassPUE);


            // Hidden ordering slot; it holds −1 until the Model setter assigns a position.
            CIntProperty pOrder = new CIntProperty("Order", this, nameof(_order));
            pOrder.Category = "Order";
            pOrder.DisplayName = "Order";
            pOrder.IsVisible = false;
            addProperty(pOrder);


            // Параметр "Масса"
            CDoubleProperty pm = new CDoubleProperty("m", this, nameof(_m));
            pm.DisplayName = Resources.Mass;
            pm.Order = ++iOrder * 10;
            pm.isInReport = true;
            // Mass is hidden from the editor but still printed in the report; its field defaults
            // to 500 kg.
            pm.IsVisible = false;
            pm.Format = "0.###";
            pm.MeasureUnit = telrara.Properties.Resources.muKg;
            pm.isAffectsTheResult = true;
            addProperty(pm);

            // Параметр Категория в текстовом виде
            CStringProperty pCategoryToString = new CStringProperty("CategoryToString", this, nameof(_CategoryToString));
            pCategoryToString.DisplayName = Resources.Category;
            pCategoryToString.WidthEditField = 200;
            pCategoryToString.IsReadOnly = true;
            pCategoryToString.Category = "20_Result";
            pCategoryToString.isInReport = true;
            addProperty(pCategoryToString);

            // Seeds the display text from the current enum; Reset below may overwrite it when in
            // automatic mode.
            _CategoryToString = Category.ToLocalizedString();


            // Параметр Класс класс наружной установки в текстовом виде
            CStringProperty pClassPUEToString = new CStringProperty("ClassPUEToString", this, nameof(_ClassPUEToString));
            pClassPUEToString.DisplayName = Resources.ClassPUE;
            pClassPUEToString.WidthEditField = 200;
            pClassPUEToString.IsReadOnly = true;
            pClassPUEToString.Category = "20_Result";
            pClassPUEToString.isInReport = true;
            addProperty(pClassPUEToString);

            // Same seeding for the class text, read from the field directly rather than the
            // property.
            _ClassPUEToString = _ClassPUE.ToLocalizedString();


            // These result properties are bound by string literals rather than nameof, so renaming
            // a field breaks the binding without a compile error. Their names are the ones
            // Calc_QBurning passes to StrF and Str.
            CDoubleProperty pqDf = new CDoubleProperty("qDf", this, "_qDf");
            pqDf.isInReport = true;
            pqDf.Format = "0.#";
            pqDf.MeasureUnit = telrara.Properties.Resources.muMeter;
            pqDf.IsVisible = false;
            addProperty(pqDf);

            CDoubleProperty pqRoatm = new CDoubleProperty("qRoatm", this, "_qRoatm");
            pqRoatm.isInReport = true;
            pqRoatm.Format = "0.##";
            pqRoatm.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
            pqRoatm.IsVisible = false;
            addProperty(pqRoatm);

            CDoubleProperty pqHf = new CDoubleProperty("qHf", this, "_qHf");
            pqHf.isInReport = true;
            pqHf.Format = "0.#";
            pqHf.MeasureUnit = telrara.Properties.Resources.muMeter;
            pqHf.IsVisible = false;
            addProperty(pqHf);

            CDoubleProperty pqh = new CDoubleProperty("qh", this, "_qh");
            pqh.isInReport = true;
            pqh.Format = "0.###";
            pqh.IsVisible = false;
            addProperty(pqh);

            CDoubleProperty pqS = new CDoubleProperty("qS", this, "_qS");
            pqS.isInReport = true;
            pqS.Format = "0.###";
            pqS.IsVisible = false;
            addProperty(pqS);

            CDoubleProperty pqB = new CDoubleProperty("qB", this, "_qB");
            pqB.isInReport = true;
            pqB.Format = "0.###";
            pqB.IsVisible = false;
            addProperty(pqB);

            CDoubleProperty pqA = new CDoubleProperty("qA", this, "_qA");
            pqA.isInReport = true;
            pqA.Format = "0.###";
            pqA.IsVisible = false;
            addProperty(pqA);

            CDoubleProperty pqFv = new CDoubleProperty("qFv", this, "_qFv");
            pqFv.isInReport = true;
            pqFv.Format = "0.####";
            pqFv.IsVisible = false;
            addProperty(pqFv);

            CDoubleProperty pqFh = new CDoubleProperty("qFh", this, "_qFh");
            pqFh.isInReport = true;
            pqFh.Format = "0.####";
            pqFh.IsVisible = false;
            addProperty(pqFh);

            CDoubleProperty pqFq = new CDoubleProperty("qFq", this, "_qFq");
            pqFq.isInReport = true;
            pqFq.Format = "0.####";
            pqFq.IsVisible = false;
            addProperty(pqFq);

            CDoubleProperty pqTau = new CDoubleProperty("qTau", this, "_qTau");
            pqTau.isInReport = true;
            pqTau.Format = "0.##";
            pqTau.IsVisible = false;
            addProperty(pqTau);

            CDoubleProperty pQBurning = new CDoubleProperty("QBurning", this, "_QBurning");
            pQBurning.isInReport = true;
            pQBurning.Format = "0.#";
            pQBurning.MeasureUnit = telrara.Properties.Resources.mukVattPerM2;
            pQBurning.IsVisible = false;
            addProperty(pQBurning);


            // Clears results and LaTeX and, in automatic mode, sets category and class back to
            // unknown.
            Reset();
        }


        public override IObject castToParent(IObject obj)
        {
            // Always returns null, whatever object is passed.
            return null;
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                // Goes through the property system rather than writing the field directly.
                this.setPropertyValue("Description", value);
            }
        }

        /// <summary>
        /// Доступность объекта.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Writes the field directly, bypassing setPropertyValue, and then propagates the
                // value downward.
                _IsEnabled = value;

                // Each child's notifications are switched off while its flag changes, then
                // restored to the child's previous setting, so children raise no messages of their
                // own here.
                foreach (var childObject in getChildsCast<IDeactivatableObject>())
                {
                    var ocvalue = childObject.IsChangeNotificationEnabled;
                    childObject.IsChangeNotificationEnabled = false;
                    childObject.IsEnabled = value;
                    childObject.IsChangeNotificationEnabled = ocvalue;
                }

                // A single message about this object's IsEnabled property is sent, and only when
                // this object's notifications are on.
                if (IsChangeNotificationEnabled)
                    MessageBus.sendMessage(12, getProperty(nameof(IsEnabled)));
            }
        }

        public void CheckDeactivatedAfterSetParent()
        {
            // A disabled parent forces this object disabled; an enabled parent never re-enables
            // it.
            if (_parent is IDeactivatableObject parent 
                && !parent.IsEnabled)
                _IsEnabled = false;
        }

        public override void afterSetParent()
        {
            base.afterSetParent();
            // Runs after the base handling so the parent link is already in place when it is
            // checked.
            CheckDeactivatedAfterSetParent();
        }


        public string LatexCode
        {
            get
            {

                // Category derivation first, then class text.
                return LatexCode_Category + LatexCode_ClassPUE;
            }
        }

        public string LatexCode_Category
        {
            get => _latexCategory.ToString();
        }

        public string LatexCode_ClassPUE
        {
            get => _latexClassPUE.ToString();
        }


        #region ИС

        /// <summary>
        /// Горючее вещество.
        /// </summary>
        public IBurnableSubstance Substance
        {
            get
            {
                return _Substance;
            }
            set
            {
                // Assigning the same reference returns early, with no property write or visibility
                // refresh.
                if (_Substance == value)
                    return;

                setPropertyValue("SubstanceName", value);

                // Refreshes visibility of this object and its children after the new substance is
                // stored.
                UpdatePropertiesCondition(true);
            }
        }

        public override void beforeRemove(List<IObject> removingObjects)
        {
            // Notifications are switched off before the substance is cleared, so clearing it
            // during removal raises no change messages; they are not switched back on here.
            IsChangeNotificationEnabled = false;

            Substance = null;

            base.beforeRemove(removingObjects);
        }

        /// <summary>
        /// Признак того, вещество используется как топливо или окислитель
        /// </summary>
        public bool IsUsedAsFuel
        {
            // Read-only here; the value changes only through the IsUsedAsFuel property registered
            // in initialize.
            get { return _IsUsedAsFuel; }
        }

        /// <summary>
        /// Расчетная температура воздуха (t)
        /// </summary>
        public double Tatm
        {
            get => _Tatm;
            // Routed through the property system so the Tatm OnChange handler and result tracking
            // apply.
            set => this.setPropertyValue("Tatm", value);
        }

        /// <summary>
        /// Масса
        /// </summary>
        public virtual double m
        {
            get => _m;
            // Virtual so derived installations can replace the mass source; the base setter goes
            // through the "m" property.
            set => this.setPropertyValue("m", value);
        }

        /// <summary>
        /// Метод определения среднеповерхностной плотности потока излучения пламени установки
        /// </summary>
        public KeyValuePair<string, int> CalcEfMethod
        {
            get => _CalcEfMethod;
            set => this.setPropertyValue("CalcEfMethod", value);
        }


        #endregion

        #region ОП/ИС

        /// <summary>
        /// Категория наружной установки.
        /// </summary>
        public TOutdoorCategory Category
        {
            get
            {
                return _Category;
            }
            set
            {
                // The display text is refreshed on every assignment, including assignments of an
                // unchanged value.
                _Category = value;
                _CategoryToString = Category.ToLocalizedString();

                // SubstanceName is hidden only when the user has fixed the category to ДН.
                var p = getProperty("SubstanceName");
                if (p != null)
                    p.IsVisible = CategoryByUser != TOutdoorCategory.ocD;
            }
        }

        /// <summary>
        /// Matches every property whose category contains "Calc", i.e. "01_Calc": Tatm,
        /// CalcEfMethod and Ef. They are shown only in automatic mode (ocUnknown).
        /// </summary>
        protected void HidePropertiesIfUserDefinedCategory()
        {
            // Параметры "Метод определения среднеповерхностной плотности потока излучения пламени установки", "Среднеповерхностная плотность потока излучения пламени (Ef)",
            // "Расчетная температура воздуха (t)"
            foreach (var p in getProperties().Where(p => p.Category.Contains("Calc")))
                p.IsVisible = (CategoryByUser == TOutdoorCategory.ocUnknown);
        }

        /// <summary>
        /// SubstanceName is hidden for a user-fixed ДН, and IsUsedAsFuel is shown only in automatic
        /// mode; the base then applies its own rules and, when asked, recurses into children.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            var p = getProperty("SubstanceName");
            if (p != null)
                p.IsVisible = CategoryByUser != TOutdoorCategory.ocD;

            p = getProperty(nameof(IsUsedAsFuel));
            if (p != null)
                p.IsVisible = CategoryByUser == TOutdoorCategory.ocUnknown;

            base.UpdatePropertiesCondition(bWithChilds);

        }

        /// <summary>
        /// Расчет интенсивности теплового излучения
        /// </summary>
        protected virtual void Calc_QBurning()
        {
            // l is the shared category buffer, not a copy; text is appended to whatever is already
            // there.
            var l = _latexCategory;
            l.AddParagraph("\\textbf{Расчёт интенсивности теплового излучения при пожаре}");

            // диаметр пожара - обратный рассчет диаметра круга по площади
            _qDf = Math.Sqrt(4 * _Ffire / Math.PI);

            // At d ≥ 60, S = 60/d ≤ 1 and the view-factor formulas have no real value, so a fixed
            // result is used. Since d = sqrt(4F/π), this branch starts at F = 900π ≈ 2827 m².
            if (_qDf >= 60)
            {
                // формула В.25

                l.AddParagraph("Эффективный диаметр пожара (пролива) $d$ определяется по формуле (В.25):");
                l.AddEquation(@"d = \sqrt{4F / \pi} = " + this.StrF("qDf") + @",");
                l.AddParagraph("где: $F = " + this.StrF("Ffire") + "$ -- площадь пожара (пролива).");
                l.AddParagraph(@"Так как эффективный диаметр пожара (пролива) превышает 60~м, облучаемый объект на~расстоянии 30~м от~наружной установки находится внутри очага пожара и подвергается непосредственному воздействию пламени. В~связи с~этим, интенсивность теплового излучения принимается заведомо превышающей величину 4~кВт/м².");

                // Fixed value far above the 4 kW/m² mentioned in the report text; no other q-field
                // is updated in this branch.
                _QBurning = 200;
            }
            else
            {
                // Depends on Tatm, so a temperature change alters density, flame height and
                // everything derived from it.
                _qRoatm = 29 / (22.413 * (1 + 0.00367 * Tatm));

                // высота пламени - формула В.26
                _qHf = 42 * _qDf * Math.Pow(Substance.psi / _qRoatm / Math.Sqrt(9.81 * _qDf), 0.61);

                // с учетом высоты складирования - формула В.26
                COutdoorInstallationSolid installation = this as COutdoorInstallationSolid;
                // The storage height is added only for solid installations with a positive height;
                // the LaTeX below checks the same condition so the report formula matches the
                // number.
                if (installation != null
                    && installation.StorageHeight > 0)
                    _qHf += installation.StorageHeight;

                // Example: F = 100 m² gives d = sqrt(400/π) ≈ 11.28, S ≈ 5.32, B ≈ 2.75 and τ =
                // exp(−0.0007·24.36) ≈ 0.983.
                _qh = 2 * _qHf / _qDf;
                _qS = 60 / _qDf; // дистанция (расстояние) до облучаемого объекта
                _qB = (1 + _qS * _qS) / (2 * _qS);
                _qA = (_qh * _qh + _qS * _qS + 1) / (2 * _qS);
                // фактор облученности для вертикальной площадки - формула В.28
                _qFv = 1 / Math.PI * (Math.Atan(_qh / Math.Sqrt(_qS * _qS - 1)) / _qS - _qh / _qS * (Math.Atan(Math.Sqrt((_qS - 1) / (_qS + 1))) - _qA / Math.Sqrt(_qA * _qA - 1) * Math.Atan(Math.Sqrt((_qA + 1) * (_qS - 1) / (_qA - 1) / (_qS + 1)))));
                // фактор облученности для горизонтальной площадки - формула В.29
                _qFh = 1 / Math.PI * ((_qB - 1 / _qS) / Math.Sqrt(_qB * _qB - 1) * Math.Atan(Math.Sqrt((_qB + 1) * (_qS - 1) / (_qB - 1) / (_qS + 1))) - (_qA - 1 / _qS) / Math.Sqrt(_qA * _qA - 1) * Math.Atan(Math.Sqrt((_qA + 1) * (_qS - 1) / (_qA - 1) / (_qS + 1))));

                // фактор облученности - В.27
                _qFq = Math.Sqrt(_qFv * _qFv + _qFh * _qFh);
                // коэффициент пропускания атмосферы - В.30
                _qTau = Math.Exp(-0.0007 * (30 - 0.5 * _qDf));

                // Must run after the geometry and before the product below, which uses whatever
                // _Ef it leaves.
                Calc_Ef();

                // интенсивность теплового излучения -  формула В.24
                _QBurning = _Ef * _qFq * _qTau;

                // The report states the final formula first and then derives its factors, the
                // reverse of the calculation order above.
                l.AddParagraph("Интенсивность теплового излучения $q$ при горении пролива жидкости или твёрдых материалов определяется по формуле (В.24):");
                l.AddEquation(@"q = E_f F_q \tau,");

                l.AddParagraph("где: $E_f = " + this.StrF("Ef") + "$ -- среднеповерхностная плотность теплового излучения пламени; $F_q$ -- угловой коэффициент облучённости; $\\tau$ -- коэффициент пропускания атмосферы.");

                l.AddParagraph(@"Угловой коэффициент облучённости $F_q$ определяется по формуле (В.27):");
                l.AddEquation(@"F_q = \sqrt{F_V^2 + F_H^2} = " + this.StrF("qFq") + @",");
                l.AddParagraph("где:");
                // Three-column legend table with relative widths 0.1, 0.7 and 0.2 for symbol,
                // description and value.
                using (CLatexTable t = l.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    t.AddRow(new string[] { "$F_V$~–", "фактор облучённости для вертикальной площадки", "$" + this.StrF("qFv") + "$" });
                    t.AddRow(new string[] { "$F_H$~–", "фактор облучённости для горизонтальной площадки", "$" + this.StrF("qFh") + "$" });
                }

                l.AddParagraph(@"Факторы облучённости $F_V$ и $F_H$ определяются по формулам (В.28), (В.29):");
                l.AddEquation(@"F_V = \frac{1}{\pi} \left[ \frac{1}{S} \arctan \left( \frac{h}{\sqrt{S^2-1}} \right) - \frac{h}{S} \left\{ \arctan \left( \sqrt{\frac{S-1}{S+1}} \right) - \frac{A}{\sqrt{A^2-1}} \arctan \left( \sqrt{\frac{(A+1)(S-1)}{(A-1)(S+1)}} \right) \right\} \right];");
                l.AddEquation(@"F_H = \frac{1}{\pi} \left[ \frac{B-1/S}{\sqrt{B^2-1}} \arctan \left( \sqrt{\frac{(B+1)(S-1)}{(B-1)(S+1)}} \right) - \frac{A-1/S}{\sqrt{A^2-1}} \arctan \left( \sqrt{\frac{(A+1)(S-1)}{(A-1)(S+1)}} \right) \right];");
                l.AddEquation(@"A = \frac{h^2+S^2+1}{2S} = " + this.Str("qA") + @";\ "
                            + @"B = \frac{1+S^2}{2S} = " + this.Str("qB") + @";\ "
                            + @"S = \frac{2r}{d} = " + this.Str("qS") + @";\ "
                            + @"h = \frac{2H}{d} = " + this.Str("qh") + @";");
                l.AddParagraph("где:");
                using (CLatexTable t = l.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    t.AddRow(new string[] { "$d$~–", "эффективный диаметр пожара (пролива)", "$" + this.StrF("qDf") + "$" });
                    t.AddRow(new string[] { "$H$~–", "высота пламени", "$" + this.StrF("qHf") + "$" });
                }

                l.AddParagraph("Эффективный диаметр пожара (пролива) $d$ определяется по формуле (В.25):");
                l.AddEquation(@"d = \sqrt{4F / \pi} = " + this.StrF("qDf") + @",");
                l.AddParagraph("где: $F = " + this.StrF("Ffire") + "$ -- площадь пожара (пролива).");

                // The storage-height branch repeats the condition used in the calculation, so the
                // printed formula matches the computed H.
                if (installation != null
                    && installation.StorageHeight > 0)
                {
                    l.AddParagraph("Высота пламени $H$ определяется по формуле (В.26) и с учетом высоты складирования составляет:");
                    l.AddEquation(@"H = H_{скл.} + 42d \left( \frac{M}{\rho_в \sqrt{gd}} \right)^{0{,}61} = " + this.StrF("qHf") + @",");
                }
                else
                {
                    l.AddParagraph("Высота пламени $H$ определяется по формуле (В.26):");
                    l.AddEquation(@"H = 42d \left( \frac{M}{\rho_в \sqrt{gd}} \right)^{0{,}61} = " + this.StrF("qHf") + @",");
                }
                l.AddParagraph("где:");
                using (CLatexTable t = l.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    if (installation != null
                        && installation.StorageHeight > 0)
                        t.AddRow(new string[] { "$H_{скл.}$~–", "высота складирования", "$" + installation.StrF("StorageHeight") + "$" });
                    // The burning rate value is formatted from the substance itself, not from this
                    // object.
                    t.AddRow(new string[] { "$M$~–", "удельная массовая скорость выгорания горючего вещества", "$" + Substance.StrF("psi") + "$" });
                    t.AddRow(new string[] { @"$\rho_в$~–", "плотность окружающего воздуха при расчётной температуре (~$" + this.StrF("Tatm") + @"$~)", "$" + this.StrF("qRoatm") + "$" });
                    t.AddRow(new string[] { "$g$~–", "ускорение свободного падения", @"$9{,}81$~" + Resources.muKgPerS2 });
                    t.AddRow(new string[] { "$d$~–", "эффективный диаметр пожара (пролива)", "$" + this.StrF("qDf") + "$" });
                }

                l.AddParagraph("Таким образом, интенсивность теплового излучения составит:");
                // The final line repeats the formula with the computed result.
                l.AddEquation(@"q = E_f F_q \tau = " + this.StrF("QBurning") + ".");
            }
        }
        #endregion

        #region КУ


        /// <summary>
        /// Категория наружной установки, установленная пользователем
        /// </summary>
        public TOutdoorCategory CategoryByUser
        {
            // Casts the stored int straight to the enum, so the Calculate item (0) reads back as
            // whatever enum member has value 0.
            get => (TOutdoorCategory)_CategoryByUser.Value;
        }

        /// <summary>
        /// Категория наружной установки, установленная пользователем
        /// </summary>
        protected KeyValuePair<string, int> _CategoryByUser = new KeyValuePair<string, int>(Resources.Calculate, 0);

        private void CategoryByUserUpdate(object obj)
        {
            // Copies the user's choice into Category; choosing Calculate sets Category from the
            // stored 0.
            Category = (TOutdoorCategory)(_CategoryByUser.Value);

            // Any change of the user choice discards the current class by setting it to cpNone.
            ClassPUE = TClassPUE.cpNone;

            UpdatePropertiesCondition();
        }

        protected override void afterAddChild(IObject c)
        {
            // Adding or removing a child refreshes visibility and sends a message about this
            // object.
            UpdatePropertiesCondition();
            MessageBus.sendMessage(12, this);
        }

        public override void afterRemoveChild()
        {
            UpdatePropertiesCondition();
            MessageBus.sendMessage(12, this);
        }
        #endregion

        #region О

        public void Reset()
        {
            // A user-fixed category survives Reset; only automatic mode clears category and class.
            if (CategoryByUser == TOutdoorCategory.ocUnknown)
            {
                Category = TOutdoorCategory.ocUnknown;
                ClassPUE = TClassPUE.cpUnknown;
            }

            // Both LaTeX buffers are cleared on every Reset, whatever the mode.
            _latexCategory.Clear();
            _latexClassPUE.Clear();

            // Every child chart is cleared, not only the enabled ones.
            getChildsCast<ICustomChart>().ForEach(delegate (ICustomChart chart) { chart.Clear(); });
        }


        public override IModel Model
        {
            get => base.Model;
            set
            {
                base.Model = value;

                // An order is assigned only once, while still −1. Example: if the model's
                // installations have orders 0, 3 and 5, this one gets 6.
                if (_order == -1 && _model != null)
                    Order = _model.getObjectsCast<IOutdoorInstallation>().Max(x => x.Order) + 1;
            }
        }


        #endregion

        #region ОО

        /// <summary>
        /// Порядок расчета для наружной установки.
        /// </summary>
        protected int _order = -1;

        public int Order
        {
            get => _order;
            // A plain field write; no property notification or refresh happens.
            set => _order = value;
        }

        /// <summary>
        /// Класс наружной установки.
        /// </summary>
        protected TClassPUE _ClassPUE;

        public TClassPUE ClassPUE
        {
            get
            {
                return _ClassPUE;
            }
            set
            {
                _ClassPUE = value;
                // The display text is kept in step with the enum on every assignment.
                _ClassPUEToString = _ClassPUE.ToLocalizedString();
            }
        }
        #endregion

        #region ОП
        /// <summary>
        /// Добавление графиков в отчет.
        /// </summary>
        protected void AddCustomChartsToReport()
        {
            // Charts are exported only when both the chart is enabled and ChartBus reports
            // availability.
            foreach (ICustomChart chart in getChildsCast<ICustomChart>().Where(c => c.IsEnabled && ChartBus.IsAvailable))
            {
                // Each chart is written to a new temporary PNG, which is then added as a figure to
                // the category LaTeX buffer.
                string p = TempFilesBus.GetTempFileName();
                chart.SaveToPng(p);

                _latexCategory.AddFigure(chart.Name.ToLatexValidString(), p);
            }
        }
        #endregion
    }
}
