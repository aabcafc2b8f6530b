/*
 * Computes how much flammable gas an apparatus and its enabled pipelines release into a room, and
 * the explosion-hazard results that follow from that mass. Each result is written as a LaTeX step
 * into the calculation report. initialize binds editable inputs and hidden report values to
 * protected fields by name. CalculateCategory syncs the temperature, then calls Calc_m to fill _m.
 * It takes Z from the gas or from Calc_ZD. It then either checks an admissible room volume for car
 * rooms or computes the excess pressure _dP and the explosive-cloud volume. UpdateClassPUE and
 * UpdateClassFZ later read the _cloudVolume and _dP left by that run. UpdatePropertiesCondition
 * keeps property visibility and read-only flags in step with pipelines, switch-off method, Z
 * method and the room's features.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using categories.BaseClasses;
using LaTeX;
using telrara.Objects;
using System.Text;
using categories.Exceptions;
using telrara.Exceptions;

namespace categories.Objects
{
    /// <summary>
    /// Extends CExplosionLoading for a gas substance. The protected fields below serve both as user
    /// inputs bound to editor properties and as intermediate results that the report prints by
    /// property name. Calculation methods therefore communicate through this shared state rather
    /// than return values.
    /// </summary>
    public class CGasLoading : CExplosionLoading, ITechApparateGas, IGasLoading
    {
        #region Атрибуты
        /// <summary>
        /// Seconds of gas inflow used as T in the ventilation factor K, but only when there are no
        /// enabled inlet pipelines; otherwise SwitchOffTime is used.
        /// </summary>
        protected double _GasDiffusionTime;
        /// <summary>
        /// Only consulted when the specificity is laboratory; it then selects the exhaust variants
        /// in UpdateClassPUE and UpdateClassFZ.
        /// </summary>
        protected bool _bWithExhaust;
        /// <summary>
        /// Gas volume leaving the apparatus, 0.01·P·V in m³; with the defaults P = 1300 kPa and V =
        /// 50 m³ this is 650 m³.
        /// </summary>
        protected double _Vapp;
        /// <summary>
        /// Volume from inlet pipelines before shut-off: the sum of q·SwitchOffTime over enabled
        /// CInPipelineGas children, 0 when there are none.
        /// </summary>
        protected double _V1t;
        /// <summary>
        /// Volume remaining in all enabled inlet and outlet pipelines after shut-off, 0.01·P·V per
        /// pipeline.
        /// </summary>
        protected double _V2t;
        /// <summary>
        /// Total released volume, _Vapp + _V1t + _V2t, which Calc_m converts to mass with
        /// _ro_by_tapp.
        /// </summary>
        protected double _Vsum;
        /// <summary>
        /// Room temperature copied in CalculateCategory after Calc_m; Calc_ZD and both pressure
        /// formulas read it, so it must be set before they run.
        /// </summary>
        protected double _roomT;
        /// <summary>
        /// Gas density at the apparatus temperature t, which may differ from the room temperature
        /// when _T_by_room is false.
        /// </summary>
        protected double _ro_by_tapp;
        /// <summary>
        /// Released mass before any ventilation reduction; _m equals it unless the room has
        /// automatic ventilation.
        /// </summary>
        protected double _msum_without_vent;
        /// <summary>
        /// Air-exchange rate per second, the room's hourly rate divided by 3600.
        /// </summary>
        protected double _A_sec;
        /// <summary>
        /// The T in K = A·T + 1: SwitchOffTime with enabled inlet pipelines, otherwise
        /// GasDiffusionTime.
        /// </summary>
        protected double _maxVaporingTime;
        protected double _K;
        /// <summary>
        /// Air velocity returned by the room. The 0.079 threshold in Calc_ZD switches delta, K3 and
        /// the C0 formula on this value.
        /// </summary>
        protected double _roomV;
        /// <summary>
        /// Gas density at room temperature, used in condition D.1, both pressure formulas and the
        /// gas-volume step.
        /// </summary>
        protected double _Rovapor;
        /// <summary>
        /// Left side of condition D.1, 100·m / (ρ·Vsv).
        /// </summary>
        protected double _D1_left;
        /// <summary>
        /// Right side of condition D.1, half the lower flammability limit Clow.
        /// </summary>
        protected double _D1_right;
        /// <summary>
        /// Tolerance factor chosen in Calc_ZD from the selected QC level and the air-velocity
        /// threshold.
        /// </summary>
        protected double _delta;
        /// <summary>
        /// Distance along the room length to the lower-limit concentration; set to 0 when the
        /// logarithm in Calc_ZD is not positive.
        /// </summary>
        protected double _Xlow;
        protected double _Ylow;
        protected double _Zlow;
        /// <summary>
        /// 0.0253 in still air (velocity ≤ 0.079) and 0.02828 otherwise; scales Zlow by room
        /// height.
        /// </summary>
        protected double _K3;
        /// <summary>
        /// Pre-exponential concentration factor from Calc_ZD. Its formula changes with the
        /// air-velocity branch.
        /// </summary>
        protected double _C0;
        /// <summary>
        /// Pairs localized display text with the TSwitchOffMethod value. Only .Value is compared in
        /// code; the Key is what the combo box shows.
        /// </summary>
        protected KeyValuePair<String, int> _SwitchOffMethod = new KeyValuePair<String, int>(categories.Properties.Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
        /// <summary>
        /// Seconds; 300 matches the time SwitchOffMethodUpdate assigns for the manual method.
        /// </summary>
        protected double _SwitchOffTime = 300;
        /// <summary>
        /// Defaults for apparatus volume (m³), absolute pressure (kPa) and temperature (°C) when
        /// the constructor arguments are null.
        /// </summary>
        protected double _V = 50;
        protected double _P = 1300;
        protected double _t = 20;
        /// <summary>
        /// While true, _t is overwritten with the room temperature in both CalculateCategory and
        /// UpdatePropertiesCondition, so any stored t is ignored.
        /// </summary>
        protected bool _T_by_room = true;
        /// <summary>
        /// NaN means the gas volume was not computed in the last run; Reset restores NaN.
        /// </summary>
        protected double _vaporVolume = double.NaN;
        /// <summary>
        /// Selects ammonia, hydrogen or laboratory handling in the class rules; csNone leaves the
        /// default classes.
        /// </summary>
        protected KeyValuePair<String, int> _ClassPUESpecificity = new KeyValuePair<String, int>(categories.Properties.Resources.csNone, (int)TClassPUESpecificity.csNone);
        /// <summary>
        /// ByAppD runs the condition D.1 path with Calc_ZD; ByTable keeps the table Z from Vapor.Z.
        /// </summary>
        protected KeyValuePair<String, int> _CalcZMethod = new KeyValuePair<String, int>(ECalcZMethod.ByAppD.ToLocalizedString(), (int)ECalcZMethod.ByAppD);
        /// <summary>
        /// The Key string also appears in the report's delta row, so it must stay identical to the
        /// matching entry in the QC combo box items.
        /// </summary>
        protected KeyValuePair<String, int> _QC = new KeyValuePair<String, int>("0,05", (int)EQC.qc_0_05);
        #endregion

        /// <summary>
        /// Keeps every field at its initializer value.
        /// </summary>
        public CGasLoading()
        : base()
        {
        }

        /// <summary>
        /// Each null argument leaves the corresponding field default. A temperature also turns off
        /// room-temperature tracking. A switch-off time also selects soAutomaticX, the only method
        /// whose time UpdatePropertiesCondition leaves editable.
        /// </summary>
        public CGasLoading(
            String name,
            IGas gas,
            Boolean isUsedAsFuel,
            Double? apparatusVolume,
            Double? pressure,
            Double? temperature,
            Double? gasDiffusionTime,
            Double? pipelinesSwitchOffTime
            )
            : base(name, gas, isUsedAsFuel)
        {
            if (apparatusVolume != null)
            {
                _V = apparatusVolume.Value;
            }
            if (pressure != null)
            {
                _P = pressure.Value;
            }
            if (temperature != null)
            {
                // Clearing the flag is required; otherwise CalculateCategory would replace the
                // supplied temperature with the room's.
                _T_by_room = false;
                _t = temperature.Value;
            }
            if (gasDiffusionTime != null)
            {
                _GasDiffusionTime = gasDiffusionTime.Value;
            }
            if (pipelinesSwitchOffTime != null)
            {
                // Written directly to the field, so SwitchOffMethodUpdate does not run and cannot
                // reset the given time to its fixed value of 3 s.
                _SwitchOffMethod = new KeyValuePair<String, int>(categories.Properties.Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX);
                _SwitchOffTime = pipelinesSwitchOffTime.Value;
            }
        }

        /// <summary>
        /// Calls the base first, then registers each property against a field named by string.
        /// Renaming a field without updating its string breaks the binding. Properties in the
        /// editable group receive Order values 10, 20, 30 … from the running counter. The final
        /// UpdatePropertiesCondition applies visibility rules to the freshly registered properties.
        /// </summary>
        override public void initialize()
        {
            base.initialize();
            // Incremented by 10 before each use, so the first ordered property gets 10.
            int order = 0;

            // Starts hidden; UpdatePropertiesCondition shows it only when
            // ExplosionMixtureCondition is emcBreakage and the room is not a car room.
            var lclassPUESpecificity = new CComboBoxProperty(
                "ClassPUESpecificity",
                this,
                "_ClassPUESpecificity")
            {
                DisplayName = categories.Properties.Resources.ClassPUESpecificity,
                Items = new Dictionary<string, int>()
                {
                    {categories.Properties.Resources.csNone, (int)TClassPUESpecificity.csNone},
                    {categories.Properties.Resources.csAmmiak, (int)TClassPUESpecificity.csAmmiak},
                    {categories.Properties.Resources.csHydrogen, (int)TClassPUESpecificity.csHydrogen},
                    {categories.Properties.Resources.csLaboratory, (int)TClassPUESpecificity.csLaboratory},
                },
                Category = "00_Identification",
                WidthEditField = 200,
                ToolTip =
                    categories.Properties.Resources.ClassPUESpecificityToolTip,
                ToolTipEx =
                    categories.Properties.Resources.ClassPUESpecificityToolTipExAmmiak1
                    + "\n"
                    + categories.Properties.Resources.ClassPUESpecificityToolTipExAmmiak2
                    + "\n"
                    + categories.Properties.Resources.ClassPUESpecificityToolTipExHydrogen1
                    + "\n"
                    + categories.Properties.Resources.ClassPUESpecificityToolTipExHydrogen2
                    + "\n"
                    + categories.Properties.Resources.ClassPUESpecificityToolTipExLaboratory1
                    + "\n"
                    + categories.Properties.Resources.ClassPUESpecificityToolTipExLaboratory2,
                isAffectsTheResult = true,
                IsVisible = false,
                OnChange = ClassPUESpecificityUpdate
            };
            addProperty(lclassPUESpecificity);

            // Hidden until the specificity is laboratory, under the same breakage and non-car-room
            // condition.
            var lbWithExhaust = new CBoolProperty(
                "bWithExhaust",
                this,
                "_bWithExhaust")
            {
                DisplayName = categories.Properties.Resources.bWithExhaust,
                ToolTip =
                    categories.Properties.Resources.bWithExhaustToolTip,
                Category = "00_Identification",
                isAffectsTheResult = true,
                IsVisible = false,
            };
            addProperty(lbWithExhaust);

            // Apparatus volume in m³; the Vapp formula multiplies it by 0.01·P.
            var lv = new CDoubleProperty(
                "V",
                this,
                "_V")
            {
                DisplayName = categories.Properties.Resources.CrashApparateVolume,
                Category = "01_Calc",
                Order = order += 10,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                MinValue = 0,
                isAffectsTheResult = true,
            };
            addProperty(lv);

            // Absolute pressure in kPa, not allowed below 101, the P0 used in the pressure
            // formulas.
            var lpressure = new CDoubleProperty(
                "P",
                this,
                "_P")
            {
                DisplayName = categories.Properties.Resources.PressureWithAtm,
                ToolTip = categories.Properties.Resources.FullPressureToolTip,
                Category = "01_Calc",
                Order = order += 10,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.mukPa,
                MinValue = 101,
                isAffectsTheResult = true,
            };
            addProperty(lpressure);

            // Toggling reruns UpdatePropertiesCondition so that t becomes read-only and follows
            // the room temperature, or becomes editable again.
            var ltemperatureByRoom = new CBoolProperty(
                "T_by_room",
                this,
                "_T_by_room")
            {
                DisplayName = categories.Properties.Resources.T_by_room,
                ToolTip = categories.Properties.Resources.GasT_by_roomToolTip,
                Category = "01_Calc",
                Order = order += 10,
                isAffectsTheResult = true,
                OnChange = (o) => UpdatePropertiesCondition()
            };
            addProperty(ltemperatureByRoom);

            // Limits are in °C; the lower bound stays above absolute zero (−273.15 °C).
            var ltemperature = new CDoubleProperty(
                "t",
                this,
                "_t")
            {
                DisplayName = categories.Properties.Resources.GasTemperature,
                Category = "01_Calc",
                Order = order += 10,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                MinValue = -272,
                MaxValue = 500,
                isInReport = true,
                isAffectsTheResult = true,
            };
            addProperty(ltemperature);

            // Hidden report-only value, filled from the room in CalculateCategory.
            var lroomT = new CDoubleProperty(
                "roomT",
                this,
                "_roomT")
            {
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                IsVisible = false
            };
            addProperty(lroomT);

            // Report-only air velocity; printed as U only when it exceeds 0.079.
            var lroomV = new CDoubleProperty(
                "roomV",
                this,
                "_roomV")
            {
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muMPerS,
                IsVisible = false
            };
            addProperty(lroomV);

            // Hidden, yet it still consumes an Order slot from the counter.
            var lro_by_tapp = new CDoubleProperty(
                "ro_by_tapp",
                this,
                "_ro_by_tapp")
            {
                DisplayName = "ro_by_tapp",
                Order = order += 10,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                IsVisible = false,
                isInReport = true
            };
            addProperty(lro_by_tapp);

            // Final visibility is set by UpdatePropertiesCondition: shown only with no inlet
            // pipelines and with automatic room ventilation, the only case where Calc_m reads it.
            var lgasDiffusionTime = new CDoubleProperty(
                "GasDiffusionTime",
                this,
                "_GasDiffusionTime")
            {
                DisplayName = categories.Properties.Resources.GasDiffusionTime,
                Category = "01_Calc",
                Order = order += 10,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(lgasDiffusionTime);

            // Changing the method runs SwitchOffMethodUpdate, which assigns the matching fixed
            // time and refreshes visibility.
            var lSwitchOffMethod = new CComboBoxProperty(
                "SwitchOffMethod",
                this,
                "_SwitchOffMethod")
            {
                DisplayName = categories.Properties.Resources.SwitchOffMethod,
                Items = new Dictionary<string, int>()
                {
                    {categories.Properties.Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined},
                    {categories.Properties.Resources.soManual, (int)TSwitchOffMethod.soManual},
                    {categories.Properties.Resources.soAutomatic120, (int)TSwitchOffMethod.soAutomatic120},
                    {categories.Properties.Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX},
                },
                Category = "02_Calc",
                isAffectsTheResult = true,
                OnChange = SwitchOffMethodUpdate
            };
            addProperty(lSwitchOffMethod);

            // Read-only here by default; UpdatePropertiesCondition unlocks it only for
            // soAutomaticX and hides it for soNotDefined.
            var lswitchOffTime = new CDoubleProperty(
                "SwitchOffTime",
                this,
                "_SwitchOffTime")
            {
                DisplayName = categories.Properties.Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "02_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(lswitchOffTime);

            // Changing the method reruns UpdatePropertiesCondition, because QC is shown only for
            // ByAppD.
            var lbCalcZMethod = new CComboBoxProperty(
                "CalcZMethod",
                this,
                "_CalcZMethod")
            {
                Category = "02_Calc",
                DisplayName = "Определение коэффициента Z",
                OnChange = (o) => UpdatePropertiesCondition(),
                isAffectsTheResult = true
            };
            lbCalcZMethod.Items.Add(ECalcZMethod.ByAppD.ToLocalizedString(), (int)ECalcZMethod.ByAppD);
            lbCalcZMethod.Items.Add(ECalcZMethod.ByTable.ToLocalizedString(), (int)ECalcZMethod.ByTable);
            addProperty(lbCalcZMethod);

            // The keys use a decimal comma and must match the Key of the default _QC pair; the
            // selected Key is printed into the report.
            var lqC = new CComboBoxProperty(
                "QC",
                this,
                "_QC")
            {
                DisplayName = "Q(C > ̅C)",
                ToolTip = categories.Properties.Resources.QCToolTip,
                Items = new Dictionary<string, int>()
                {
                    {"0,1", (int)EQC.qc_0_1},
                    {"0,05", (int)EQC.qc_0_05},
                    {"0,01", (int)EQC.qc_0_01},
                    {"0,003", (int)EQC.qc_0_003},
                    {"0,001", (int)EQC.qc_0_001},
                    {"0,000001", (int)EQC.qc_0_000001},
                },
                Category = "02_Calc",
                isAffectsTheResult = true,
            };
            addProperty(lqC);

            // This property and the ones that follow are hidden and exist so the report can format
            // intermediate results by name with Str and StrF.
            var lVapp = new CDoubleProperty(
                "Vapp",
                this,
                "_Vapp")
            {
                DisplayName = "Va",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(lVapp);

            var lV1t = new CDoubleProperty(
                "V1t",
                this,
                "_V1t")
            {
                DisplayName = "V1t",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(lV1t);

            var lV2t = new CDoubleProperty(
                "V2t",
                this,
                "_V2t")
            {
                DisplayName = "V2t",
                isInReport = true,
                Format = "0.####",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(lV2t);

            var lVsum = new CDoubleProperty(
                "Vsum",
                this,
                "_Vsum")
            {
                DisplayName = "Vsum",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(lVsum);

            // Bound to _m, the same field as m_for_Z. After Calc_m it already holds the
            // ventilation-reduced mass when ventilation applies.
            var lmsum_with_vent = new CDoubleProperty(
                "msum_with_vent",
                this,
                "_m")
            {
                DisplayName = "msum_with_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(lmsum_with_vent);

            var lmsum_without_vent = new CDoubleProperty(
                "msum_without_vent",
                this,
                "_msum_without_vent")
            {
                DisplayName = "msum_without_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(lmsum_without_vent);

            var lAsec = new CDoubleProperty(
                "A_sec",
                this,
                "_A_sec")
            {
                DisplayName = "A_sec",
                isInReport = true,
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muPerS,
                IsVisible = false
            };
            addProperty(lAsec);

            var lmaxVaporingTime = new CDoubleProperty(
                "maxVaporingTime",
                this,
                "_maxVaporingTime")
            {
                DisplayName = "maxVaporingTime",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                IsVisible = false
            };
            addProperty(lmaxVaporingTime);

            var lK = new CDoubleProperty(
                "K",
                this,
                "_K")
            {
                DisplayName = "K",
                isInReport = true,
                Format = "0.##",
                IsVisible = false
            };
            addProperty(lK);

            // A second report name for _m, so the same value can be cited as the mass used for Z.
            var lm_for_Z = new CDoubleProperty(
                "m_for_Z",
                this,
                "_m")
            {
                DisplayName = "m_for_Z",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(lm_for_Z);

            var lRovapor = new CDoubleProperty(
                "Rovapor",
                this,
                "_Rovapor")
            {
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                IsVisible = false
            };
            addProperty(lRovapor);

            var lD1_left = new CDoubleProperty(
                "D1_left",
                this,
                "_D1_left")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercent,
                IsVisible = false
            };
            addProperty(lD1_left);

            var lD1_right = new CDoubleProperty(
                "D1_right",
                this,
                "_D1_right")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercent,
                IsVisible = false
            };
            addProperty(lD1_right);

            var lC0 = new CDoubleProperty(
                "C0",
                this,
                "_C0")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercentOfVolume,
                IsVisible = false
            };
            addProperty(lC0);

            var lXlow = new CDoubleProperty(
                "Xlow",
                this,
                "_Xlow")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                IsVisible = false
            };
            addProperty(lXlow);

            var lYlow = new CDoubleProperty(
                "Ylow",
                this,
                "_Ylow")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                IsVisible = false
            };
            addProperty(lYlow);

            var lZlow = new CDoubleProperty(
                "Zlow",
                this,
                "_Zlow")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                IsVisible = false
            };
            addProperty(lZlow);

            var lK3 = new CDoubleProperty(
                "K3",
                this,
                "_K3")
            {
                isInReport = true,
                Format = "0.#####",
                IsVisible = false
            };
            addProperty(lK3);

            var ldelta = new CDoubleProperty(
                "delta",
                this,
                "_delta")
            {
                isInReport = true,
                Format = "0.##",
                IsVisible = false
            };
            addProperty(ldelta);

            // Bound to _vaporVolume, which stays NaN unless the gas-volume step in
            // CalculateCategory runs.
            var lVaporVolume = new CDoubleProperty(
                "VaporVolume",
                this,
                "_vaporVolume")
            {
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(lVaporVolume);

            // Applies the visibility rules once all properties exist; getProperty calls in that
            // method need every name registered above.
            UpdatePropertiesCondition();
        }

        public override String getDefaultName()
        {
            return categories.Properties.Resources.GasLoading;
        }

        #region Реализация IGasLoading

        /// <summary>
        /// The setter goes through setPropertyValue by property name instead of writing the field
        /// directly.
        /// </summary>
        public KeyValuePair<String, int> SwitchOffMethod
        {
            get
            {
                return this._SwitchOffMethod;
            }
            set
            {
                setPropertyValue("SwitchOffMethod", value);
            }
        }

        /// <summary>
        /// Maps the chosen method to a fixed time: manual 300 s, automatic-120 120 s, automatic-X 3
        /// s as an editable starting value. soNotDefined leaves the time as it was. Visibility is
        /// then refreshed.
        /// </summary>
        private void SwitchOffMethodUpdate(Object obj)
        {
            var xswitchOffTime = getProperty("SwitchOffTime");
            // Assumes the sender is the combo-box property, whose value is the enum's int.
            var xswitchOffMethod = (TSwitchOffMethod)((CComboBoxProperty)obj).getValue().Value;
            if (xswitchOffMethod == TSwitchOffMethod.soManual)
            {
                xswitchOffTime.setValue(300);
            }
            else if (xswitchOffMethod == TSwitchOffMethod.soAutomatic120)
            {
                xswitchOffTime.setValue(120);
            }
            else if (xswitchOffMethod == TSwitchOffMethod.soAutomaticX)
            {
                xswitchOffTime.setValue(3);
            }
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// The getter throws PropertyIsNotDefinedException when any IInPipeline child exists,
        /// enabled or not, and no method is chosen. Calc_m reads it only when enabled inlet
        /// pipelines exist, so a missing method stops the calculation there. Without pipelines, the
        /// stored time is returned whatever the method.
        /// </summary>
        public Double SwitchOffTime
        {
            get
            {
                if (getChildsCast<IInPipeline>().Any())
                {
                    if (SwitchOffMethod.Value == (int)TSwitchOffMethod.soNotDefined)
                    {
                        throw new PropertyIsNotDefinedException(getProperty("SwitchOffMethod"));
                    }
                }
                return _SwitchOffTime;
            }
            set
            {
                setPropertyValue("SwitchOffTime", value);
            }
        }

        public Double V
        {
            get
            {
                return this._V;
            }
            set
            {
                setPropertyValue("V", value);
            }
        }

        public Double P
        {
            get
            {
                return this._P;
            }
            set
            {
                setPropertyValue("P", value);
            }
        }

        public Double t
        {
            get
            {
                return this._t;
            }
            set
            {
                setPropertyValue("t", value);
            }
        }

        /// <summary>
        /// Substance viewed as IVapor, null if the substance does not implement it. The Z, density,
        /// Clow and H lookups in the calculations go through this property.
        /// </summary>
        public IVapor Vapor
        {
            get
            {
                return (Substance as IVapor);
            }
        }

        /// <summary>
        /// Unlike the other properties, the setter writes the field directly instead of going
        /// through setPropertyValue.
        /// </summary>
        public Double GasDiffusionTime
        {
            get
            {
                return _GasDiffusionTime;
            }
            set
            {
                _GasDiffusionTime = value;
            }
        }

        public IGas Gas
        {
            get
            {
                return Substance as IGas;
            }
        }
        #endregion 

        #region Переопределяемые методы
        /// <summary>
        /// Picks the alphabetically first gas by SubstanceName from the model's substance manager.
        /// Returns false, leaving Substance unchanged, when no gas exists.
        /// </summary>
        public override Boolean TrySelectSubstanceFromExisting()
        {
            var xs = _model.getFirstObject<ISubstanceManager>().getChildsCast<IGas>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (xs != null)
            {
                Substance = xs;
                return true;
            }
            else
            {
                return false;
            }
        }

        public KeyValuePair<String, int> ClassPUESpecificity
        {
            get
            {
                return _ClassPUESpecificity;
            }
            set
            {
                setPropertyValue("ClassPUESpecificity", value);
            }
        }

        /// <summary>
        /// The specificity changes which properties are visible (bWithExhaust), so the rules are
        /// re-applied.
        /// </summary>
        protected void ClassPUESpecificityUpdate(Object obj)
        {
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Read-only alias for _m, the mass after any ventilation reduction.
        /// </summary>
        protected Double m_vapor
        {
            get
            {
                return _m;
            }
        }

        /// <summary>
        /// Расчет Z и D.
        /// </summary>
        /// <param name="room"></param>
        protected void Calc_ZD(CRoom room)
        {

            // Fixed coefficients for combustible gases, printed in the report as 1.1314 and 1.
            const double K1 = 1.1314;
            const double K2 = 1;
            // Collects the room's explanation of how the air velocity was obtained; it is appended
            // to the report before C0.
            StringBuilder xs = new StringBuilder();

            // Must precede the switch, since four QC levels and K3 depend on whether this velocity
            // exceeds 0.079.
            _roomV = room.GetAirVelocity(xs);
            // Any QC value without a case gives delta = NaN.
            switch ((EQC)_QC.Value)
            {
                case EQC.qc_0_1:
                    _delta = 1.29;
                    break;
                case EQC.qc_0_05:
                    _delta = (_roomV <= 0.079)? 1.38 : 1.37;
                    break;
                case EQC.qc_0_01:
                    _delta = (_roomV <= 0.079) ? 1.53 : 1.52;
                    break;
                case EQC.qc_0_003:
                    _delta = (_roomV <= 0.079) ? 1.63 : 1.62;
                    break;
                case EQC.qc_0_001:
                    _delta = 1.7;
                    break;
                case EQC.qc_0_000001:
                    _delta = (_roomV <= 0.079)? 2.04 : 2.03;
                    break;
                default:
                    _delta = double.NaN;
                    break;
            }
            _K3 = (_roomV <= 0.079) ? 0.0253 : 0.02828;

            _latexCategory.AppendLine(xs.ToString());

            _latexCategory.AddParagraph("Определение предэкспоненциального множителя $C_0$:");
            // In still air, C0 = 3770·m/(ρ·Vsv). For example, m = 10 kg, ρ = 1.8 kg/m³ and Vsv =
            // 500 m³ give 37700/1.8/500 ≈ 41.89. ρ is read at _roomT, so CalculateCategory must
            // set _roomT before calling this method.
            if (_roomV <= 0.079)
            {
                _C0 = 3770 * _m / Vapor.getRo(_roomT) / room.Vsv;
                _latexCategory.AddEquation("C_0 = 3{,}77 \\cdot 10^3 \\cdot \\frac{m}{\\rho_г V_{св}} = " + this.Str("C0") + ",");
            }
            else
            {
                // With moving air, C0 = 300·m/(ρ·Vsv·U), so a higher velocity U lowers C0.
                _C0 = 300 * _m / Vapor.getRo(_roomT) / room.Vsv / _roomV;
                _latexCategory.AddEquation("C_0 = 300 \\cdot \\frac{m}{\\rho_г V_{св} U} = " + this.Str("C0") + ",");
            }
            _latexCategory.AddParagraph("где:");
            using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                ltable.AddRow("$m$~–", "масса горючего газа", $"${this.StrF(nameof(m))}$");
                ltable.AddRow($"$\\rho_г$~–", "плотность газа", $"${this.StrF("Rovapor")}$");
                ltable.AddRow($"$V_{{св}}$~–", "свободный объём помещения", $"${room.StrF(nameof(room.Vsv))}$");
                // Adds the U row only in the moving-air branch, matching the formula used.
                if (_roomV > 0.079)
                {
                    ltable.AddRow($"$U$~–", "подвижность воздушной среды", $"${this.StrF("roomV")}$");
                }
            }

            // Ratio δ·C0/Clow. Continuing the example with δ = 1.38 and Clow = 5 gives 57.81/5 ≈
            // 11.56.
            var xK1K2_delta_C0_Clow = _delta * _C0 / Vapor.Clow;
            // Guards the logarithm. Together with the next test, any ratio ≤ 1 sets all three
            // distances to 0, as the report states.
            if (xK1K2_delta_C0_Clow <= 0)
            {
                _Xlow = _Ylow = _Zlow = 0;
            }
            else
            {
                var xln_K1K2_delta_ = Math.Log(xK1K2_delta_C0_Clow);
                if (xln_K1K2_delta_ <= 0)
                {
                    _Xlow = _Ylow = _Zlow = 0;
                }
                else
                {
                    // Square root of K2·ln(ratio); ln 11.56 ≈ 2.448 gives ≈ 1.5645.
                    var xpow = Math.Pow(K2 * xln_K1K2_delta_, 0.5);
                    // With L = 20 m: 1.1314·20·1.5645 ≈ 35.4 m. Zlow uses K3 and the height, for
                    // example 0.0253·4·1.5645 ≈ 0.158 m.
                    _Xlow = K1 * room.Length * xpow;
                    _Ylow = K1 * room.Width * xpow;
                    _Zlow = _K3 * room.Height * xpow;
                }
            }

            _latexCategory.AddParagraph("Определение расстояний $Х_{НКПР}$, $Y_{НКПР}$ и $Z_{НКПР}$:");
            _latexCategory.AddEquation("Х_{НКПР} = K_1 L " + @"\left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)" + "^{0{,}5} = " + this.Str("Xlow") + ",");
            _latexCategory.AddEquation("Y_{НКПР} = K_1 S " + @"\left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)" + "^{0{,}5} = " + this.Str("Ylow") + ",");
            _latexCategory.AddEquation("Z_{НКПР} = K_3 H " + @"\left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)" + "^{0{,}5} = " + this.Str("Zlow") + ",");
            _latexCategory.AddParagraph("где:");
            using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                ltable.AddRow($"$K_1$~–", $"коэффициент, принимаемый для горючих газов равным 1,1314", $"$1{{,}}1314$");
                ltable.AddRow($"$K_2$~–", $"коэффициент, принимаемый для горючих газов равным 1", $"$1$");
                ltable.AddRow($"$K_3$~–", $"коэффициент, принимаемый равным 0,0253 для горючих газов при отсутствии подвижности воздушной среды; 0,02828 -- для горючих газов при подвижности воздушной среды", $"${this.StrF("K3")}$");
                ltable.AddRow($"$L$~–", $"длина помещения", $"${room.StrF(nameof(room.Length))}$");
                ltable.AddRow($"$S$~–", $"ширина помещения", $"${room.StrF(nameof(room.Width))}$");
                ltable.AddRow($"$H$~–", $"высота помещения", $"${room.StrF(nameof(room.Height))}$");
                ltable.AddRow($"$\\delta$~–", $"допустимые отклонения концентрации при заданном уровне значимости $Q(C > \\overline{{C}}) = " + _QC.Key.ToLatexEquationString() + "$", $"${this.StrF("delta")}$");
            }
            _latexCategory.AddParagraph("При отрицательных значениях логарифмов расстояния $Х_{НКПР}$, $Y_{НКПР}$ и $Z_{НКПР}$ принимаются равными 0.");

            // Common factor 0.005·ρ·(C0 + Clow/δ)/m; the branch below multiplies it by the cloud's
            // geometric size. Example: 0.005·1.8·(41.89 + 3.62)/10 ≈ 0.041.
            _Zresult = 0.005 * Vapor.getRo(_roomT) * (_C0 + Vapor.Clow / _delta) / _m;
            // The ellipsoid formula π·X·Y·Z applies only when the cloud fits within half of both
            // room dimensions. Otherwise floor area times Zlow is used; X = 35.4 > 10 sends the
            // example to the else branch.
            if (_Xlow <= room.Length / 2 && _Ylow <= room.Width / 2)
            {
                _Zresult *= Math.PI * _Xlow * _Ylow * _Zlow;
                // Formatted before the cap on purpose, so the report shows the uncapped value
                // followed by "≈ 1".
                var xzresult = this.Str("Zresult")
                    + (_Zresult > 1 ? " ≈ 1" : "");
                // Z cannot exceed 1.
                if (_Zresult > 1) _Zresult = 1;
                _latexCategory.AddParagraph("Коэффициент $Z$ участия в горении горючего газа при $X_{НКПР} \\leqslant L/2$ и $Y_{НКПР} \\leqslant S/2$ определяется по формуле:");
                _latexCategory.AddEquation("Z = \\frac{5 \\cdot 10^{-3} \\pi }{m} \\rho_г \\left( C_0 + \\frac{C_{НКПР}}{\\delta} \\right) X_{НКПР} Y_{НКПР} Z_{НКПР} = " + xzresult + ".");
            }
            else
            {
                // Example: F = 200 m² gives 0.041·200·0.158 ≈ 1.30, which is reported as "≈ 1" and
                // stored as 1.
                _Zresult *= room.Square * _Zlow;
                var xzresult = this.Str("Zresult")
                    + (_Zresult > 1 ? " ≈ 1" : "");
                if (_Zresult > 1) _Zresult = 1;
                _latexCategory.AddParagraph("Коэффициент $Z$ участия в горении горючего газа при $X_{НКПР} > L/2$ и~(или) $Y_{НКПР} > S/2$ определяется по формуле:");
                _latexCategory.AddEquation("Z = \\frac{5 \\cdot 10^{-3}}{m} \\rho_г \\left( C_0 + \\frac{C_{НКПР}}{\\delta} \\right) F Z_{НКПР} = " + xzresult + ",");
                _latexCategory.AddParagraph("где $F = " + room.StrF(nameof(room.Square)) + "$ -- площадь пола помещения.");
            }
        }
        #endregion 

        #region Методы IObjectModel

        /// <summary>
        /// Icon file name for this object type.
        /// </summary>
        public override String ImageName
        {
            get
            {
                return "GasLoading.png";
            }
        }

        #endregion

        #region Виртуальные методы расчетов

        /// <summary>
        /// Fills _m and writes the mass section of the report. Only enabled CInPipelineGas and
        /// COutPipelineGas children count. The mass uses the apparatus temperature t, so
        /// CalculateCategory updates t before calling this. With automatic room ventilation, _m is
        /// divided by K.
        /// </summary>
        protected virtual void Calc_m(CRoom room)
        {
            // Disabled pipelines are excluded here, whereas SwitchOffTime and
            // UpdatePropertiesCondition consider every IInPipeline child.
            var xInPipelines = getChildsCast<CInPipelineGas>().Where(p => p.IsEnabled).ToList();
            var xOutPipelines = getChildsCast<COutPipelineGas>().Where(p => p.IsEnabled).ToList();

            _latexCategory.AddParagraph("\\textbf{Определение массы газа, вышедшего из аппарата при аварии}");
            // Only the report wording differs; the volume terms below are already 0 without
            // pipelines.
            if (xInPipelines.Any() || xOutPipelines.Any())
            {
                _latexCategory.AddParagraph("Происходит авария аппарата «" + Name.ToLatexValidString() + "». Все содержимое аппарата поступает в окружающее пространство, происходит одновременно утечка газа из трубопроводов, питающих аппарат по прямому и обратному потокам.");
            }
            else
            {
                _latexCategory.AddParagraph("Происходит авария аппарата «" + Name.ToLatexValidString() + "». Все содержимое аппарата поступает в окружающее пространство.");
            }

            // Example: defaults P = 1300 kPa and V = 50 m³ give 650 m³.
            _Vapp = 0.01 * P * V;

            _latexCategory.AddParagraph($"Объём газа, вышедшего из аппарата, определяется по формуле $V_a=0{{,}}01PV$ и составляет ${this.StrF("Vapp")}$.");

            // Pipelines with a calculated flow recompute q first, adding their own report text, so
            // that _V1t uses a current q.
            foreach (var xpipeline in xInPipelines)
            {
                if (xpipeline.QValueOption == Properties.PropertyValueOption.Calculated)
                {
                    xpipeline.CalculateQ(_latexCategory);
                }
            }
            // Example: q = 0.01 m³/s and SwitchOffTime = 120 s give 1.2 m³. With no inlet
            // pipelines, DefaultIfEmpty yields 0 and SwitchOffTime is never read.
            _V1t = xInPipelines.Select(p => p.q * SwitchOffTime).DefaultIfEmpty(0.0).Sum();

            // The flow column is added only when inlet pipelines exist; outlet rows then get a
            // dash so every row matches the header count.
            if (xInPipelines.Count + xOutPipelines.Count > 0)
            {
                List<String> xheaders = new List<String> { "Трубопровод", "Внутренний диаметр, м", "Длина, м", "Объем, м³", "Абс. давление газа, кПа" };
                if (xInPipelines.Count > 0) xheaders.Add("Расход, м³/с");

                using (var ltable = _latexCategory.NewTable("Характеристики трубопроводов:", xheaders.Count))
                {
                    ltable.AddRow(xheaders);
                    foreach (var xInPipeline in xInPipelines)
                    {
                        ltable.AddRow(
                            xInPipeline.Name.ToLatexValidString(),
                            $"${xInPipeline.Str(nameof(xInPipeline.d))}$",
                            $"${xInPipeline.Str(nameof(xInPipeline.L))}$",
                            $"${xInPipeline.V.ToString("0.####").ToLatexEquationString()}$",
                            $"${xInPipeline.Str(nameof(xInPipeline.P))}$",
                            $"${xInPipeline.Str(nameof(xInPipeline.q))}$");
                    }
                    foreach (var xOutPipeline in xOutPipelines)
                    {
                        List<String> xcolumns = new List<String>
                        {
                            xOutPipeline.Name.ToLatexValidString(),
                            $"${xOutPipeline.Str(nameof(xOutPipeline.d))}$",
                            $"${xOutPipeline.Str(nameof(xOutPipeline.L))}$",
                            $"${xOutPipeline.V.ToString("0.####").ToLatexEquationString()}$",
                            $"${xOutPipeline.Str(nameof(xOutPipeline.P))}$",
                        };
                        if (xInPipelines.Count > 0) xcolumns.Add("–");
                        ltable.AddRow(xcolumns);
                    }
                }
            }

            if (_V1t > 0)
            {
                _latexCategory.AddParagraph($"Объём газа, вышедшего до отключения трубопроводов, определяется по формуле $V_{{1т}} = \\sum qT$ и составляет ${this.StrF("V1t")}$.");
            }

            // Each pipeline contributes 0.01·P·V from its own pressure and volume; for example P =
            // 300 kPa and V = 0.5 m³ give 1.5 m³.
            _V2t = xInPipelines.Select(p => 0.01 * p.P * p.V).DefaultIfEmpty(0).Sum()
                + xOutPipelines.Select(p => 0.01 * p.P * p.V).DefaultIfEmpty(0).Sum();

            if (_V2t > 0)
            {
                _latexCategory.AddParagraph($"Объём газа, вышедшего после отключения трубопроводов, определяется по формуле $V_{{2т}} = 0{{,}}01 \\pi \\sum P \\left( r^2 \\cdot L \\right)$ и составляет ${this.StrF("V2t")}$.");
            }

            _Vsum = _Vapp + _V1t + _V2t;

            // The total is reported only when pipelines add something; otherwise it equals Vapp,
            // which is already printed.
            if (_V1t > 0 || _V2t > 0)
            {
                _latexCategory.AddParagraph($"Таким образом, суммарный объём газа, вышедшего в окружающее пространство, составляет ${this.StrF("Vsum")}$.");
            }

            // Requires the substance to be CGas. Density is taken at apparatus temperature t, so
            // 651.2 m³ at 0.7 kg/m³ would be about 455.8 kg.
            _ro_by_tapp = (Substance as CGas).getRo(t);
            _msum_without_vent = _Vsum * _ro_by_tapp;
            // _m holds the unventilated mass unless the ventilation block below replaces it.
            _m = _msum_without_vent;
            _latexCategory.AddParagraph($"При плотности газа, равной $\\rho_{{{this.Str(nameof(t))}}} = {this.StrF("ro_by_tapp")}$, масса вышедшего газа составляет ${this.StrF("msum_without_vent")}$.");

            if (room.HaveAutomaticVentilation)
            {
                _latexCategory.AddParagraph(categories.Properties.Resources.Ventilation_ToReport_1);
                _latexCategory.AddParagraph(categories.Properties.Resources.Ventilation_ToReport_2);

                // Converts the hourly air-exchange rate to a per-second rate, for example 8/3600 ≈
                // 0.00222 s⁻¹.
                _A_sec = room.A_hour / 3600.0;
                // Pipeline-fed apparatus use the shut-off time as the inflow duration; otherwise
                // the diffusion time is used.
                _maxVaporingTime = xInPipelines.Any() ? SwitchOffTime : GasDiffusionTime;
                // Example: 0.00222·120 + 1 ≈ 1.267, so 455.8 kg becomes about 359.8 kg.
                _K = _A_sec * _maxVaporingTime + 1;
                _m = _msum_without_vent / _K;
                _latexCategory.AddParagraph($"Коэффициент $K$ определяется по формуле:");
                _latexCategory.AddEquation($"K = AT + 1 = " + this.StrF("K") + ",");
                _latexCategory.AddParagraph($"где $А = {this.StrF("A_sec")}$ -- кратность воздухообмена, создаваемого аварийной вентиляцией; $T = {this.StrF("maxVaporingTime")}$ -- продолжительность поступления горючих газов и паров легковоспламеняющихся и горючих жидкостей в объём помещения.");
                _latexCategory.AddParagraph("Масса газа , поступившего в помещение, с учётом работы аварийной вентиляции составляет $" + this.StrF("msum_with_vent") + "$.");
            }
        }
        #endregion

        #region Категорирование

        /// <summary>
        /// Returns the gas and cloud volumes to NaN. Until a new run computes _cloudVolume, the
        /// hydrogen and laboratory cloud tests in UpdateClassPUE compare against NaN, evaluate
        /// false, and fall through to cpV1a.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _vaporVolume = double.NaN;
            _cloudVolume = double.NaN;
        }

        /// <summary>
        /// Ordering matters here. t must follow the room before Calc_m, Calc_m must fill _m before
        /// Z, and _roomT and _Rovapor must be set before Calc_ZD. The result is either an
        /// admissible-volume check for car rooms or _dP for other rooms, with report text at every
        /// step.
        /// </summary>
        protected override void CalculateCategory(IPlacement placement)
        {
            var xRoom = placement.getObjectCast<CRoom>();

            if (_T_by_room)
            {
                _t = xRoom.T;
            }

            // Produces _m, which is used in every step below.
            Calc_m(xRoom);

            _roomT = xRoom.T;
            // Table Z at temperature t. It is kept when the table method is chosen or when
            // condition D.1 or the room-proportion test fails; Calc_ZD replaces it.
            _Zresult = Vapor.Z(t);
            _Rovapor = Vapor.getRo(_roomT);

            _latexCategory.AddParagraph("\\textbf{Расчёт коэффициента Z участия в горении горючего газа}");

            if ((ECalcZMethod)_CalcZMethod.Value == ECalcZMethod.ByTable)
            {
                _latexCategory.AddParagraph($"Коэффициент $Z$ принимается по таблице А.1 СП~12: $Z = {this.Str("Zresult")}$.");
            }
            else
            {
                /*Расчет Zрасч*/
                _D1_left = 100 * _m / _Rovapor / xRoom.Vsv;
                // Example: m = 10, ρ = 1.8, Vsv = 500 give 1000/1.8/500 ≈ 1.11 on the left; Clow =
                // 5 gives 2.5 here, so the condition holds.
                _D1_right = 0.5 * Vapor.Clow;
                // True means the calculated-Z path is allowed, subject to the room-proportion test
                // below.
                bool xflag_TrueRoom_False_Object = _D1_left < _D1_right;

                _latexCategory.AddParagraph("Проверка условия Д.1:");
                _latexCategory.AddEquation("\\frac{100m}{\\rho_г V_{св}} < 0{{,}}5 C_{{НКПР}},");
                _latexCategory.AddParagraph("где:");
                using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    ltable.AddRow($"$m$~–", "масса горючего вещества", "$" + this.StrF(nameof(m)) + "$");
                    ltable.AddRow($"$\\rho_г$~–", "плотность газа", "$" + this.StrF("Rovapor") + "$");
                    ltable.AddRow($"$V_{{св}}$~–", "свободный объём помещения", "$" + xRoom.StrF(nameof(xRoom.Vsv)) + "$");
                    ltable.AddRow($"$C_{{НКПР}}$~–", $"нижний концентрационный предел распространения пламени", "$" + Vapor.Str(nameof(Vapor.Clow)) + "$ \\% об.");
                }

                if (xflag_TrueRoom_False_Object)
                {
                    _latexCategory.AddParagraph($"${this.Str("D1_left")} < {this.Str("D1_right")}$ -- условие Д.1 выполняется.");
                    // Longer side over shorter side, for example 20 × 10 gives 2. Calc_ZD runs
                    // only when this ratio is at most 5.
                    double k = Math.Max(xRoom.Length, xRoom.Width) / Math.Min(xRoom.Width, xRoom.Length);
                    if (k <= 5)
                    {
                        _latexCategory.AddParagraph(String.Format($"Отношение длины помещения к ширине составляет {{0:0.##}} ≤ 5. Условие выполняется.", k));
                        Calc_ZD(xRoom);
                    }
                    else
                    {
                        _latexCategory.AddParagraph(String.Format($"Отношение длины помещения к ширине составляет {{0:0.##}} > 5. Условие не выполняется.", k));
                        _latexCategory.AddParagraph($"Коэффициент $Z$ принимается по таблице А.1 СП~12: $Z = {this.Str("Zresult")}$.");
                    }
                }
                else
                {
                    _latexCategory.AddParagraph($"${this.Str("D1_left")} \\geqslant {this.Str("D1_right")}$ -- условие Д.1 не выполняется.");
                    _latexCategory.AddParagraph($"Коэффициент $Z$ принимается по таблице А.1 СП~12: $Z = {this.Str("Zresult")}$.");
                }
            }

            // Car rooms skip the pressure calculation. _dP is set to 0, and classes are assigned
            // here because UpdateClassPUE and UpdateClassFZ return early for these rooms.
            if (xRoom.RoomFeature == RoomFeature.CarService)
            {
                _latexCategory.AddParagraph("\\textbf{Расчёт допустимого объёма помещения}");

                _latexCategory.AddParagraph("Согласно п.6.11 СП~364.1311500, помещение для хранения и обслуживания автомобилей следует относить к пожароопасным категориям. При этом свободный объём помещения должен превышать допустимый.");

                _dP = 0;
                // Example: m = 10, H = 50 and Z = 0.5 give 100·10·50·0.5/5.58 ≈ 4480.3 m³.
                double xVadm = 100 * _m * this.Substance.H * _Zresult / 5.58;
                String xstrVadm = $"{xVadm:0.#}".ToLatexEquationString() + "~\\text{" + telrara.Properties.Resources.muM3 + "}";

                _latexCategory.AddParagraph("Допустимый объём помещения определяется по формуле:");
                _latexCategory.AddEquation($"V_{{доп}} = \\frac{{100 \\cdot m \\cdot H_т \\cdot Z}}{{5{{,}}58}} = {xstrVadm},");
                _latexCategory.AddParagraph("где:");
                using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    ltable.AddRow($"$m$~–", "масса горючего газа", $"${this.StrF(nameof(m))}$");
                    ltable.AddRow($"$H_т$~–", "удельная теплота сгорания топлива", $"${Substance.StrF(nameof(Substance.H))}$");
                    ltable.AddRow($"$Z$~–", "коэффициент участия горючего вещества во взрыве", $"${this.StrF("Zresult")}$");
                }

                // A free volume below the admissible value requires the listed protective measures
                // and sets classes cpV1a and cz2a; otherwise both classes are cleared.
                if (xRoom.Vsv < xVadm)
                {
                    _latexCategory.AddParagraph($"Так как свободный объём помещения (${xRoom.StrF(nameof(xRoom.Vsv))}$) меньше допустимого (${xstrVadm}$), помещение должно быть оборудовано (п.6.12 СП~364.1311500):");
                    _latexCategory.AddParagraph($"– непрерывно действующей системой автоматического контроля загазованности, сблокированной с включением общеобменной и аварийной вентиляции;");
                    _latexCategory.AddParagraph($"– аварийной вентиляцией кратностью, определяемой расчётом, но не менее 5 объёмов в час с 100\\% резервированием вентиляторов;");
                    _latexCategory.AddParagraph($"– электроснабжением аварийной вентиляции по первой категории надёжности;");
                    _latexCategory.AddParagraph($"– взрывозащищённым электрооборудованием, соответствующим зоне 2 класса;");
                    _latexCategory.AddParagraph($"– легкосбрасываемыми конструкциями из расчёта 0,05~м² на 1~м³ помещения.");

                    ClassPUE = TClassPUE.cpV1a;
                    ClassFZ = TClassFZ.cz2a;
                }
                else
                {
                    _latexCategory.AddParagraph($"Так как свободный объём помещения (${xRoom.StrF(nameof(xRoom.Vsv))}$) больше допустимого (${xstrVadm}$), мероприятия, перечисленные в п.6.12 СП~364.1311500, допускается не предусматривать.");

                    ClassPUE = TClassPUE.cpNone;
                    ClassFZ = TClassFZ.czNone;
                }
            }
            else if (xRoom.RoomFeature == RoomFeature.CarParking)
            {
                // Parking rooms use a different coefficient and always clear the classes below,
                // whatever the volume comparison shows.
                _latexCategory.AddParagraph("\\textbf{Расчёт допустимого объёма помещения}");

                _latexCategory.AddParagraph("Согласно п.~7.19 СП~551.1311500.2026, помещения хранения автомобилей с наличием газобаллонных автомобилей следует относить к пожароопасным категориям. При этом свободный объём помещения должен быть не менее допустимого.");

                _dP = 0;
                // Example: 17.92·10·50·0.5 = 4480 m³.
                double xVadm = 17.92 * _m * this.Substance.H * _Zresult;
                String xstrVadm = $"{xVadm:0.#}".ToLatexEquationString() + "~\\text{" + telrara.Properties.Resources.muM3 + "}";

                _latexCategory.AddParagraph("Допустимый объём помещения определяется по формуле:");
                _latexCategory.AddEquation($"V_{{доп}} = 17{{,}}92 \\cdot m \\cdot H_т \\cdot Z = {xstrVadm},");
                _latexCategory.AddParagraph("где:");
                using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    ltable.AddRow($"$m$~–", "масса газа, которая может поступить в помещение при аварии топливной системы автомобиля", $"${this.StrF(nameof(m))}$");
                    ltable.AddRow($"$H_т$~–", "удельная теплота сгорания топлива", $"${Substance.StrF(nameof(Substance.H))}$");
                    ltable.AddRow($"$Z$~–", "коэффициент участия топлива во взрыве", $"${this.StrF("Zresult")}$");
                }

                if (xRoom.Vsv < xVadm)
                {
                    _latexCategory.AddParagraph($"Так как свободный объём помещения (${xRoom.StrF(nameof(xRoom.Vsv))}$) меньше допустимого (${xstrVadm}$), помещение должно быть оборудовано (п.~7.19 СП~551.1311500.2026):");
                    _latexCategory.AddParagraph($"– непрерывно действующей системой автоматического контроля загазованности с установкой сигнализаторов до взрывоопасных концентраций газов и паров, сблокированных с системой аварийной вентиляции при достижении концентрации горючих газов и паров выше 0,1 нижнего концентрационного предела распространения пламени;");
                    _latexCategory.AddParagraph($"– аварийной вентиляцией кратностью, определяемой расчётом, но не менее 5~объёмов в~час со~100\\%-ным резервированием вентиляторов;");
                    _latexCategory.AddParagraph($"– электроснабжением аварийной вентиляции по первой категории надёжности электроснабжения.");
                }
                else
                {
                    _latexCategory.AddParagraph($"Так как свободный объём помещения (${xRoom.StrF(nameof(xRoom.Vsv))}$) не менее допустимого (${xstrVadm}$), помещение следует относить к пожароопасным категориям.");
                }
                // Applied after both branches, so for parking the comparison affects only report
                // text.
                ClassPUE = TClassPUE.cpNone;
                ClassFZ = TClassFZ.czNone;
            }
            else
            {
                // General rooms compute the excess explosion pressure _dP in kPa, which
                // UpdateClassFZ later compares with 5.
                _latexCategory.AddParagraph("\\textbf{Расчёт избыточного давления взрыва}");

                // A CSingleGas has Pmax and stoichiometric concentration C and uses the first
                // formula; other substances use the heat-of-combustion formula.
                CSingleGas xgas = Substance as CSingleGas;

                if (xgas != null)
                {
                    // (Pmax − 101)·100·m·Z/(Vsv·ρ·C·3). Example: Pmax = 800, m = 10, Z = 0.5, Vsv
                    // = 500, ρ = 1.8, C = 9.5 give 699·500/25650 ≈ 13.6 kPa.
                    _dP = (xgas.Pmax - 101) * (100 * m * _Zresult) / (xRoom.Vsv * _Rovapor * xgas.C * 3);

                    _latexCategory.AddParagraph("Избыточное давление взрыва $\\Delta P$ для индивидуальных горючих веществ, состоящих из атомов С, Н, О, N, Сl, Вr, I, F определяется по формуле:");
                    _latexCategory.AddEquation(@"\Delta P = \left( P_{max} - P_0 \right) \frac{mZ}{V_{св}\rho_{г{,}п}} \cdot \frac{100}{C_{ст}} \cdot \frac{1}{K_н} = " + $"{this.StrF(nameof(dP))},");
                    _latexCategory.AddParagraph("где:");
                    using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                    {
                        ltable.AddRow($"$P_{{max}}$~–", "максимальное давление, развиваемое при сгорании стехиометрической газовоздушной или паровоздушной смеси в замкнутом объёме", $"${xgas.StrF(nameof(xgas.Pmax))}$");
                        ltable.AddRow($"$P_0$~–", "начальное давление", $"$101 кПа$");
                        ltable.AddRow($"$m$~–", "масса горючего вещества", "$" + this.StrF(nameof(m)) + "$");
                        ltable.AddRow($"$Z$~–", "коэффициент участия горючих веществ в горении", $"${this.StrF("Zresult")}$");
                        ltable.AddRow($"$V_{{св}}$~–", "свободный объём помещения", "$" + xRoom.StrF(nameof(xRoom.Vsv)) + "$");
                        ltable.AddRow($"$\\rho_{{г{{,}}п}}$~–", $"плотность газа или пара при расчётной температуре ($" + this.StrF("roomT") + "$)", $"${this.StrF("Rovapor")}$");
                        ltable.AddRow($"$C_{{ст}}$~–", $"стехиометрическая концентрация ГГ или паров ЛВЖ и ГЖ $(100 / (1 + 4{{,}}84 \\cdot {xgas.Str(nameof(xgas.beta))}))$", $"${xgas.Str(nameof(xgas.C))}$~\\%~об.");
                        ltable.AddRow($"$K_н$~–", $"коэффициент, учитывающий негерметичность помещения и неадиабатичность процесса горения", $"$3$");
                    }
                }
                else
                {
                    // m·H·10⁶·P0·Z/(Vsv·ρair·Cp·(T0 + 273)·Kн) with P0 = 101, Cp = 1010 and Kн =
                    // 3. Adding 273 converts the room temperature to kelvin.
                    _dP = m * Vapor.H * 1e+6 * 101 * _Zresult / ((xRoom.Vsv) * xRoom.Ro * 1010 * (_roomT + 273) * 3);

                    _latexCategory.AddParagraph("Избыточное давление взрыва $\\Delta P$ для веществ, не являющихся индивидуальным горючим веществом, состоящим из атомов С, Н, О, N, Сl, Вr, I, F, определяется по формуле:");
                    _latexCategory.AddEquation(@"\Delta P = \frac{m H_т P_0 Z \cdot 10^6}{V_{св}\rho_в C_p (T_0 + 273)} \cdot \frac{1}{K_н} = " + $"{this.StrF(nameof(dP))},");
                    _latexCategory.AddParagraph("где:");
                    using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                    {
                        ltable.AddRow($"$m$~–", "масса горючего вещества", "$" + this.StrF(nameof(m)) + "$");
                        ltable.AddRow($"$H_т$~–", $"теплота сгорания", $"${Substance.StrF(nameof(Substance.H))}$");
                        ltable.AddRow($"$P_0$~–", "начальное давление", $"$101 кПа$");
                        ltable.AddRow($"$Z$~–", "коэффициент участия горючих веществ в горении", $"${this.StrF("Zresult")}$");
                        ltable.AddRow($"$V_{{св}}$~–", "свободный объём помещения", "$" + xRoom.StrF(nameof(xRoom.Vsv)) + "$");
                        ltable.AddRow($"$\\rho_в$~–", $"плотность воздуха при расчётной температуре ($" + this.StrF("roomT") + "$)", $"${xRoom.StrF(nameof(xRoom.Ro))}$");
                        ltable.AddRow($"$C_p$~–", "теплоёмкость воздуха", "$1010 Дж/(кг \\cdot К)$");
                        ltable.AddRow($"$T_0$~–", $"начальная температура воздуха", $"${this.StrF("roomT")}$");
                        ltable.AddRow($"$K_н$~–", $"коэффициент, учитывающий негерметичность помещения и неадиабатичность процесса горения", $"$3$");
                    }
                }

                // Adds a report note only; the fuel flag's effect on classes is in UpdateClassPUE
                // and UpdateClassFZ.
                if (_dP <= 5 && IsUsedAsFuel)
                {
                    _latexCategory.AddParagraph("Горючий газ сжигается в качестве топлива.");
                }

                // The cloud volume is computed only when the user has not fixed the room category;
                // otherwise _cloudVolume stays NaN from Reset.
                if (xRoom.CategoryByUser == TRoomCategory.rcUnknown)
                {
                    if (xRoom.RoomFeature == RoomFeature.None || xRoom.RoomFeature == RoomFeature.CarParking && ClassPUE == TClassPUE.cpV1a)
                    {
                        // Example: m = 10, Z = 0.5, ρ = 1.8 give about 2.78 m³ of gas.
                        _vaporVolume = m * _Zresult / _Rovapor;
                        // Dividing by Clow in % vol gives the explosive-mixture volume, for
                        // example 2.78·100/5 ≈ 55.6 m³.
                        _cloudVolume = _vaporVolume * 100 / Vapor.Clow;

                        _latexCategory.AddParagraph("\\textbf{Определение объёма взрывоопасной смеси}");
                        _latexCategory.AddParagraph("Объём газа:");
                        _latexCategory.AddEquation($"V_г = mZ / \\rho_г = " + this.StrF("VaporVolume") + ",");
                        _latexCategory.AddParagraph("где:");
                        using (var ltable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                        {
                            ltable.AddRow($"$m$~–", "масса горючего вещества", "$" + this.StrF(nameof(m)) + "$");
                            ltable.AddRow($"$Z$~–", $"коэффициент участия горючих веществ в горении", $"${this.StrF("Zresult")}$");
                            ltable.AddRow($"$\\rho_г$~–", $"плотность газа при расчётной температуре", $"${this.StrF("Rovapor")}$");
                        }

                        _latexCategory.AddParagraph("Объём взрывоопасной смеси:");
                        _latexCategory.AddEquation($"V_{{В.О.С.}} = V_г \\cdot 100 / C_{{НКПР}} = " + this.StrF("CloudVolume") + ",");
                        _latexCategory.AddParagraph("где $C_{НКПР} = " + Vapor.Str(nameof(Vapor.Clow)) + "$~\\% об. -- нижний концентрационный предел распространения пламени.");

                        // Compares with 5 % of free volume, 25 m³ for Vsv = 500, the same
                        // threshold UpdateClassPUE applies.
                        _latexCategory.AddParagraph("Объём взрывоопасной смеси " + (_cloudVolume > 0.05 * xRoom.Vsv ? "превышает" : "не превышает") + " 5\\% свободного объёма помещения.");
                    }
                }
            }
        }

        #endregion

        #region Определение классов по ПУЭ и ФЗ

        /// <summary>
        /// A gas burned as fuel gets cpNone without a report paragraph. Car rooms keep the class
        /// set in CalculateCategory. Otherwise the first matching rule wins and the result is
        /// described in the report.
        /// </summary>
        public override void UpdateClassPUE(IPlacement placement)
        {
            if (IsUsedAsFuel)
            {
                ClassPUE = TClassPUE.cpNone;
            }
            else
            {
                IRoom room = placement.getObjectCast<IRoom>();

                if (room.RoomFeature == RoomFeature.CarService || room.RoomFeature == RoomFeature.CarParking)
                {
                    // чтобы не переопределять, дополнительный класс Вг в экзе задан по умолчанию для гаражей и подразумевается, что он был подтвержден в ходе расчета
                    return;
                }

                // Checks run in priority order: working-mode mixture, then ammonia regardless of
                // cloud size, then hydrogen and laboratory only with a cloud of at most 5 % of
                // free volume, else cpV1a.
                if (ExplosionMixtureCondition == TExplosionMixtureCondition.emcWorking)
                    ClassPUE = TClassPUE.cpV1;
                else 
                if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csAmmiak)
                    ClassPUE = TClassPUE.cpV1b_Ammiak;
                else
                if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csHydrogen && _cloudVolume <= 0.05 * room.Vsv)
                    ClassPUE = TClassPUE.cpV1b_Hydrogen;
                else
                if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csLaboratory && _cloudVolume <= 0.05 * room.Vsv)
                {
                    // Exhaust selects the unclassified laboratory variant; without exhaust the
                    // laboratory-specific class is used.
                    if (_bWithExhaust)
                    {
                        ClassPUE = TClassPUE.cpNone_LaboratoryExhaust;
                    }
                    else
                    {
                        ClassPUE = TClassPUE.cpV1b_Laboratory;
                    }
                }
                else
                    ClassPUE = TClassPUE.cpV1a;

                _latexClassPUE.AddParagraph(this.ClassPUE.GetDescriptionInLatex());
            }
        }

        /// <summary>
        /// Mirrors UpdateClassPUE but tests _dP ≤ 5 instead of cloud size. The fuel flag matters
        /// only in the working-mode case. The description is appended to the same report section as
        /// the PUE class.
        /// </summary>
        public override void UpdateClassFZ(IPlacement placement)
        {
            IRoom room = placement.getObjectCast<IRoom>();

            if (room.RoomFeature == RoomFeature.CarService || room.RoomFeature == RoomFeature.CarParking)
            {
                // чтобы не переопределять, дополнительный класс Вг в экзе задан по умолчанию для гаражей и подразумевается, что он был подтвержден в ходе расчета
                return;
            }

            if (ExplosionMixtureCondition == TExplosionMixtureCondition.emcWorking)
            {
                // Working-mode mixtures get cz2a when burned as fuel and cz1a otherwise.
                ClassFZ = IsUsedAsFuel ? TClassFZ.cz2a : TClassFZ.cz1a;
            }
            else if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csAmmiak)
            {
                ClassFZ = TClassFZ.cz2b_Ammiak;
            }
            else if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csHydrogen && _dP <= 5)
            {
                ClassFZ = TClassFZ.cz2b_Hydrogen;
            }
            else if (ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csLaboratory && _dP <= 5)
            {
                if (_bWithExhaust)
                {
                    ClassFZ = TClassFZ.czNone_LaboratoryExhaust;
                }
                else
                {
                    ClassFZ = TClassFZ.cz2b_Laboratory;
                }
            }
            else
            {
                ClassFZ = TClassFZ.cz2a;
            }

            _latexClassPUE.AddParagraph(this.ClassFZ.GetDescriptionInLatex());
        }

        /// <summary>
        /// Returns 12 whatever Hparam is.
        /// </summary>
        public override Double GetLmin(Double Hparam = 0)
        {
            return 12;
        }

        #endregion

        #region Обработка изменения свойств

        /// <summary>
        /// Rules that need no room run first. Outside a room, the composite variant finishes the
        /// update. Inside a room, car rooms clear the fuel flag and hide fuel, group and mixture
        /// options, and t follows the room temperature when _T_by_room is set. The base update runs
        /// last.
        /// </summary>
        public override void UpdatePropertiesCondition(Boolean bWithChilds = false)
        {
            // Counts every IInPipeline child, enabled or not, unlike Calc_m.
            var xHaveInPipelines = getChildsCast<IInPipeline>().Any();

            var lgasDiffusionTime = getProperty("GasDiffusionTime");
            lgasDiffusionTime.IsVisible = !xHaveInPipelines;

            var lswitchOffTime = getProperty("SwitchOffTime");
            // Only the automatic-X method lets the user edit the time; other methods get fixed
            // values from SwitchOffMethodUpdate.
            lswitchOffTime.IsReadOnly = SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX;
            lswitchOffTime.IsVisible = SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined;

            var lqC = getProperty("QC");
            // delta and the QC level are used only by Calc_ZD, which runs only with ByAppD.
            lqC.IsVisible = (ECalcZMethod)_CalcZMethod.Value == ECalcZMethod.ByAppD;

            var xroom = getObjectCast<IRoom>();
            if (xroom == null)
            {
                UpdatePropertiesConditionWhenInComposite(bWithChilds);
                return;
            }

            var xIsAuto = (xroom.RoomFeature == RoomFeature.CarService || xroom.RoomFeature == RoomFeature.CarParking);
            // Writes the field directly, so a car room silently turns off fuel use and keeps it
            // off.
            _IsUsedAsFuel = _IsUsedAsFuel && !xIsAuto;

            var lIsUsedAsFuel = getProperty("IsUsedAsFuel");
            lIsUsedAsFuel.IsVisible = !xIsAuto;

            var lvappearance = getProperty("isInGroupDP");
            lvappearance.IsVisible = !xIsAuto;

            var ltemperature = getProperty("t");
            ltemperature.IsVisible = true;
            // When following the room, t stays visible but read-only and is refreshed from the
            // room right away.
            ltemperature.IsReadOnly = _T_by_room;
            if (_T_by_room)
            {
                _t = xroom.T;
            }

            // Narrows the earlier no-pipeline visibility to rooms with automatic ventilation, the
            // only case where Calc_m reads the diffusion time.
            lgasDiffusionTime.IsVisible = lgasDiffusionTime.IsVisible && xroom.HaveAutomaticVentilation;

            getProperty("ExplosionMixtureCondition").IsVisible = !xIsAuto;
            getProperty("ClassPUESpecificity").IsVisible = !xIsAuto && this.ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage;
            getProperty("bWithExhaust").IsVisible = !xIsAuto && this.ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage && this.ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csLaboratory;

            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Without a room, t is hidden rather than read-only when it follows the room, and the
        /// car-room conditions are skipped.
        /// </summary>
        private void UpdatePropertiesConditionWhenInComposite(Boolean bWithChilds)
        {
            getProperty("t").IsVisible = !_T_by_room;

            getProperty("ClassPUESpecificity").IsVisible = this.ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage;
            getProperty("bWithExhaust").IsVisible = this.ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage && this.ClassPUESpecificity.Value == (Int32)TClassPUESpecificity.csLaboratory;

            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// A new parent can change the room and its features, so the rules are re-applied after the
        /// base has linked the parent.
        /// </summary>
        override public void afterSetParent()
        {
            base.afterSetParent();
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Adding a pipeline changes diffusion-time visibility and the switch-off requirement, so
        /// the rules run before the base handling.
        /// </summary>
        override protected void afterAddChild(IObject child)
        {
            UpdatePropertiesCondition();
            base.afterAddChild(child);
        }

        /// <summary>
        /// Removing the last inlet pipeline makes the diffusion time relevant again, so visibility
        /// is refreshed.
        /// </summary>
        override public void afterRemoveChild()
        {
            UpdatePropertiesCondition();
            base.afterRemoveChild();
        }

        #endregion
    }
}
