/*
 * Models an outdoor installation holding a liquid: it works out the installation's hazard category
 * and electrical zone class, and writes each step as LaTeX report text. UpdateCategory runs the
 * steps in a fixed order: Calc_Vsum sums the liquid released by the apparatus and its enabled
 * pipelines, and Calc_m turns that volume into mass stored on the spill surface. Calc_m_vapor then
 * picks an evaporation model from the liquid, ambient, flash and boiling temperatures, and Calc_R
 * and Calc_dP size the hazard from the result. Each step leaves fields (_Vsum, _Pn,
 * _maxVaporingTime, _msum) that the next step reads, so the order cannot change.
 */
using telrara;
using telrara.Exceptions;
using telrara.Objects;
using categories.BaseClasses;
using categories.Exceptions;
using categories.Properties;
using LaTeX;
using System;
using System.Collections.Generic;
using System.Linq;
using static categories.Utils;

namespace categories.Objects
{
    /// <summary>
    /// Extends the vapor installation by reading Substance as a liquid. Vapor mass comes from spill
    /// and surface evaporation, boiling of superheated liquid, or spraying.
    /// </summary>
    class COutdoorInstallationLiquid : COutdoorInstallationVapor, ITechApparateLiquid
    {
        /// <summary>
        /// When set, the sprayed mass _m_spray may be added to _msum in Calc_m_vapor; it also
        /// controls whether the spray inputs are shown.
        /// </summary>
        protected bool _bWithSpraying = false;
        /// <summary>
        /// Only when this is set and _msum is positive does UpdateCategory call Calc_QFireSphere
        /// and add the fire-sphere row to the report; otherwise _QFireSphere stays 0.
        /// </summary>
        protected bool _bCalcQFireSphere = false;

        /// <summary>
        /// Intermediate results of one UpdateCategory run. Each is overwritten by the step that
        /// owns it and is registered in initialize as a hidden report property, so StrF can format
        /// it by name.
        /// </summary>
        protected double 
            _Vapp = 0.0,
            _V1t = 0.0,
            _V2t = 0.0,
            _Vsum = 0.0,
            _m_vapor = 0.0,
            _Pn = 0.0,
            _W = 0.0,
            _maxVaporingTime = 0.0,
            _L = 0.0,
            _K = 0.0,
            _ro_by_tatm = 0.0;

        /// <summary>
        /// Selects how _Pn is obtained. Its Value is compared with 2 in UpdatePropertiesCondition
        /// to show the manual Pn input, and is switched on in Calc_Pn.
        /// </summary>
        private KeyValuePair<string, int> _VaporPressureFormulaType = new KeyValuePair<string, int>(Resources.VaporPressureAntoine, 0);

        /// <summary>
        /// Specific heat of the liquid, editable within 200..50000 through the Ct property. It is
        /// used by both the superheated and the heated evaporation formulas in Calc_m_vapor.
        /// </summary>
        private double _Ct = 2200;

        /// <summary>
        /// _HotLiquidVaporingTime is the evaporation time given to every surface in the
        /// heated-liquid branch. _PanSquare is the upper limit on the spill area in Calc_m_vapor
        /// and must be at least 1 per its property.
        /// </summary>
        protected double
            _HotLiquidVaporingTime = 3600,
            _PanSquare = 100;

        //доп. шлейф
        protected bool _isCanBeAerosol = true;
        /// <summary>
        /// Holds the mass and area of liquid spilled from the apparatus and pipelines. Calc_m
        /// writes Mass and Calc_m_vapor writes Square. GetEnabledSurfaces(true) puts it first among
        /// the child surfaces.
        /// </summary>
        public CEvaporationSurface _AppLiquidEvaporationSurface = new CEvaporationSurface();
        /// <summary>
        /// _m_spray is bound to the m_spray_without_vent property and is added to _msum when
        /// spraying applies. The default of 0.5 kg counts only when bWithSpraying is on.
        /// </summary>
        protected double
            _m_spray = 0.5,
            _Tspraying = 300;
        //доп. шлейф

        public COutdoorInstallationLiquid()
        {
            // Sets the default fire-power method before initialize rebuilds the combo box items,
            // so ceOil is the starting selection.
            _CalcEfMethod = new KeyValuePair<string, int>(Resources.ceOil, (int)TCalcEfMethod.ceOil);
        }
        /// <summary>
        /// Adds the liquid-specific inputs and the hidden result properties to those of the base
        /// class. base.initialize must run first, because getProperty is called on the base's
        /// CalcEfMethod, Ef, T_by_atm and t properties.
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // New properties start from the current property count, and ++order * 10 leaves gaps
            // of ten, so the added inputs sort after the base ones. For example, a count of 20
            // gives Ct order 210 and HotLiquidVaporingTime order 220.
            int order = _properties.Count;
            var p4 = getProperty("CalcEfMethod") as CComboBoxProperty;
            if (p4 != null)
            {
                // The inherited list is cleared and refilled, so only these six methods can be
                // chosen. Calc_Ef switches on the same values.
                p4.Items.Clear();
                p4.Items.Add(Resources.ceOil, (int)TCalcEfMethod.ceOil);
                p4.Items.Add(Resources.ceLiquid, (int)TCalcEfMethod.ceLiquid);
                p4.Items.Add(Resources.ceGasoline, (int)TCalcEfMethod.ceGasoline);
                p4.Items.Add(Resources.ceDiesel, (int)TCalcEfMethod.ceDiesel);
                p4.Items.Add(Resources.ceMineralOil, (int)TCalcEfMethod.ceMineralOil);
                p4.Items.Add(Resources.ceManual, (int)TCalcEfMethod.ceManual);
            }
            // Default fire power used until Calc_Ef replaces it; it stays in effect when the
            // manual method is chosen.
            _Ef = 40;
            getProperty("T_by_atm").ToolTip = Resources.LiquidT_by_atm;

            var p = getProperty("t") as CDoubleProperty;
            if (p != null)
            {
                p.DisplayName = Resources.LiquidTemperature;
                // Changing the temperature can move the liquid across the ambient, flash or
                // boiling point, and each of those changes which inputs are visible.
                p.OnChange = (object _) =>
                {
                    UpdatePropertiesCondition();
                };
            }

            // Specific heat input; UpdatePropertiesCondition shows it only when the liquid is
            // warmer than ambient or boiling.
            var pCt = new CDoubleProperty("Ct", this, "_Ct")
            {
                DisplayName = Resources.CtLiquid,
                ToolTip = Resources.CtLiquidToolTip,
                Category = "01_Calc",
                Order = ++order * 10,
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muJPerKgK,
                MinValue = 200,
                MaxValue = 50000,
                isAffectsTheResult = true
            };
            addProperty(pCt);


            // Created hidden; it is shown only for liquid above its boiling point, though
            // Calc_m_vapor reads it in the heated-but-not-boiling branch.
            var pHotLiquidVaporingTime = new CDoubleProperty("HotLiquidVaporingTime", this, "_HotLiquidVaporingTime")
            {
                DisplayName = Resources.DurationOfEvaporation,
                isInReport = true,
                IsVisible = false,
                Category = "01_Calc",
                Order = ++order * 10,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(pHotLiquidVaporingTime);

            // Item values 0, 1 and 2 are the keys that Calc_Pn and UpdatePropertiesCondition test.
            // The OnChange refresh shows or hides the manual Pn field.
            var p3 = new CComboBoxProperty("VaporPressureFormulaType", this, "_VaporPressureFormulaType")
            {
                DisplayName = Resources.VaporPressureFormulaType,
                Category = "01_Calc",
                Order = ++order * 10
            };
            p3.Items.Add(Resources.VaporPressureAntoine, 0);
            p3.Items.Add(Resources.VaporPressureSuchkov, 1);
            p3.Items.Add(Resources.VaporPressureUser, 2);
            p3.isAffectsTheResult = true;
            p3.OnChange = (object _) =>
            {
                UpdatePropertiesCondition();
            };
            addProperty(p3);


            // Manual vapor pressure, shown only for formula type 2. For the other types Calc_Pn
            // overwrites _Pn, and the report prints the computed value through this property.
            var pPn = new CDoubleProperty("Pn", this, "_Pn")
            {
                DisplayName = Resources.VaporPressure,
                ToolTip = Resources.VaporPressureToolTip,
                Category = "01_Calc",
                Order = ++order * 10,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.mukPa,
                IsVisible = false,
                isInReport = true
            };
            addProperty(pPn);

            var pPanSquare = new CDoubleProperty("PanSquare", this, "_PanSquare")
            {
                DisplayName = Resources.PanSquare,
                Category = "01_Calc",
                Order = ++order * 10,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                MinValue = 1,
                isAffectsTheResult = true
            };
            addProperty(pPanSquare);

            //доп. шлейф
            getProperty("CalcEfMethod").Order = pPanSquare.Order + 1;
            getProperty("Ef").Order = pPanSquare.Order + 1;

            // Spray settings sit in category 02_Calc, apart from the evaporation inputs in
            // 01_Calc.
            var pbWithSpraying = new CBoolProperty("bWithSpraying", this, "_bWithSpraying")
            {
                DisplayName = Resources.bWithSpraying,
                ToolTip = Resources.bWithSprayingToolTip,
                Category = "02_Calc",
                Order = ++order * 10,
                isAffectsTheResult = true
            };
            pbWithSpraying.OnChange = (object _) =>
            {
                UpdatePropertiesCondition();
            };
            addProperty(pbWithSpraying);

            // The property name differs from its field _m_spray. The report and
            // UpdatePropertiesCondition refer to it as m_spray_without_vent.
            var pm_spray_without_vent = new CDoubleProperty("m_spray_without_vent", this, "_m_spray")
            {
                DisplayName = Resources.SprayMass,
                ToolTip = Resources.SprayMassLong,
                Category = "02_Calc",
                Order = ++order * 10,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(pm_spray_without_vent);


            // Shown only with spraying on and the liquid below its flash point. That is the only
            // case in which Calc_m_vapor reads this flag.
            var pisCanBeAerosol = new CBoolProperty("isCanBeAerosol", this, "_isCanBeAerosol")
            {
                DisplayName = Resources.isCanBeAerosol,
                Category = "02_Calc",
                Order = ++order * 10,
                isAffectsTheResult = true
            };
            addProperty(pisCanBeAerosol);

            var pbCalcQFireSphere = new CBoolProperty("bCalcQFireSphere", this, "_bCalcQFireSphere")
            {
                DisplayName = Resources.CalcQFireSphere,
                ToolTip = Resources.CalcQFireSphereToolTip,
                Category = "02_Calc",
                Order = ++order * 10,
                isAffectsTheResult = true
            };
            addProperty(pbCalcQFireSphere);


            // From here on, properties are hidden outputs kept only so that report formulas can
            // print results through StrF under these names.
            var pVapp = new CDoubleProperty("Vapp", this, "_Vapp")
            {
                DisplayName = "Va",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(pVapp);

            var pV1t = new CDoubleProperty("V1t", this, "_V1t")
            {
                DisplayName = "V1t",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(pV1t);

            var pV2t = new CDoubleProperty("V2t", this, "_V2t")
            {
                DisplayName = "V2t",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(pV2t);

            var pVsum = new CDoubleProperty("Vsum", this, "_Vsum")
            {
                DisplayName = "Vsum",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(pVsum);
            // Bound to the spill surface object rather than this one. The report therefore reads
            // the mass and area that Calc_m and Calc_m_vapor store on
            // _AppLiquidEvaporationSurface.
            var pLiquidMass = new CDoubleProperty("m_liquid_app", _AppLiquidEvaporationSurface, "_Mass")
            {
                DisplayName = "m_liquid_app",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(pLiquidMass);

            var pLiquidSquare = new CDoubleProperty("square_liquid_app", _AppLiquidEvaporationSurface, "_Square")
            {
                DisplayName = "square_liquid_app",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                IsVisible = false
            };
            addProperty(pLiquidSquare);


            var pW = new CDoubleProperty("W", this, "_W")
            {
                DisplayName = "W",
                isInReport = true,
                Format = "0.########",
                MeasureUnit = telrara.Properties.Resources.muKgPerM2s,
                IsVisible = false
            };
            addProperty(pW);

            var pL = new CDoubleProperty("L", this, "_L")
            {
                DisplayName = "L",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muJPerKg,
                IsVisible = false
            };
            addProperty(pL);

            var pmaxVaporingTime = new CDoubleProperty("maxVaporingTime", this, "_maxVaporingTime")
            {
                DisplayName = "maxVaporingTime",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                IsVisible = false
            };
            addProperty(pmaxVaporingTime);

            var pK = new CDoubleProperty("K", this, "_K")
            {
                DisplayName = "K",
                isInReport = true,
                Format = "0.###",
                IsVisible = false
            };
            addProperty(pK);

            var pro_by_tatm = new CDoubleProperty("ro_by_tatm", this, "_ro_by_tatm")
            {
                DisplayName = "ro_by_tatm",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                IsVisible = false,
                isInReport = true
            };
            addProperty(pro_by_tatm);


            // Exposes the inherited _Ffire, which UpdateCategory sets to the spill area before
            // computing burning intensity.
            var pFfire = new CDoubleProperty("Ffire", this, "_Ffire")
            {
                IsVisible = false,
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2
            };
            addProperty(pFfire);

            // Applies the visibility rules now that every property they refer to exists.
            UpdatePropertiesCondition();

            // The spill surface is initialized and named after this object's properties are
            // registered; its Name appears as the first row of the evaporation tables.
            _AppLiquidEvaporationSurface.initialize();
            _AppLiquidEvaporationSurface.setName(Resources.SpillSurface);
        }

        public override string getDefaultName()
        {
            return Resources.OutdoorInstallationLiquid;
        }

        /// <summary>
        /// Null when the chosen substance is not a liquid; UpdatePropertiesCondition returns early
        /// in that case.
        /// </summary>
        public ILiquid Liquid => Substance as ILiquid;

        /// <summary>
        /// Picks the alphabetically first liquid held by the model's substance manager. It returns
        /// false and leaves Substance unchanged when there is none.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            var newSubstance = (_model.getFirstObject<ISubstanceManager>() as IObject).getChildsCast<ILiquid>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (newSubstance != null)
            {
                Substance = newSubstance;
                return true;
            }
            return false;
        }

        public KeyValuePair<string, int> VaporPressureFormulaType
        {
            get => _VaporPressureFormulaType;
            set => _VaporPressureFormulaType = value;
        }

        /// <summary>
        /// Maps the computed Category to an icon. An unknown category with report text already
        /// written gets the "Ex" variant, and an unknown category with no text gets the plain one.
        /// </summary>
        public string ImageName
        {
            get
            {
                switch (Category)
                {
                    case TOutdoorCategory.ocUnknown:
                        if (_latexCategory.Length > 0)
                        {
                            return "OutdoorInstallationLiquidEx.png";
                        }

                        return "OutdoorInstallationLiquid.png";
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
                    default:
                        return "OutdoorInstallationLiquid.png";
                }
            }
        }

        /// <summary>
        /// Visibility rules apply only when the category is computed (ocUnknown); a user-set
        /// category relies on HidePropertiesIfUserDefinedCategory. Because of the early return on a
        /// null Liquid, base.UpdatePropertiesCondition is skipped too.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            if (Liquid == null) return;
            HidePropertiesIfUserDefinedCategory();

            if (CategoryByUser == TOutdoorCategory.ocUnknown)
            {
                getProperty("Pn").IsVisible = VaporPressureFormulaType.Value == 2;
                getProperty("Ef").IsVisible = CalcEfMethod.Value == (int)TCalcEfMethod.ceManual;
                try
                {
                    // Checks whether the liquid is boiling; Tkip comes from the liquid and the
                    // comparison is wrapped in ExpressionValueOrTrueIfException.
                    bool bHotLiquidVaporing = ExpressionValueOrTrueIfException(() => t > Liquid.Tkip);
                    // Ct is needed both in the heated branch (t above Tatm) and in the boiling
                    // branch of Calc_m_vapor, so either condition shows it.
                    getProperty("Ct").IsVisible = t > Tatm || bHotLiquidVaporing;
                    getProperty("HotLiquidVaporingTime").IsVisible = bHotLiquidVaporing;

                    getProperty("m_spray_without_vent").IsVisible = bWithSpraying;
                    // The aerosol flag is shown only below the flash point, matching Calc_m_vapor,
                    // where spray counts automatically at or above Tvsp.
                    getProperty("isCanBeAerosol").IsVisible = bWithSpraying && ExpressionValueOrTrueIfException(() => t < Liquid.Tvsp);
                }
                catch (PropertyIsNotDefinedException)
                {
                }
            }
            base.UpdatePropertiesCondition(bWithChilds);
        }

        public double Ct
        {
            get => _Ct;
            set => _Ct = value;
        }
        public double HotLiquidVaporingTime => _HotLiquidVaporingTime;

        public double PanSquare
        {
            get => _PanSquare;
            set => _PanSquare = value;
        }

        public bool bWithSpraying
        {
            get => _bWithSpraying;
            // Unlike the other setters here, this one goes through setPropertyValue instead of
            // writing the field directly.
            set { setPropertyValue("bWithSpraying", value); }
        }

        public bool isCanBeAerosol
        {
            get => _isCanBeAerosol;
            set => _isCanBeAerosol = value;
        }

        /// <summary>
        /// Builds the released volume as apparatus volume plus pipeline inflow before shut-off plus
        /// pipeline contents, and reports it. Only enabled in- and out-pipelines take part.
        /// </summary>
        private void Calc_Vsum()
        {
            var inPipelines = getChildsCast<IInPipeline>().Where(c => c.IsEnabled).ToList();
            var outPipelines = getChildsCast<IOutPipeline>().Where(c => c.IsEnabled).ToList();

            _latexCategory.AddParagraph("\\textbf{Определение массы жидкости, вышедшей из аппарата при аварии}");
            if (inPipelines.Any() || outPipelines.Any())
            {
                _latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство, происходит одновременно утечка жидкости из трубопроводов, питающих аппарат по прямому и обратному потокам.");
            }
            else
            {
                _latexCategory.AddParagraph($"Происходит авария аппарата «{Name.ToLatexValidString()}». Все содержимое аппарата поступает в окружающее пространство.");
            }
            // The whole apparatus volume V is assumed released.
            _Vapp = V;

            _latexCategory.AddParagraph($"Объём жидкости, вышедшей из аппарата, равен объёму аппарата и составляет ${this.StrF("Vapp")}$.");
            if (inPipelines.Count + outPipelines.Count > 0)
            {
                var colNames = new List<string>(new string[] {
                    "Трубопровод",
                    "Внутренний диаметр, м",
                    "Длина, м",
                    "Объем, м" + "³"
                });
                // The flow column exists only when at least one in-pipeline is present.
                // Out-pipeline rows then get a dash in that column so every row has the same width
                // as the header.
                if (inPipelines.Count > 0)
                {
                    colNames.Add("Расход, м³/с");
                }
                using (var tbl = _latexCategory.NewTable("Характеристики трубопроводов:", colNames.Count))
                {
                    tbl.AddRow(colNames);
                    foreach (var pipeIn in inPipelines)
                    {
                        tbl.AddRow(new string[] {
                            pipeIn.Name,
                            $"${pipeIn.Str("d")}$",
                            $"${pipeIn.Str("L")}$",
                            $"${pipeIn.V.ToString("0.####").ToLatexEquationString()}$",
                            $"${pipeIn.Str("q")}$"
                        });
                    }
                    foreach (var pipeOut in outPipelines)
                    {
                        var cols = new List<string>(new string[] {
                            pipeOut.Name,
                            $"${pipeOut.Str("d")}$",
                            $"${pipeOut.Str("L")}$",
                            $"${pipeOut.V.ToString("0.####").ToLatexEquationString()}$",
                        });
                        if (inPipelines.Count > 0)
                        {
                            cols.Add("–");
                        }
                        tbl.AddRow(cols);
                    }
                }
            }

            // Inflow before shut-off is the sum of q times SwitchOffTime; DefaultIfEmpty(0) gives
            // 0 with no in-pipelines. For example, two pipes of 0.01 m³/s with a 120 s shut-off
            // give 2.4 m³.
            _V1t = inPipelines.Select(p => p.q * SwitchOffTime).DefaultIfEmpty(0).Sum();
            if (_V1t > 0)
                _latexCategory.AddParagraph($"Объём жидкости, вышедшей до отключения трубопроводов, определяется по формуле $V_{{1т}} = \\sum qT$ и составляет ${this.StrF("V1t")}$.");

            // Pipe contents are summed over both in- and out-pipelines, using each pipeline's own
            // V.
            _V2t = inPipelines.Select(p => p.V).DefaultIfEmpty(0).Sum() + outPipelines.Select(p => p.V).DefaultIfEmpty(0).Sum();
            if (_V2t > 0)
                _latexCategory.AddParagraph($"Объём жидкости, вышедшей после отключения трубопроводов, определяется по формуле $V_{{2т}} = \\pi \\sum \\left( r^2 \\cdot L \\right)$ и составляет ${this.StrF("V2t")}$.");

            // _Vsum is the base for Calc_m and for the spill area in Calc_m_vapor, so this method
            // must run before either.
            _Vsum = _Vapp + _V1t + _V2t;
        }

        /// <summary>
        /// Sets _m to the released liquid mass from _Vsum and density and stores that on the spill
        /// surface. It then adds the masses of enabled child surfaces.
        /// </summary>
        private void Calc_m()
        {
            _m = 0;
            _m += _Vsum * Liquid.Ro_liquid;
            _AppLiquidEvaporationSurface.Mass = _m;

            _latexCategory.AddParagraph($"Масса жидкости, вышедшей из аппарата и трубопроводов, составляет ${this.StrF("m_liquid_app")}$.");

            // Called without the spill surface, so its mass, already in _m, is not added twice.
            foreach (var c in GetEnabledSurfaces())
            {
                _m += c.Mass;
            }
        }

        /// <summary>
        /// Fills _Pn from the liquid's Antoine or Suchkov formula at temperature t; either call
        /// also writes its own derivation into the report. A value with no matching case leaves _Pn
        /// as typed into the Pn property, which is shown only for type 2.
        /// </summary>
        private void Calc_Pn()
        {
            switch (_VaporPressureFormulaType.Value)
            {
                case (int)TVaporPressureFormulaType.vpAntione:
                    _Pn = Liquid.Pn_Antoine(t, _latexCategory);
                    break;
                case (int)TVaporPressureFormulaType.vpSuchkov:
                    _Pn = Liquid.Pn_Suchkov(t, _latexCategory);
                    break;
            }
        }

        /// <summary>
        /// Chooses one of three vapor models from the temperatures. At or below both ambient and
        /// boiling, it uses evaporation over time, but only from the flash point up. Above boiling,
        /// it uses flash boiling of the spill. Above ambient but below boiling, it uses heated
        /// evaporation. In the last case, a flash point at or below ambient throws, and a liquid
        /// below its flash point adds nothing.
        /// </summary>
        private void Calc_m_vapor()
        {
            _msum = _m_vapor = 0;
            // Spill area is _Vsum times 1000 times the liquid's SpecificSquareRoomOut, capped at
            // PanSquare. For example, 0.5 m³ at a factor of 0.15 gives 75 m², which is kept under
            // the default 100 m²; 1 m³ would give 150 m² and be cut to 100 m².
            _AppLiquidEvaporationSurface.Square = _Vsum * 1000.0 * Liquid.SpecificSquareRoomOut;
            string sqlimit = string.Empty;
            if (_AppLiquidEvaporationSurface.Square > PanSquare)
            {
                _AppLiquidEvaporationSurface.Square = PanSquare;
                sqlimit = "ограничена площадью обвалования и ";
            }

            _latexCategory.AddParagraph($"Площадь разлива жидкости {sqlimit}составляет ${this.StrF("square_liquid_app")}$.");

            // Both bounds are needed because ambient may exceed the boiling point; such a liquid
            // falls to the boiling branch below.
            if (t <= Tatm && t <= Liquid.Tkip)
            {
                if (t >= Liquid.Tvsp)
                {
                    Calc_Pn();

                    _latexCategory.AddParagraph("\\textbf{Расчёт массы паров жидкости}");

                    //Согласно приложению В 12.13130.2012
                    _W = 1E-6 * Math.Sqrt(Liquid.M) * _Pn;//B.7
                    _maxVaporingTime = 0;

                    // The spill surface comes first, then the child surfaces; surfaces with zero
                    // mass are skipped and keep their previous Tvaporing and Mvapor.
                    foreach (var item in GetEnabledSurfaces(true))
                    {
                        if (item.Mass != 0)
                        {
                            // Time to evaporate a surface fully, capped at 3600 s, with the
                            // longest kept for K in Calc_R. For example, 400 kg over 100 m² at W =
                            // 0.001 gives 4000 s, cut to 3600 s, so Mvapor = 100 × 0.001 × 3600 =
                            // 360 kg.
                            item.Tvaporing = item.Mass / item.Square / _W;//B.10
                            if (item.Tvaporing > 3600) item.Tvaporing = 3600;
                            if (item.Tvaporing > _maxVaporingTime) _maxVaporingTime = item.Tvaporing;

                            item.Mvapor = item.Square * _W * item.Tvaporing;
                            _m_vapor += item.Mvapor;
                        }
                    }

                    //Пояснения результатов расчёта массы паров жидкости
                    _latexCategory.AddParagraph($"Поскольку температура жидкости (${this.StrF("t")}$) не превышает температуру окружающей среды (${this.StrF("Tatm")}$), то, согласно формулам (В.7), (В.8) и (В.10), расчёт массы паров жидкости выполняется следующим образом:");
                    _latexCategory.AddEquation("m = m_р + m_{емк} + m_{св.окр.},");
                    _latexCategory.AddParagraph("где: $m_р$ -- масса жидкости, испарившейся с поверхности разлива, кг; $m_{{емк}}$ -- масса жидкости, испарившейся с поверхностей открытых ёмкостей, кг; $m_{{св.окр.}}$ -- масса жидкости, испарившейся с поверхностей, на которые нанесен применяемый состав, кг.");

                    _latexCategory.AddParagraph("При этом каждое из слагаемых определяется по формуле:");
                    _latexCategory.AddEquation("m = W F_и T,");
                    _latexCategory.AddParagraph("где $W$ -- интенсивность испарения, определяемая по формуле:");
                    _latexCategory.AddEquation($"W = 10^{{-6}} \\sqrt{{M}} \\cdot P_н = {this.StrF("W")},");
                    _latexCategory.AddParagraph("где:");
                    using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                    {
                        tbl.AddRow(new string[] {
                            "$M$~–",
                            "молярная масса жидкости",
                            $"${Liquid.StrF("Mmolar")}$"
                        });
                        tbl.AddRow(new string[] {
                            "$P_н$~–",
                            "давление насыщенного пара при расчётной температуре жидкости",
                            $"${this.StrF("Pn")}$"
                        });
                    }
                    _latexCategory.AddParagraph("$F_и$ -- площадь испарения, м²; T -- время испарения, с -- приведены в таблице:");

                    using (var tbl = _latexCategory.NewTable("", new double[] { 0.25, 0.2, 0.3, 0.25 }))
                    {
                        tbl.AddRow(new string[] {
                            "Источники испарения",
                            "Площадь, м²",
                            "Продолжительность испарения, с",
                            "Масса паров жидкости, кг"
                        });

                        foreach (var item in GetEnabledSurfaces(true))
                        {
                            tbl.AddRow(new string[] {
                                item.Name.ToLatexValidString(),
                                $"${item.StrF("Square")}$",
                                $"${item.StrF("Tvaporing")}$",
                                $"${item.StrF("Mvapor")}$"
                            });
                        }
                    }
                }
                else
                {
                    // Below the flash point only this note is written; _m_vapor stays 0, so only
                    // spray can make _msum positive.
                    _latexCategory.AddParagraph($"Поскольку температура жидкости (${this.StrF("t")}$) ниже температуры вспышки (${Liquid.StrF("Tvsp")}$), количество паров, испаряющихся с поверхности разлива не учитывается в расчёте давления взрыва.");
                }
            }
            else if (t > Liquid.Tkip)
            {
                _latexCategory.AddParagraph("\\textbf{Расчёт массы паров жидкости}");

                //Согласно приложению В 12.13130.2012
                _L = 19173.0 * Liquid.B * Math.Pow(t + 273, 2) / Math.Pow(t + 273 + Liquid.Ca - 273.2, 2) / Liquid.M; //В.8
                // The smaller of 80% of the spilled mass and the superheat term. For example, a
                // 1000 kg spill with Ct 2200, 10 degrees above boiling and L of 300000 gives 146.7
                // kg, below the 800 kg limit.
                _m_vapor = _msum = Math.Min(0.8 * _AppLiquidEvaporationSurface.Mass, 2 * Ct * (t - Liquid.Tkip) * _AppLiquidEvaporationSurface.Mass / _L);//В.9

                _latexCategory.AddParagraph($"Поскольку температура жидкости (${this.StrF("t")}$) выше температуры кипения (${Liquid.StrF("Tkip")}$), масса паров определяется по формуле (В.9):");
                _latexCategory.AddEquation($"m_{{пер.}} = \\min \\left[ 0{{,}}8 m_п;\\ \\frac{{2C_p(T_а - T_{{кип.}})}}{{L_{{исп.}}}} m_п \\right] = {this.StrF("msum_without_vent")},");
                _latexCategory.AddParagraph("где:");
                using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    tbl.AddRow(new string[] {
                        "$m_п$~–",
                        "масса вышедшей перегретой жидкости",
                        $"${this.StrF("m")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$C_p$~–",
                        "удельная теплоёмкость жидкости при температуре перегрева жидкости",
                        $"${this.StrF("Ct")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$T_а$~–",
                        "температура перегретой жидкости",
                        $"${this.StrF("t")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$T_{{кип.}}$~–",
                        "температура кипения жидкости",
                        $"${Liquid.StrF("Tkip")}$"
                    });
                }
                _latexCategory.AddParagraph("$L_{исп}$ -- удельная теплота испарения жидкости при температуре перегрева жидкости:");
                _latexCategory.AddEquation("L_{исп} = \\frac{19{,}173 \\cdot 10^3 B (T_a + 273{,}2)^2}{(T_a + C_a)^2 \\cdot M} = " + this.StrF("L"));
                _latexCategory.AddParagraph("где:");
                using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    tbl.AddRow(new string[] {
                        "$B$~–",
                        "константа Антуана",
                        $"${Liquid.Str("B")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$C_a$~–",
                        "константа Антуана",
                        $"${Liquid.Str("Ca")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$M$~–",
                        "молярная масса жидкости",
                        $"${Liquid.StrF("Mmolar")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$T_a$~–",
                        "начальная температура нагретой жидкости",
                        $"${t:0.#}$~{telrara.Properties.Resources.muDegree}"
                    });
                }
            }
            else if (t >= Liquid.Tvsp)
            {
                // Heated evaporation needs a flash point above ambient; otherwise the
                // configuration is rejected with a ConfigurationNotSupportedException.
                if (Liquid.Tvsp > Tatm)
                {
                    Calc_Pn();

                    _latexCategory.AddParagraph("\\textbf{Расчёт массы паров жидкости}");

                    //Согласно приложению А 12.13130.2012
                    _L = 19173.0 * Liquid.B * Math.Pow(t + 273, 2) / Math.Pow(t + 273 + Liquid.Ca - 273.2, 2) / Liquid.M; //В.8
                    // Every surface gets the fixed HotLiquidVaporingTime, which also becomes
                    // _maxVaporingTime and so sets K in Calc_R.
                    _maxVaporingTime = HotLiquidVaporingTime;
                    foreach (var c in GetEnabledSurfaces(true))
                    {
                        if (c.Mass != 0)
                        {
                            c.Tvaporing = _maxVaporingTime; //А.14
                            // Vapor mass of each surface scales with its liquid mass rather than
                            // its area. Pn, Ct and L are shared by all surfaces.
                            c.Mvapor = 0.02 * Math.Sqrt(Liquid.M) * _Pn * Ct * c.Mass / _L;//А.15
                            _m_vapor += c.Mvapor;
                        }
                    }

                    //Пояснения результатов расчёта массы паров жидкости
                    _latexCategory.AddParagraph($"Поскольку жидкость имеет температуру (${this.StrF("t")}$) выше расчётной температуры окружающей среды (${this.StrF("Tatm")}$), но не выше температуры кипения (${Liquid.StrF("Tkip")}$), то, согласно формулам (А.14) и (А.15), расчёт массы паров жидкости выполняется следующим образом:");
                    _latexCategory.AddEquation($"m = 0{{,}}02 \\sqrt{{M}} \\cdot P_н \\frac{{C_ж m_п}}{{L_{{исп}}}},");

                    _latexCategory.AddParagraph("где:");
                    using (var tbls1 = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                    {
                        tbls1.AddRow(new string[] {
                            "$M$~–",
                            "молярная масса жидкости",
                            $"${Liquid.StrF("Mmolar")}$"
                        });
                        tbls1.AddRow(new string[] {
                            "$P_н$~–",
                            "давление насыщенного пара при расчётной температуре жидкости",
                            $"${this.StrF("Pn")}$"
                        });
                        tbls1.AddRow(new string[] {
                            "$C_ж$~–",
                            "удельная теплоёмкость жидкости при начальной температуре испарения",
                            $"${this.StrF("Ct")}$"
                        });
                    }
                    _latexCategory.AddParagraph("$L_{исп}$ -- удельная теплота испарения жидкости при начальной температуре испарения:");
                    _latexCategory.AddEquation("L_{исп} = \\frac{19{,}173 \\cdot 10^3 B (T_a + 273{,}2)^2}{(T_a + C_a)^2 \\cdot M} = " + this.StrF("L"));

                    _latexCategory.AddParagraph("где:");
                    using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                    {
                        tbl.AddRow(new string[] {
                            "$B$~–",
                            "константа Антуана",
                            $"${Liquid.Str("B")}$"
                        });
                        tbl.AddRow(new string[] {
                            "$C_a$~–",
                            "константа Антуана",
                            $"${Liquid.Str("Ca")}$"
                        });
                        tbl.AddRow(new string[] {
                            "$M$~–",
                            "молярная масса жидкости",
                            $"${Liquid.StrF("Mmolar")}$"
                        });
                        tbl.AddRow(new string[] {
                            "$T_a$~–",
                            "начальная температура нагретой жидкости",
                            $"${t:0.#}$~{telrara.Properties.Resources.muDegree}"
                        });
                    }
                    _latexCategory.AddParagraph("$m_п$ -- масса жидкости, вышедшей в окружающее пространство:");
                    using (var tbl = _latexCategory.NewTable("", new double[] { 0.8, 0.2 }))
                    {
                        tbl.AddRow(new string[] {
                        "Источники испарения","Масса жидкости, кг"
                        });

                        foreach (var item in GetEnabledSurfaces(true))
                        {
                            tbl.AddRow(new string[] {
                            item.Name.ToLatexValidString(),$"${item.Str("Mass")}$"
                            });
                        }
                    }
                }
                else
                {
                    throw new ConfigurationNotSupportedException(Resources.NotSupported29Exception + "\n" + Resources.NotSupported29Exception2 + "\n" + Resources.NotSupported29Exception3, this);
                }
            }
            // _msum is restarted from the vapor mass so that spray is added at most once per run.
            _msum = _m_vapor;

            string sCalcSpray = string.Empty;
            if (bWithSpraying)
            {
                // At or above the flash point spray always counts; below it, spray counts only
                // when isCanBeAerosol is set.
                if (t >= Liquid.Tvsp || isCanBeAerosol)
                {

                    _msum += _m_spray;
                    sCalcSpray = $"с учётом массы жидкости (${this.StrF("m_spray_without_vent")}$), испарившейся в процессе работы распыляющих устройств, ";
                }
            }

            _latexCategory.AddParagraph($"Итого: масса паров жидкости {sCalcSpray}составляет ${this.StrF("msum_without_vent")}$.");

        }

        /// <summary>
        /// Vapor mass without the spray contribution, for callers in the base class.
        /// </summary>
        override protected double m_vapor => _m_vapor;

        /// <summary>
        /// Sets _Ef from the fire diameter _qDf, which is the diameter of a circle of area _Ffire.
        /// For example, 100 m² gives about 11.28 m. The manual method and unknown values keep the
        /// current _Ef.
        /// </summary>
        public override void Calc_Ef()
        {
            _qDf = Math.Sqrt(4 * _Ffire / Math.PI);

            switch ((TCalcEfMethod)CalcEfMethod.Value)
            {
                case TCalcEfMethod.ceManual:
                    break;
                case TCalcEfMethod.ceOil:
                    {
                        // Blends 140 and 20 by an exponential weight in diameter: 0 m gives 140,
                        // and 11.28 m gives k ≈ 0.258 and _Ef ≈ 51, approaching 20 for large
                        // fires.
                        double k = Math.Exp(-0.12 * _qDf);
                        _Ef = k * 140 + (1 - k) * 20;
                    }
                    break;
                case TCalcEfMethod.ceLiquid:
                    // At Tatm 0 this gives 29 / 22.413 ≈ 1.294; it falls as Tatm rises. The flame
                    // height _qHf grows with diameter and with the ratio of psi to this value.
                    _qRoatm = 29 / (22.413 * (1 + 0.00367 * Tatm));
                    _qHf = 42 * _qDf * Math.Pow((Substance.psi / _qRoatm) / Math.Sqrt(9.81 * _qDf), 0.61);
                    _Ef = 0.4 * Substance.psi * Substance.H * 1000 / (1 + 4 * _qHf / _qDf);
                    break;
                case TCalcEfMethod.ceGasoline:
                    // The gasoline, diesel and mineral oil cases read fixed tables indexed by
                    // diameters 10 to 50 m through interpolate.
                    _Ef = interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 60, 47, 35, 28, 25 }, _qDf);
                    break;
                case TCalcEfMethod.ceDiesel:
                    _Ef = interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 40, 32, 25, 21, 18 }, _qDf);
                    break;
                case TCalcEfMethod.ceMineralOil:
                    _Ef = interpolate(new double[] { 10, 20, 30, 40, 50 }, new double[] { 25, 19, 15, 12, 10 }, _qDf);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes the horizontal hazard radius only for liquids with a flash point below 61 whose
        /// temperature lies between the flash and boiling points. Those are exactly the cases in
        /// which Calc_m_vapor has set _Pn and _maxVaporingTime in the same run. Otherwise _R keeps
        /// the 0.3 set by UpdateCategory.
        /// </summary>
        protected void Calc_R()
        {
            if (Liquid.Tvsp < 61 && t >= Liquid.Tvsp && t < Liquid.Tkip)
            {
                // K is the vapor release time in hours, for example 1800 s gives 0.5. A K of zero
                // gives a radius of zero before the 0.3 floor below.
                _K = _maxVaporingTime / 3600;
                // Density comes from the liquid at ambient temperature, not at t.
                _ro_by_tatm = Liquid.getRo(Tatm);

                _R = 3.1501 * Math.Sqrt(_K) * Math.Pow(_Pn / Liquid.Clow, 0.813) * Math.Pow(_msum / _ro_by_tatm / _Pn, 0.333);
                if (_R < 0.3)
                    _R = 0.3;

                _latexCategory.AddParagraph("\\textbf{Расчёт горизонтальных размеров зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени}");
                _latexCategory.AddParagraph("Горизонтальные размеры зоны, ограничивающей область концентраций, превышающих нижний концентрационный предел распространения пламени для паров ненагретых легковоспламеняющихся жидкостей определяется по формуле (но не менее 0,3 м):");
                _latexCategory.AddEquation($"R_{{НКПР}} = 3{{,}}1501 \\sqrt{{K}} \\left( \\frac{{P_н}}{{C_{{НКПР}}}} \\right)^{{0,813}} \\cdot \\left( \\frac{{m_п}}{{\\rho_п P_н}} \\right)^{{0,333}} = {this.StrF("R")},");
                _latexCategory.AddParagraph("где:");
                using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    tbl.AddRow(new string[] {
                        "$K$~–",
                        "коэффициент, принимаемый равным $K = T / 3600$, где $T = " + this.StrF("maxVaporingTime") + "$ -- продолжительность поступления паров ЛВЖ в открытое пространство",
                        $"${this.StrF("K")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$P_н$~–",
                        "давление насыщенных паров ЛВЖ при расчётной температуре",
                        $"${this.StrF("Pn")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$C_{{НКПР}}$~–",
                        "нижний концентрационный предел распространения пламени паров ЛВЖ",
                        $"${Liquid.Str("Clow")}$~\\%~об."
                    });
                    tbl.AddRow(new string[] {
                        "$m_п$~–",
                        "масса паров ЛВЖ, поступивших в открытое пространство",
                        $"${this.StrF("msum_without_vent")}$"
                    });
                    tbl.AddRow(new string[] {
                        "$\\rho_п$~–",
                        "плотность паров ЛВЖ при расчётной температуре ($" + this.StrF("Tatm") + "$) и атмосферном давлении (101~кПа)",
                        $"${this.StrF("ro_by_tatm")}$"
                    });
                }
            }
        }

        /// <summary>
        /// Computes the category only when the user left it unknown. A user-set G or D just writes
        /// the matching note, and any other user choice throws NotImplementedException. Custom
        /// charts are added in every case that does not throw.
        /// </summary>
        public override void UpdateCategory()
        {
            TOutdoorCategory CategoryByUser_local = CategoryByUser;
            switch (CategoryByUser_local)
            {
                case TOutdoorCategory.ocUnknown:
                    {
                        // Order matters: each call reads the fields the previous one wrote.
                        Calc_Vsum();
                        Calc_m();
                        Calc_m_vapor();

                        // Defaults for the no-vapor case, so a run with _msum of 0 reports R = 0.3
                        // and ΔP = 0 instead of values left over from an earlier run.
                        _R = 0.3;
                        _dP = 0.0;

                        if (_msum > 0)
                        {
                            Calc_R();
                            Calc_dP();
                        }

                        // Either explosion criterion makes the category A or B, split by a flash
                        // point at or below 28; burning is then not computed.
                        if (_dP > 5.0 || _R > 30)
                        {
                            Category = Liquid.Tvsp <= 28 ? TOutdoorCategory.ocA : TOutdoorCategory.ocB;
                        }
                        else
                        {
                            _QFireSphere = 0;
                            if (_bCalcQFireSphere && _msum > 0)
                            {
                                Calc_QFireSphere();
                            }

                            // The spill area becomes the fire area, which Calc_Ef turns into a
                            // diameter.
                            _Ffire = _AppLiquidEvaporationSurface.Square;
                            Calc_QBurning();
                            // Either heat flux above 4 gives V; otherwise G if the liquid is used
                            // as fuel, else D.
                            Category = _QFireSphere > 4.0 || _QBurning > 4.0 ? TOutdoorCategory.ocV :
                                IsUsedAsFuel ? TOutdoorCategory.ocG :
                                TOutdoorCategory.ocD;
                        }

                        //Пояснения к определению категории наружной установки
                        _latexCategory.AddParagraph(Resources.OutdoorCriteria1);
                        _latexCategory.AddParagraph(Resources.OutdoorCriteria2);
                        _latexCategory.AddParagraph(Resources.OutdoorCriteria3);
                        _latexCategory.AddParagraph($"Для наружной установки «{Name.ToLatexValidString()}» определены значения следующих опасных факторов пожара:");
                        // The table variable is named t and hides the temperature property t
                        // inside this block.
                        using (var t = _latexCategory.NewTable("", new double[] { 0.15, 0.75, 0.1 }))
                        {
                            t.AddRow(new string[] { "$\\Delta P = " + this.StrF("dP") + "$", Resources.dP_criteria, _dP > 5.0 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                            t.AddRow(new string[] { "$R_{НКПР} = " + this.StrF("R") + "$", Resources.R_criteria, _R > 30.0 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                            // Heat flux rows are printed only when the category was not decided by
                            // the explosion criteria, which is also the only case in which they
                            // were computed.
                            if (Category != TOutdoorCategory.ocA && Category != TOutdoorCategory.ocB)
                            {
                                t.AddRow(new string[] { "$q = " + this.StrF("QBurning") + "$", Resources.Q_criteria, _QBurning > 4.0 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                                if (_bCalcQFireSphere && _msum > 0)
                                {
                                    t.AddRow(new string[] { "$q = " + this.StrF("QFireSphere") + "$", Resources.Q_criteria_firesphere, _QFireSphere > 4.0 ? telrara.Properties.Resources.Yes : telrara.Properties.Resources.No });
                                }
                            }
                        }

                        if (Category == TOutdoorCategory.ocG)
                        {
                            _latexCategory.AddParagraph(Resources.OutdoorIsG);
                        }
                        else
                        {
                            _latexCategory.AddParagraph($"В соответствии с вышеприведёнными критериями и п.~7.3 СП~12.13130.2009 рассматриваемая установка относится к категории {Category.ToLocalizedString()}.");
                        }
                    }
                    break;
                case TOutdoorCategory.ocG:
                    _latexCategory.AddParagraph(Resources.OutdoorIsG);
                    break;
                case TOutdoorCategory.ocD:
                    _latexCategory.AddParagraph(Resources.OutdoorIsD);
                    break;
                default:
                    throw new NotImplementedException();
            }

            AddCustomChartsToReport();
        }
        /// <summary>
        /// Reads the category set by UpdateCategory, so it should run after it. D, G or use as fuel
        /// means no zone class; otherwise the flash point decides, with below 61 giving V1g and the
        /// rest P3.
        /// </summary>
        public override void UpdateClassPUE()
        {
            _latexClassPUE.AddSection("Определение класса зоны наружной установки по ПУЭ");

            if (Category == TOutdoorCategory.ocD ||
                Category == TOutdoorCategory.ocG ||
                IsUsedAsFuel)
            {
                ClassPUE = TClassPUE.cpNone;
                _latexClassPUE.AddParagraph(Resources.ClassPUE_None);
            }
            else if (Liquid.Tvsp < 61)
            {
                ClassPUE = TClassPUE.cpV1g;
                _latexClassPUE.AddParagraph(Resources.ClassPUE_V1g);
            }
            else
            {
                ClassPUE = TClassPUE.cpP3;
                _latexClassPUE.AddParagraph(Resources.ClassPUE_P3);
            }
        }

        /// <summary>
        /// Returns the enabled child evaporation surfaces as a new list; when asked, it puts the
        /// spill surface first, which orders the report tables and the vapor loops. Callers that
        /// add the spill mass separately, like Calc_m, must pass false.
        /// </summary>
        public List<IEvaporationSurface> GetEnabledSurfaces(bool bWithAppLiquid = false)
        {
            var res = getChildsCast<IEvaporationSurface>()
                .Where(c => c.IsEnabled).ToList();

            if (bWithAppLiquid)
            {
                res.Insert(0, _AppLiquidEvaporationSurface);
            }
            return res;
        }

    }
}
