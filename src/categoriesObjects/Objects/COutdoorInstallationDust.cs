/*
 * Models an outdoor installation that handles combustible dust. It computes the design dust mass,
 * reduces it by heat of combustion, and from that gets the blast overpressure at 30 m. It then
 * assigns the outdoor hazard category and the electrical zone class, and writes each step as
 * LaTeX. initialize registers every input and intermediate value as a named property.
 * UpdatePropertiesCondition shows or hides those properties according to the chosen options.
 * UpdateCategory runs Calc_m first, then derives the reduced mass, overpressure and category, and
 * both append to the shared _latexCategory builder. UpdateClassPUE and ImageName read the
 * resulting Category, so they reflect a computed category only after UpdateCategory has run.
 */
using telrara.Exceptions;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace categories.Objects
{
    /// <summary>
    /// Adds the dust-specific inputs and calculation to the outdoor installation base, whose
    /// Category, CategoryByUser, _m, _Ef, _Ffire and report builders it reads and writes.
    /// </summary>
    internal class COutdoorInstallationDust : COutdoorInstallation, ITechApparateDust
    {
        /// <summary>
        /// Defaults to the "not defined" switch-off method (item value 3). SwitchOffTime throws
        /// while this remains the choice and pipeline children exist.
        /// </summary>
        protected KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(categories.Properties.Resources.soNotDefined, 3);
        /// <summary>
        /// Seconds; the default 300 matches the value SwitchOffMethodUpdate sets for manual
        /// shut-off.
        /// </summary>
        protected double _SwitchOffTime = 300;
        private double _Mdust = 5;
        /// <summary>
        /// The default 300 is below the 350 threshold in Calc_m, so it yields Kp = 1.0.
        /// </summary>
        private double _Disp = 300;
        private double _MdustNearApp = 5;
        /// <summary>
        /// Share of combustible dust in the deposits, limited to 0..1 by its property. It
        /// multiplies MdustNearApp in Calc_m.
        /// </summary>
        private double _Kfire = 1.0;
        /// <summary>
        /// Hidden legacy flag. Its OnChange handler maps a true value onto the ByUser cloud-volume
        /// option.
        /// </summary>
        [Obsolete]
        private bool _VdustIsKnown;
        /// <summary>
        /// Item value 0 is TVdustOption.Unknown. In that case Calc_m applies no cloud-volume cap to
        /// the design mass.
        /// </summary>
        protected KeyValuePair<string, int> _VdustOption = new KeyValuePair<string, int>(telrara.Properties.Resources.NoValue, 0);
        /// <summary>
        /// Cone height in metres; OnConeHeightChanged turns it into _Vdust when the ByCone option
        /// is active.
        /// </summary>
        protected double _VdustConeHeight = 4;
        private double _Vdust = 500;
        /// <summary>
        /// Entered by the user by default. Calc_m overwrites it with 1 / V_air when RhoOption is
        /// ByDiagram and the cloud volume is known.
        /// </summary>
        protected double _ro = 0.25; // ro стехиометрическое
        protected KeyValuePair<string, int> _RhoOption = new KeyValuePair<string, int>(categories.Properties.Resources.ceManual, 0);
        /// <summary>
        /// This and the following fields are results filled in by Calc_m and UpdateCategory and
        /// quoted by name in the report text.
        /// </summary>
        private double _Mav;
        private double _Mvz;
        private double _qsum;
        private double _Kp;
        private double _m_;
        private double _dP;

        /// <summary>
        /// Switches the inherited Ef method to the solid-dust choice (item value 4) and sets the
        /// burning area to 20 before any property is registered.
        /// </summary>
        public COutdoorInstallationDust()
            : base()
        {
            _CalcEfMethod = new KeyValuePair<string, int>(Resources.ceSolid, 4);
            _Ffire = 20;
        }

        /// <summary>
        /// Calls the base first, then appends the dust properties after the inherited ones,
        /// re-purposes the inherited CalcEfMethod and Ef entries, and finishes by applying the
        /// visibility rules once.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Ordering starts after the inherited properties. With 12 already registered, Mdust
            // gets Order 130, the next one 140, and so on in steps of 10.
            int count = _properties.Count;

            // Масса горючей пыли, поступившей в результат аварии в окружающее пространство
            CDoubleProperty Mdust = new CDoubleProperty("Mdust", this, "_Mdust");
            Mdust.DisplayName = Resources.Mdust;
            Mdust.ToolTip = Resources.MdustLong;
            Mdust.Category = "01_Calc";
            Mdust.Order = ++count * 10;
            Mdust.isInReport = true;
            Mdust.Format = "0.###";
            Mdust.MeasureUnit = telrara.Properties.Resources.muKg;
            Mdust.MinValue = 0;
            Mdust.isAffectsTheResult = true;
            addProperty(Mdust);

            // Масса отложившейся вблизи аппарата пыли к моменту аварии
            CDoubleProperty MdustNearApp = new CDoubleProperty("MdustNearApp", this, "_MdustNearApp");
            MdustNearApp.DisplayName = Resources.MdustNearApp;
            MdustNearApp.ToolTip = Resources.MdustNearAppToolTip;
            MdustNearApp.Category = "01_Calc";
            MdustNearApp.Order = ++count * 10;
            MdustNearApp.isInReport = true;
            MdustNearApp.Format = "0.###";
            MdustNearApp.MeasureUnit = telrara.Properties.Resources.muKg;
            MdustNearApp.MinValue = 0;
            MdustNearApp.isAffectsTheResult = true;
            addProperty(MdustNearApp);

            // Аэродисперсия производственной пыли
            CDoubleProperty Disp = new CDoubleProperty("Disp", this, "_Disp");
            Disp.DisplayName = Resources.DustDispersion;
            Disp.Category = "01_Calc";
            Disp.Order = ++count * 10;
            Disp.Format = "0.#";
            Disp.MeasureUnit = telrara.Properties.Resources.mumkm;
            Disp.MinValue = 0;
            addProperty(Disp);

            // Доля горючей пыли в общей массе отложений пыли
            CDoubleProperty Kfire = new CDoubleProperty("Kfire", this, "_Kfire");
            Kfire.DisplayName = Resources.Kfire;
            Kfire.ToolTip = Resources.KfireLong;
            Kfire.Category = "01_Calc";
            Kfire.Order = ++count * 10;
            Kfire.isInReport = true;
            Kfire.Format = "0.##";
            Kfire.MinValue = 0;
            // Kfire is bounded to the fraction range 0..1.
            Kfire.MaxValue = 1;
            Kfire.isAffectsTheResult = true;
            addProperty(Kfire);

            // Объём облака
            CComboBoxProperty VdustOption = new CComboBoxProperty("VdustOption", this, "_VdustOption");
            VdustOption.DisplayName = "Объём облака";
            VdustOption.ToolTip = Resources.VdustIsKnownToolTip;
            VdustOption.Category = "02_Calc";
            VdustOption.Order = ++count * 10;
            VdustOption.isAffectsTheResult = true;
            VdustOption.Items.Add(telrara.Properties.Resources.NoValue, (int)TVdustOption.Unknown);
            VdustOption.Items.Add(Resources.ceManual, (int)TVdustOption.ByUser);
            VdustOption.Items.Add(Resources.ByConeVolume, (int)TVdustOption.ByCone);
            // When the user switches to ByCone, _Vdust is recomputed from the current height
            // before the refresh, so the read-only volume already shows the derived value.
            VdustOption.OnChange = (c) =>
            {
                if (this.VdustOption == TVdustOption.ByCone)
                    OnConeHeightChanged();
                UpdatePropertiesCondition(false);
            };
            addProperty(VdustOption);

            // Объём АВ известен 
            CBoolProperty VdustIsKnown = new CBoolProperty("VdustIsKnown", this, "_VdustIsKnown");
            VdustIsKnown.IsVisible = false;
            // Writes the option field directly whenever the legacy flag becomes true. A false
            // value leaves the current option unchanged.
            VdustIsKnown.OnChange = (c) =>
            {
                if (_VdustIsKnown)
                {
#pragma warning disable CS0612 // Тип или член устарел
                    _VdustOption = new KeyValuePair<string, int>(Resources.ceManual, (int)TVdustOption.ByUser);
#pragma warning restore CS0612 // Тип или член устарел
                }
            };
            addProperty(VdustIsKnown);

            CDoubleProperty VdustConeHeight = new CDoubleProperty("VdustConeHeight", this, "_VdustConeHeight");
            VdustConeHeight.DisplayName = "Высота конуса";
            VdustConeHeight.Category = "02_Calc";
            VdustConeHeight.Order = ++count * 10;
            VdustConeHeight.isInReport = true;
            VdustConeHeight.Format = "0.#";
            VdustConeHeight.MeasureUnit = telrara.Properties.Resources.muMeter;
            // The minimum of 0.1 m keeps the cone volume positive: 1.05 · 0.1³ = 0.00105 m³.
            VdustConeHeight.MinValue = 0.1;
            VdustConeHeight.isAffectsTheResult = true;
            // Each height edit recomputes _Vdust, even when the option is not ByCone. In that case
            // the value is overwritten only if the user enters a volume.
            VdustConeHeight.OnChange = (c) =>
            {
                OnConeHeightChanged();
            };
            addProperty(VdustConeHeight);

            // Объём пылевоздушного облака
            CDoubleProperty Vdust = new CDoubleProperty("Vdust", this, "_Vdust");
            Vdust.DisplayName = Resources.Vdust;
            Vdust.ToolTip = Resources.VdustToolTip;
            Vdust.Category = "02_Calc";
            Vdust.Order = ++count * 10;
            Vdust.isInReport = true;
            Vdust.Format = "0.#";
            Vdust.MeasureUnit = telrara.Properties.Resources.muM3;
            Vdust.MinValue = 0;
            Vdust.isAffectsTheResult = true;
            addProperty(Vdust);

            // Источник величины стехиометрической концентрации горючей пыли в аэровзвеси.
            CComboBoxProperty RhoOption = new CComboBoxProperty("RhoOption", this, "_RhoOption");
            RhoOption.DisplayName = Resources.DustRo;
            RhoOption.ToolTip = Resources.DustRoToolTip;
            RhoOption.Category = "02_Calc";
            RhoOption.Order = ++count * 10;
            RhoOption.isAffectsTheResult = true;
            RhoOption.Items.Add(Resources.ceManual, (int)TRhoOption.ByUser);
            RhoOption.Items.Add(Resources.Calculate, (int)TRhoOption.ByDiagram);
            RhoOption.OnChange = (c) =>
            {
                UpdatePropertiesCondition(false);
            };
            addProperty(RhoOption);

            // Стехиометрическая концентрация горючей пыли в аэровзвеси
            CDoubleProperty ro = new CDoubleProperty("ro", this, "_ro");
            ro.DisplayName = Resources.DustRo;
            ro.ToolTip = Resources.DustRoToolTip;
            ro.Category = "02_Calc";
            ro.Order = ++count * 10;
            ro.isInReport = true;
            ro.Format = "0.###";
            ro.MeasureUnit = telrara.Properties.Resources.muKgPerM3;
            // Bounds of 0.001..1 kg/m³ keep the later division ro · Vdust / 0.1 in a finite,
            // positive range.
            ro.MinValue = 0.001;
            ro.MaxValue = 1;
            ro.isAffectsTheResult = true;
            addProperty(ro);

            // Выбор способа расчёта времени отключения
            CComboBoxProperty SwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, "_SwitchOffMethod");
            SwitchOffMethod.DisplayName = Resources.SwitchOffMethod;
            SwitchOffMethod.Items.Add(Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
            SwitchOffMethod.Items.Add(Resources.soManual, (int)TSwitchOffMethod.soManual);
            SwitchOffMethod.Items.Add(Resources.soAutomatic120, (int)TSwitchOffMethod.soAutomatic120);
            SwitchOffMethod.Items.Add(Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX);
            SwitchOffMethod.Category = "02_Calc";
            SwitchOffMethod.Order = ++count * 10;
            SwitchOffMethod.isAffectsTheResult = true;
            // Choosing a method sets the matching time through SwitchOffMethodUpdate.
            SwitchOffMethod.OnChange = SwitchOffMethodUpdate;
            addProperty(SwitchOffMethod);

            // Время отключения трубопровода
            CDoubleProperty SwitchOffTime = new CDoubleProperty("SwitchOffTime", this, "_SwitchOffTime");
            SwitchOffTime.DisplayName = Resources.SwitchOffTime;
            // Starts read-only; UpdatePropertiesCondition makes it editable only for the
            // soAutomaticX method.
            SwitchOffTime.IsReadOnly = true;
            SwitchOffTime.Category = "02_Calc";
            SwitchOffTime.Order = ++count * 10;
            SwitchOffTime.isInReport = true;
            SwitchOffTime.Format = "0.###";
            SwitchOffTime.MeasureUnit = telrara.Properties.Resources.muSeconds;
            SwitchOffTime.MinValue = 0;
            SwitchOffTime.isAffectsTheResult = true;
            addProperty(SwitchOffTime);

            CDoubleProperty Ffire = new CDoubleProperty("Ffire", this, "_Ffire");
            Ffire.DisplayName = Resources.DustFfire;
            Ffire.Category = "02_Calc";
            Ffire.Order = ++count * 10;
            Ffire.isInReport = true;
            Ffire.Format = "0.#";
            Ffire.MeasureUnit = telrara.Properties.Resources.muM2;
            Ffire.MinValue = 1;
            Ffire.isAffectsTheResult = true;
            addProperty(Ffire);

            // CalcEfMethod
            CComboBoxProperty CalcEfMethod = getProperty("CalcEfMethod") as CComboBoxProperty;
            // The combo is narrowed to two methods, solid dust and manual, and placed next to
            // Ffire in the same category.
            if (CalcEfMethod != null)
            {
                CalcEfMethod.Category = Ffire.Category;
                CalcEfMethod.Order = Ffire.Order + 1;

                CalcEfMethod.Items.Clear();
                CalcEfMethod.Items.Add(Resources.ceSolid, (int)TCalcEfMethod.ceSolid);
                CalcEfMethod.Items.Add(Resources.ceManual, (int)TCalcEfMethod.ceManual);
            }

            // Ef
            IProperty Ef = getProperty("Ef");
            if (Ef != null)
            {
                Ef.Category = Ffire.Category;
                Ef.Order = Ffire.Order + 1;
            }
            // Resets Ef to 40 after setup, the same value Calc_Ef assigns for the solid-dust
            // method.
            _Ef = 40;

            // The six hidden properties below are registered only so the report strings can format
            // these intermediate results by name. Their string names must stay in step with the
            // fields declared above.
            CDoubleProperty Mav = new CDoubleProperty("Mav", this, "_Mav");
            Mav.isInReport = true;
            Mav.Format = "0.###";
            Mav.MeasureUnit = telrara.Properties.Resources.muKg;
            Mav.IsVisible = false;
            addProperty(Mav);

            CDoubleProperty Mvz = new CDoubleProperty("Mvz", this, "_Mvz");
            Mvz.isInReport = true;
            Mvz.Format = "0.###";
            Mvz.MeasureUnit = telrara.Properties.Resources.muKg;
            Mvz.IsVisible = false;
            addProperty(Mvz);

            CDoubleProperty qsum = new CDoubleProperty("qsum", this, "_qsum");
            qsum.isInReport = true;
            qsum.Format = "0.####";
            qsum.MeasureUnit = telrara.Properties.Resources.muKgPerS;
            qsum.IsVisible = false;
            addProperty(qsum);

            CDoubleProperty Kp = new CDoubleProperty("Kp", this, "_Kp");
            Kp.isInReport = true;
            Kp.Format = "0.##";
            Kp.IsVisible = false;
            addProperty(Kp);

            CDoubleProperty m_ = new CDoubleProperty("m_", this, "_m_");
            m_.isInReport = true;
            m_.IsVisible = false;
            m_.Format = "0.###";
            m_.MeasureUnit = telrara.Properties.Resources.muKg;
            addProperty(m_);

            CDoubleProperty dP = new CDoubleProperty("dP", this, "_dP");
            dP.isInReport = true;
            dP.Format = "0.##";
            dP.MeasureUnit = telrara.Properties.Resources.mukPa;
            dP.IsVisible = false;
            addProperty(dP);

            // Applies the visibility and read-only rules once so the grid starts in a state
            // consistent with the default options.
            UpdatePropertiesCondition(false);
        }

        #region ICloneable

        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationDust;
        }

        #endregion

        #region SwitchOffMethod

        public KeyValuePair<string, int> SwitchOffMethod
        {
            get
            {
                return _SwitchOffMethod;
            }
            set
            {
                setPropertyValue("SwitchOffMethod", value);
            }
        }

        /// <summary>
        /// Maps the chosen method to a switch-off time in seconds and then refreshes which fields
        /// are visible and editable. soNotDefined leaves the stored time as it is.
        /// </summary>
        protected void SwitchOffMethodUpdate(object obj)
        {
            var SwitchOffTime = getProperty("SwitchOffTime");
            var SwitchOffMethod = (TSwitchOffMethod)((CComboBoxProperty)obj).getValue().Value;

            // With soAutomaticX, 3 is only a starting value. The refresh below makes the time
            // editable for this method alone.
            if (SwitchOffMethod == TSwitchOffMethod.soManual)
                SwitchOffTime.setValue(300); // Ручное отключение принимается 5 минут, т.е. 300 секунд;
            else if (SwitchOffMethod == TSwitchOffMethod.soAutomatic120)
                SwitchOffTime.setValue(120); // В случае использования систем автоматического отключения принимается их быстродействие не более 2 мин, т.е. 120 секунд.
            else if (SwitchOffMethod == TSwitchOffMethod.soAutomaticX)
                SwitchOffTime.setValue(3);

            UpdatePropertiesCondition();
        }

        #endregion

        #region SwitchOffTime

        /// <summary>
        /// The getter throws PropertyIsNotDefinedException when any IInPipeline child exists,
        /// enabled or not, and no method has been chosen. Calc_m reads it through this getter, so
        /// the exception reaches UpdateCategory.
        /// </summary>
        public double SwitchOffTime
        {
            get
            {
                var thisChilds = getChildsCast<IInPipeline>();
                if (thisChilds.Any())
                    if (SwitchOffMethod.Value == (int)TSwitchOffMethod.soNotDefined)
                        throw new PropertyIsNotDefinedException(getProperty("SwitchOffMethod"));

                return _SwitchOffTime; 
            }
            set
            {
                setPropertyValue("SwitchOffTime", value);
            }
        }
        #endregion

        #region SubstanceSelecting

        /// <summary>
        /// Picks the dust whose SubstanceName sorts first among the dusts held by the model's first
        /// substance manager. It returns false and keeps the current substance when there are none.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            var dust = _model.getFirstObject<ISubstanceManager>().getChildsCast<IDust>()
                .OrderBy(x => x.SubstanceName)
                .FirstOrDefault();

            if (dust != null)
            {
                Substance = dust;
                return true;
            }
            return false;
        }
        #endregion

        #region Mdust

        /// <summary>
        /// Масса горючей пыли, поступившей в результат аварии в окружающее пространство
        /// </summary>
        public double Mdust
        {
            get
            {
                return _Mdust;
            }
            set
            {
                setPropertyValue("Mdust", value);
            }
        }
        #endregion

        #region Disp

        /// <summary>
        /// Has no setter; the value changes only through the registered property bound to _Disp.
        /// </summary>
        public double Disp
        {
            get
            {
                return _Disp;
            }
        }

        #endregion

        #region MdustNearApp

        /// <summary>
        /// Масса отложившейся вблизи аппарата пыли к моменту аварии
        /// </summary>
        public double MdustNearApp
        {
            get
            {
                return _MdustNearApp;
            }
            set
            {
                setPropertyValue("MdustNearApp", value);
            }
        }
        #endregion

        #region Dust

        /// <summary>
        /// Is null when the current substance is not an IDust. UpdateCategory and Calc_m read
        /// Dust.H on that basis.
        /// </summary>
        public IDust Dust
        {
            get
            {
                return Substance as IDust;
            }
        }
        #endregion

        #region ImageName

        /// <summary>
        /// The calculated variant of the uncategorised image is chosen when _latexCategory already
        /// holds text. Any category not listed falls back to the plain image.
        /// </summary>
        public string ImageName
        {
            get
            {
                switch (Category)
                {
                    case TOutdoorCategory.ocA:
                        return "ocA.png";
                    case TOutdoorCategory.ocB:
                        return "ocB.png";
                    case TOutdoorCategory.ocV:
                        return "ocV.png";
                    case TOutdoorCategory.ocG:
                        return "ocG.png";
                    case TOutdoorCategory.ocD:
                        return "ocD.png";
                    case TOutdoorCategory.ocUnknown:
                        if (_latexCategory.Length > 0)
                            return "OutdoorInstallationDustEx.png"; // NOTE calculated
                        return "OutdoorInstallationDust.png"; // NOTE not calculated
                    default:
                        return "OutdoorInstallationDust.png";
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs HidePropertiesIfUserDefinedCategory first. The dust rules below apply only when the
        /// category is to be calculated (CategoryByUser is ocUnknown), and the base refresh always
        /// runs last.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            HidePropertiesIfUserDefinedCategory();
            if (CategoryByUser == TOutdoorCategory.ocUnknown)
            {
                // Ef is editable only for the manual method. Volume and density inputs appear only
                // once a cloud-volume option other than Unknown is chosen.
                getProperty("Ef").IsReadOnly = CalcEfMethod.Value != (int)TCalcEfMethod.ceManual;
                getProperty("VdustConeHeight").IsVisible = VdustOption == TVdustOption.ByCone;
                var Vdust = getProperty("Vdust");
                if (Vdust != null)
                {
                    Vdust.IsVisible = VdustOption != TVdustOption.Unknown;
                    Vdust.IsReadOnly = VdustOption == TVdustOption.ByCone;
                }
                getProperty("RhoOption").IsVisible = VdustOption != TVdustOption.Unknown;
                // A stoichiometric concentration entered by hand is hidden when it will be
                // computed from the heat of combustion.
                getProperty("ro").IsVisible = VdustOption != TVdustOption.Unknown && RhoOption != TRhoOption.ByDiagram;
                // The time stays read-only unless soAutomaticX is chosen, and it is hidden while
                // no method is defined.
                getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX;
                getProperty("SwitchOffTime").IsVisible = SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined;
            }
            base.UpdatePropertiesCondition(bWithChilds);
        }

        #region m

        /// <summary>
        /// Returns the design mass that Calc_m last stored in _m. Until Calc_m runs, it holds
        /// whatever the base class left there.
        /// </summary>
        public override double m
        {
            get
            {
                return _m;
            }
        }
        #endregion

        /// <summary>
        /// Computes the accident mass, the raised-dust mass, their sum and the optional
        /// cloud-volume cap into _m, then writes the derivation to _latexCategory. It must run
        /// before UpdateCategory uses m.
        /// </summary>
        private void Calc_m()
        {
            _Mav = 0;
            // Adds the feed rates of enabled incoming pipelines only. With no enabled pipeline,
            // the sum is 0, so the q·T term drops out.
            _qsum = getChildsCast<IInPipeline>()
                .Where(c => c.IsEnabled)
                .Select(p => p.q)
                .DefaultIfEmpty()
                .Sum();
            // Reduction factor for fine dust. A dispersion of 300 gives 1.0, while 350 or more
            // gives 0.5.
            _Kp = Disp < 350 ? 1.0 : 0.5;
            // Example with the defaults: Mdust 5 and qsum 0 give (5 + 0 · 300) · 1.0 = 5 kg.
            _Mav = (_Mdust + _qsum * SwitchOffTime) * _Kp;
            // Raised dust is 90% of the combustible share of deposits. With Kfire 1.0 and
            // MdustNearApp 5, this gives 4.5 kg, so _m becomes 9.5 kg.
            _Mvz = Kfire * 0.9 * MdustNearApp;
            _m = _Mav + _Mvz;

            LatexExtentions.AddParagraph(_latexCategory,
                @"Расчётная масса пыли, поступившей в окружающее пространство при расчётной аварии, определяется по п.В.4.3:");

            StringBuilder Mav_subsection = new StringBuilder();

            // With a known cloud volume, the mass is capped at ρ·V/Z with Z = 0.1. Otherwise _m
            // stays Mvz + Mav.
            if (VdustOption != TVdustOption.Unknown)
            {
                // This derivation goes into a separate builder that is appended after all other
                // sections of this method.
                if (RhoOption == TRhoOption.ByDiagram)
                {
                    LatexExtentions.AddParagraph(Mav_subsection,
                        @"Стехиометрическая концентрация горючей пыли в аэровзвеси определена следующим образом. Расход воздуха, необходимого для полного сгорания топлива, составляет 1,1~м³ на каждые 1000~ккал (4{,}184~МДж) выделенного тепла [Пейсахов~И.Л. Атлас диаграмм и номограмм по газопылевой технике. Металлургиздат, 1965. Диаграмма 9а]. Теплота сгорания пыли составляет $H_т = " + Dust.StrF("H")
                        + @"$, следовательно, объём воздуха, необходимого для полного сгорания 1~кг пыли:");

                    // Air volume per kilogram of dust: 1.1 m³ per 4.184 MJ of heat released. For H
                    // = 20, V = 20 · 1.1 / 4.184 ≈ 5.26 m³.
                    double LCVdust = Dust.H * 1.1 / 4.184;
                    string _ro_latex = LCVdust.ToString("0.##").ToLatexEquationString();
                    string VAir_latex = _ro_latex + "~\\text{м³}";

                    LatexExtentions.AddEquation(Mav_subsection,
                        @"V_в = \frac{" + Dust.Str("H") + @" \cdot 1{,}1}{4{,}184} = " + VAir_latex + ".");

                    // Overwrites the stored concentration before the cap below uses it. For V ≈
                    // 5.26, ρ ≈ 0.190 kg/m³.
                    _ro = 1 / LCVdust;

                    LatexExtentions.AddParagraph(Mav_subsection,
                        @"Таким образом, стехиометрическая концентрация составит:");
                    LatexExtentions.AddEquation(Mav_subsection,
                        @"\rho_{ст} = \frac{1}{" + _ro_latex + "} = " + this.StrF("ro") + ".");

                }

                // Local cap value, separate from the _Mav field. With ρ 0.25 and V 500, it is 0.25
                // · 500 / 0.1 = 1250 kg, so 9.5 kg stays the design mass.
                double Mav = this._ro * this.Vdust / 0.1;
                string Mav_latex = Mav.ToStringExToLatex("0.###");
                // Takes the smaller of the summed mass and the cloud-volume cap.
                if (Mav < this._m) this._m = Mav;

                LatexExtentions.AddEquation(_latexCategory,
                    @"M = \min \left\{ \begin{matrix} M_{вз} + M_{ав} \\ \rho_{ст} V_{ав} / Z \end{matrix} \right. = " +
                    @"\min \left\{ \begin{matrix} " + this.Str("Mvz") + @" + " + this.Str("Mav") +
                    @" \\ " + Mav_latex +
                    @" \end{matrix} \right. = " + this.StrF("m") + 
                    @",");
            }
            else
                LatexExtentions.AddEquation(_latexCategory,
                    @"M = M_{вз} + M_{ав} = " + this.StrF("m") + 
                    @",");

            LatexExtentions.AddParagraph(_latexCategory,
                @"где:");

            using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.1, 0.7, 0.2))
            {
                t.AddRow(new string[] { "$M_{{вз}}$~–", "расчётная масса взвихрившейся пыли", "$" + this.StrF("Mvz") + "$" });
                t.AddRow(new string[] { "$M_{{ав}}$~–", "расчётная масса пыли, поступившей в результате аварии", "$" + this.StrF("Mav") + "$" });

                // The volume, concentration and Z rows are listed only when the cap was applied.
                if (VdustOption != TVdustOption.Unknown)
                {
                    t.AddRow(new string[] { "$V_{{ав}}$~–", "расчётный объём пылевоздушного облака, образованного при аварийной ситуации", "$" + this.StrF("Vdust") + "$" });
                    t.AddRow(new string[] { "$\\rho_{{ст}}$~–", "стехиометрическая концентрация горючей пыли в аэровзвеси", "$" + this.StrF("ro") + "$" });
                    t.AddRow(new string[] { "$Z$~–", "коэффициент участия пыли в горении", "$0{,}1$" });
                }
            }

            LatexExtentions.AddEquation(_latexCategory,
                @"M_{вз} = K_г K_{вз} M_п = " + this.StrF("Mvz") + @",");
            LatexExtentions.AddParagraph(_latexCategory,
                @"где:");

            using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.1, 0.7, 0.2))
            {
                t.AddRow(new string[] { "$K_г$~–", "доля горючей пыли в общей массе отложений пыли", "$" + this.StrF("Kfire") + "$" });
                t.AddRow(new string[] { "$K_{{вз}}$~–", "доля отложенной вблизи аппарата пыли, способной перейти во взвешенное состояние в результате аварийной ситуации", "$0{,}9$" });
                t.AddRow(new string[] { "$M_п$~–", "масса отложившейся вблизи аппарата пыли к моменту аварии", "$" + this.StrF("MdustNearApp") + "$" });
            }

            LatexExtentions.AddEquation(_latexCategory,
                @"M_{ав} = (M_{ап} + qT)K_п = " + this.StrF("Mav") + @",");
            LatexExtentions.AddParagraph(_latexCategory,
                @"где:");

            using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.1, 0.7, 0.2))
            {
                t.AddRow(new string[] { "$M_{{ап}}$~–", "масса горючей пыли, выбрасываемой в окружающее пространство при разгерметизации технологического аппарата", "$" + this.StrF("Mdust") + "$" });
                // With no pipeline flow, q and T are shown as "no value" instead of numbers.
                t.AddRow(new string[] { "$q$~–", "производительность, с которой продолжается поступление пылевидных веществ в аварийный аппарат по трубопроводам до момента их отключения", _qsum == 0.0 ? telrara.Properties.Resources.NoValue : "$" + this.StrF("qsum") + "$" });
                t.AddRow(new string[] { "$T$~–", "расчётное время отключения трубопроводов", _qsum == 0.0 ? telrara.Properties.Resources.NoValue : "$" + this.StrF("SwitchOffTime") + "$" });
            }

            // Reports the cone volume, (1/3)πR²H with R = H, which is about 1.05·H³.
            if (VdustOption == TVdustOption.ByCone)
            {
                LatexExtentions.AddParagraph(_latexCategory,
                    @"Объём пылевоздушного облака принят по объёму конуса с высотой и радиусом основания $H = R = " +
                    this.StrF("VdustConeHeight") + @"$:");
                LatexExtentions.AddEquation(_latexCategory,
                    @"V_{ав} = \frac{1}{3} \pi R^2 H = 1{,}05 \cdot " + this.Str("VdustConeHeight") + @"^3 = " + this.StrF("Vdust") + @".");
            }

            // Appends the density derivation, which is empty when the cloud volume is unknown.
            if (RhoOption == TRhoOption.ByDiagram) _latexCategory.AppendLine(Mav_subsection.ToString());
        }

        public double Kfire
        {
            get
            {
                return _Kfire;
            }
            set
            {
                setPropertyValue("Kfire", value);
            }
        }

        #region Vdust

        /// <summary>
        /// Объём облака
        /// </summary>
        protected TVdustOption VdustOption
        {
            get
            {
                return (TVdustOption)_VdustOption.Value;
            }
        }

        /// <summary>
        /// Uses R = H, so the volume is about 1.05·H³. The default height of 4 m gives 1.05 · 64 =
        /// 67.2 m³.
        /// </summary>
        protected void OnConeHeightChanged()
        {
            _Vdust = 1.05 * Math.Pow(_VdustConeHeight, 3);
        }

        public double Vdust
        {
            get
            {
                return _Vdust;
            }
            set
            {
                setPropertyValue("Vdust", value);
            }
        }
        #endregion

        #region RhoOption

        /// <summary>
        /// Источник величины стехиометрической концентрации горючей пыли в аэровзвеси.
        /// </summary>
        public TRhoOption RhoOption
        {
            get
            {
                return (TRhoOption)_RhoOption.Value;
            }
        }
        #endregion

        /// <summary>
        /// Only the solid-dust method fixes Ef at 40. With the manual method, the user's Ef is
        /// kept.
        /// </summary>
        public override void Calc_Ef()
        {
            if (CalcEfMethod.Value == (int)TCalcEfMethod.ceSolid) _Ef = 40;
        }

        #region UpdateCategory

        /// <summary>
        /// Only an uncalculated category (ocUnknown) is computed here. ocG and ocD chosen by the
        /// user add a fixed paragraph, any other user choice throws NotImplementedException, and
        /// every path that does not throw ends by adding custom charts.
        /// </summary>
        public override void UpdateCategory()
        {
            var CategoryByUser = this.CategoryByUser;
            
            switch (CategoryByUser)
            {
                case TOutdoorCategory.ocUnknown:
                    {
                        LatexExtentions.AddParagraph(_latexCategory,
                            @"\textbf{Расчёт избыточного давления при сгорании пылевоздушных смесей в открытом пространстве}");

                        // Fills _m and the mass derivation, which the reduced mass below depends
                        // on.
                        Calc_m();

                        // Reduced mass m·Z·H/4.52 with Z = 0.1. For m 9.5 and H 20, m_ = 9.5 · 0.1
                        // · 20 / 4.52 ≈ 4.20.
                        _m_ = m * 0.1 * Dust.H / 4.52;

                        LatexExtentions.AddParagraph(_latexCategory,
                            @"Приведённая масса горючей пыли определяется по формуле (В.21):");
                        LatexExtentions.AddEquation(_latexCategory,
                            @"m_{пр} = \frac{MZH_т}{H_{т0}} = " + this.StrF("m_") + @",");
                        LatexExtentions.AddParagraph(_latexCategory,
                            @"где:");

                        using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.1, 0.7, 0.2))
                        {
                            t.AddRow(new string[] { "$Z$~–", "коэффициент участия пыли в горении", "$0{,}1$" });
                            t.AddRow(new string[] { "$H_т$~–", "теплота сгорания пыли", "$" + Dust.StrF("H") + "$" });
                            t.AddRow(new string[] { "$H_{{т0}}$~–", "константа", "$4{,}52$~МДж/кг" });
                            t.AddRow(new string[] { "$M$~–", "масса горючей пыли, поступившей в результате аварии в окружающее пространство", "$" + this.StrF("m") + "$" });
                        }

                        // The denominators 30, 900 and 27000 are r, r² and r³ for r = 30 m. For m_
                        // ≈ 4.20, the terms are ≈ 0.0428 + 0.0086 + 0.0008, so ΔP ≈ 101 · 0.0522 ≈
                        // 5.3 kPa.
                        _dP = 101 * (0.8 * Math.Pow(_m_, 0.33) / 30 + 3 * Math.Pow(_m_, 0.66) / 900 + 5 * _m_ / 27000);

                        LatexExtentions.AddParagraph(_latexCategory,
                            @"Избыточное давление взрыва $\Delta P$ для горючих пылей определяется по формуле (В.22):");
                        LatexExtentions.AddEquation(_latexCategory,
                            @"\Delta P = P_0 \left( \frac{0{,}8 m_{пр}^{0,33}}{r} + \frac{3 m_{пр}^{0,66}}{r^2} + \frac{5 m_{пр}}{r^3} \right) = " + this.StrF("dP") +
                            @",");
                        LatexExtentions.AddParagraph(_latexCategory,
                            @"где:");

                        using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.1, 0.7, 0.2))
                        {
                            t.AddRow(new string[] { "$P_0$~–", "атмосферное давление", "$101$~кПа" });
                            t.AddRow(new string[] { "$r$~–", "расстояние от центра пылевоздушного облака", "$30$~м" });
                            t.AddRow(new string[] { "$m_{{пр}}$~–", "приведённая масса горючей пыли", "$" + this.StrF("m_") + "$" });
                        }

                        // Above 5 kPa the installation is ocB, so 5.3 kPa falls here. Exactly 5
                        // kPa goes on to the heat-flux test.
                        if (_dP > 5) {
                            Category = TOutdoorCategory.ocB;
                        }
                        else
                        {
                            // _QBurning is filled only in this branch. A flux above 4 gives ocV;
                            // otherwise fuel use decides between ocG and ocD.
                            Calc_QBurning();
                            Category = _QBurning > 4 ? TOutdoorCategory.ocV : IsUsedAsFuel ? TOutdoorCategory.ocG : TOutdoorCategory.ocD;
                        }

			LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorCriteria1);
			LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorCriteria2);
			LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorCriteria3);
                        LatexExtentions.AddParagraph(_latexCategory, "Для наружной установки «"
                            + Name.ToLatexValidString()
                            + "» определены значения следующих опасных факторов пожара:");

                        using (var t = LatexExtentions.NewTable(_latexCategory, "", 0.15, 0.75, 0.1))
                        {
                            // The heat-flux row appears only when the pressure test did not
                            // already decide the category, matching the branch above.
                            t.AddRow(new string[] { @"$\Delta P = " + this.StrF("dP") + @"$", Resources.dP_criteria, _dP > 5 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                            if (_dP <= 5)
                                t.AddRow(new string[] { @"$q = " + this.StrF("QBurning") + @"$", Resources.Q_criteria, _QBurning > 4 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                        }

                        if (Category == TOutdoorCategory.ocG)
                            LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorIsG);
                        else
                            LatexExtentions.AddParagraph(_latexCategory, 
                                "В соответствии с вышеприведёнными критериями и п.~7.3 СП~12.13130.2009 рассматриваемая установка относится к категории " +
                                Category.ToLocalizedString() + ".");

                    }
                    break;
                case TOutdoorCategory.ocG:
                    LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorIsG);
                    break;
                case TOutdoorCategory.ocD:
                    LatexExtentions.AddParagraph(_latexCategory, Resources.OutdoorIsD);
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Runs after every non-throwing branch, including user-chosen ocG and ocD.
            AddCustomChartsToReport();
        }
        #endregion

        #region UpdateClassPUE

        /// <summary>
        /// Decides the electrical zone class from the final Category and fuel use, so it needs
        /// UpdateCategory to have run first.
        /// </summary>
        public override void UpdateClassPUE()
        {
            LatexExtentions.AddSection(_latexClassPUE, "Определение класса зоны наружной установки по ПУЭ");

            // Categories ocD or ocG, or use as fuel, give no zone class. Every other category,
            // including ocB and ocV, gets zone P-III.
            if (Category == TOutdoorCategory.ocD || Category == TOutdoorCategory.ocG || this.IsUsedAsFuel)
            {
                ClassPUE = TClassPUE.cpNone;
                LatexExtentions.AddParagraph(_latexClassPUE, Resources.ClassPUE_None);
            }
            else
            {
                ClassPUE = TClassPUE.cpP3;
                LatexExtentions.AddParagraph(_latexClassPUE, Resources.ClassPUE_P3);
            }
        }
        #endregion
    }
}
