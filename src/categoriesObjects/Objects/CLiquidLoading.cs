/*
 * Models a flammable liquid load that is either in a room or inside an apparatus. From its own
 * inputs and its child pipelines and evaporation surfaces, it computes the liquid volume and mass
 * released in an accident, the vapor mass with and without emergency ventilation, the coefficient
 * Z, the excess explosion pressure and the explosive-cloud volume. Each step also writes
 * explanatory LaTeX text for the report. CalculateCategory runs Calc_Vsum, Calc_m and
 * Calc_m_vapor, then finds Z from the table or through TryCalcZD and Calc_ZD, then the pressure.
 * UpdateClassPUE and UpdateClassFZ later read the private result fields (_Pn, _maxVaporingTime,
 * _m_for_Z, _dP, _cloudVolume), so the steps must run in that order. initialize registers the
 * editor and report properties, bound to fields by name, and UpdatePropertiesCondition shows or
 * hides them from the flash point, the temperatures, the spraying flags and the room features.
 */
using telrara.Exceptions;
using telrara.Objects;
using categories.BaseClasses;
using categories.Exceptions;
using System.Collections.Generic;
using System.Text;
using LaTeX;
using System.Linq;
using categories.Properties;
using System;

namespace categories.Objects
{
    /// <summary>
    /// Топливо (в том числе углеводороды, замасленная ветошь и т.д.)
    /// </summary>
    public class CLiquidLoading : CExplosionLoading, ITechApparateLiquid, ITechApparateVapor, ILiquidLoading
    {
        /// <summary>
        /// Read only by UpdateClassPUE and UpdateClassFZ, where it picks the
        /// laboratory-with-exhaust classes. Its checkbox is shown only for a laboratory whose
        /// mixture condition is breakage and whose flash point is below 61.
        /// </summary>
        private bool _bWithExhaust = false;
        /// <summary>
        /// When true, Calc_m clips the spill area to the placement's own area instead of the area
        /// of the enclosing room.
        /// </summary>
        private bool _isLimitedByPlacement = false;
        /// <summary>
        /// Enables the spray mass and spray duration inputs. Together with _isCanBeAerosol, it lets
        /// vapor be counted even when the liquid is below its flash point.
        /// </summary>
        private bool _bWithSpraying = false;
        /// <summary>
        /// Количество газа, выброшенного из-за аварии
        /// </summary>
        private double _Vapp = 0;
        /// <summary>
        /// Объём жидкости вышедшей до отключения
        /// </summary>
        private double _V1t = 0;
        /// <summary>
        /// Объём жидкости вышедшей после отключения
        /// </summary>
        private double _V2t = 0;

        /// <summary>
        /// Полный объём вышедшей жидкости
        /// </summary>
        private double _Vsum = 0;

        /// <summary>
        /// Интенсивность испарения W
        /// </summary>
        private double _W = 0;

        /// <summary>
        /// Давление насыщенных паров жидкости при расчётной температуре t, кПа
        /// </summary>
        private double _Pn = 0;

        /// <summary>
        /// Скорость воздушного потока
        /// </summary>
        private double _Nu = 0;

        /// <summary>
        /// Удельная теплота испарения жидкости
        /// </summary>
        private double _L = 0;

        /// <summary>
        /// Масса паров жидкости без учёта вентиляции
        /// </summary>
        private double _m_vapor_without_vent = 0;

        /// <summary>
        /// Масса паров жидкости с учётом вентиляции
        /// </summary>
        private double _m_vapor_with_vent = 0;

        /// <summary>
        /// Масса жидкости, испарившейся с поверхности распыления, с учётом вентиляции
        /// </summary>
        private double _m_spray_with_vent = 0;

        /// <summary>
        /// Суммарная масса жидкости, испарившейся без учёта вентиляции
        /// </summary>
        private double _msum_without_vent = 0;

        /// <summary>
        /// Суммарная масса жидкости, испарившейся с учётом вентиляции
        /// </summary>
        private double _msum_with_vent = 0;
        /// <summary>
        /// Air exchange rate per second, set as room.A_hour / 3600 only when the room has automatic
        /// ventilation. For example, 8 exchanges per hour give about 0.00222 per second.
        /// </summary>
        private double _A_sec = 0;
        /// <summary>
        /// Longest evaporation time over all enabled surfaces, replaced by the spraying time when
        /// spraying lasts longer. It feeds K for ventilation and K2 in Calc_ZD.
        /// </summary>
        private double _maxVaporingTime = 0;
        /// <summary>
        /// Ventilation divisor K = A_sec * T + 1. The vapor and spray masses are divided by it, so
        /// it is at least 1 when the room is ventilated.
        /// </summary>
        private double _K = 0;
        /// <summary>
        /// Set in Calc_ZD as _maxVaporingTime / 3600, so a full hour of evaporation gives K2 = 1.
        /// </summary>
        private double _K2 = 0;
        /// <summary>
        /// Set in Calc_ZD to 0.04714 when the air velocity is at most 0.079 and to 0.3536
        /// otherwise. It scales the room height into the vertical reach Z_НКПР.
        /// </summary>
        private double _K3 = 0;
        /// <summary>
        /// Saturated vapor concentration in percent by volume, computed in Calc_ZD as 100 * Pn /
        /// 101.
        /// </summary>
        private double _Cn = 0;
        /// <summary>
        /// Pre-exponential concentration factor from Calc_ZD. It depends on Cn, the vapor mass, the
        /// vapor density and the free room volume.
        /// </summary>
        private double _C0 = 0;
        /// <summary>
        /// Vapor mass that enters Z, the explosion pressure and the cloud volume. Below the flash
        /// point it is only the ventilated spray mass; otherwise it is the total ventilated mass.
        /// </summary>
        private double _m_for_Z = 0;

        /// <summary>
        /// Keeps every field default: both volumes at 50, a temperature of 20 that follows the
        /// room, and a switch-off time of 300 s with the switch-off method not defined.
        /// </summary>
        public CLiquidLoading() : base()
        {
        }

        /// <summary>
        /// A null argument leaves the matching field at its default, so callers can pass only the
        /// values they know.
        /// </summary>
        public CLiquidLoading(string name, ILiquid liquid, bool isUsedAsFuel, double? apparatusVolume, double? fullVolume, double? temperature, double? pipelinesSwitchOffTime) : base(name, liquid, isUsedAsFuel)
        {
            if(apparatusVolume != null)
            {
                // Only the apparatus volume is set here; the released volume is derived from it
                // later in Calc_Vsum.
                _V = (double)apparatusVolume;
            }

            // A missing full volume falls back to the apparatus volume. If both are null, the
            // default of 50 stays.
            if(fullVolume != null)
            {
                _FullVolume = (double)fullVolume;
            }
            else
            {
                if (apparatusVolume != null)
                {
                    _FullVolume = (double)apparatusVolume;
                }
            }

            // An explicit temperature unties the liquid from the room temperature, so
            // UpdatePropertiesCondition and CalculateCategory stop overwriting _t.
            if(temperature != null)
            {
                _T_by_room = false;
                _t = (double)temperature;
            }


            // A switch-off time selects the automatic method with a given time; the pair is built
            // from the soAutomaticX resource and the value 2. The time is written straight to the
            // field, bypassing setPropertyValue, so SwitchOffMethodUpdate is not involved.
            if(pipelinesSwitchOffTime != null)
            {
                _SwitchOffMethod = new KeyValuePair<string, int>(Resources.soAutomaticX, 2);
                _SwitchOffTime = (double)pipelinesSwitchOffTime;
            }
        }

        /// <summary>
        /// Registers every property by name, bound to a private field, and groups them by the
        /// category strings. The later part registers report-only outputs that stay hidden in the
        /// editor and are referred to by name in StrF calls.
        /// </summary>
        public override void initialize()
        {
            // The base properties must exist first, because UpdatePropertiesCondition below looks
            // up base-owned properties such as IsUsedAsFuel, isInGroupDP and
            // ExplosionMixtureCondition.
            base.initialize();

            // Hidden until UpdatePropertiesCondition finds a flash point below 61, breakage
            // conditions and a room that is not a car parking or car service.
            CComboBoxProperty ClassPUESpecificity = new CComboBoxProperty("ClassPUESpecificity", this, "_ClassPUESpecificity")
            {
                DisplayName = Resources.ClassPUESpecificity,
                Category = "00_Identification",
                WidthEditField = 200,
                ToolTip = Resources.ClassPUESpecificityToolTip,
                ToolTipEx = Resources.ClassPUESpecificityToolTipExLaboratory1 + "\n" + Resources.ClassPUESpecificityToolTipExLaboratory2,
                isAffectsTheResult = true,
                IsVisible = false,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            // Each item pairs a display text with the enum value cast to int; code elsewhere
            // compares only the int part of the stored pair.
            ClassPUESpecificity.Items.Add(Resources.csNone, (int)TClassPUESpecificity.csNone);
            ClassPUESpecificity.Items.Add(Resources.csLaboratory, (int)TClassPUESpecificity.csLaboratory);
            addProperty(ClassPUESpecificity);

            // Hidden by default; shown only when the laboratory specificity is chosen.
            CBoolProperty bWithExhaust = new CBoolProperty("bWithExhaust", this, "_bWithExhaust")
            {
                DisplayName = Resources.bWithExhaust,
                ToolTip = Resources.bWithExhaustToolTip,
                Category = "00_Identification",
                isAffectsTheResult = true,
                IsVisible = false
            };
            addProperty(bWithExhaust);

            // The released apparatus volume in m³. Only a lower bound of 0 is enforced here.
            CDoubleProperty V = new CDoubleProperty("V", this, "_V")
            {
                DisplayName = Resources.CrashApparateVolume, 
                Category = "01_Calc",
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muM3,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(V);

            // The volume used for the total combustible mass in FullMassForCategoryV. Calc_m
            // reports it separately only when it exceeds V or when pipelines add volume.
            CDoubleProperty FullVolume = new CDoubleProperty("FullVolume", this, "_FullVolume")
            {
                DisplayName = Resources.FullVolume,
                ToolTip = Resources.FullVolumeToolTip,
                Category = "01_Calc",
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muM3,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(FullVolume);

            // Toggling recomputes visibility, because while this is set the temperature field is
            // read-only and is refreshed from the room.
            CBoolProperty T_by_room = new CBoolProperty("T_by_room", this, "_T_by_room")
            {
                DisplayName = Resources.T_by_room,
                ToolTip = Resources.LiquidT_by_roomToolTip,
                Category = "01_Calc",
                isAffectsTheResult = true,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            addProperty(T_by_room);

            // Accepted range is -272 to 800 degrees. A change re-evaluates the visibility of Ct,
            // the aerosol option and the Z method, which all depend on t.
            CDoubleProperty t = new CDoubleProperty("t", this, "_t")
            {
                DisplayName = Resources.LiquidTemperature,
                Category = "01_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                MinValue = -272,
                MaxValue = 800,
                isAffectsTheResult = true,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            addProperty(t);

            // Choosing the user option makes Pn visible for manual entry. Calc_m_vapor then keeps
            // whatever Pn holds instead of computing it from the Antoine or Suchkov formula.
            CComboBoxProperty VaporPressureFormulaType = new CComboBoxProperty("VaporPressureFormulaType", this, "_VaporPressureFormulaType")
            {
                DisplayName = Resources.VaporPressureFormulaType,
                Category = "01_Calc",
                isAffectsTheResult = true,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            VaporPressureFormulaType.Items.Add(Resources.VaporPressureAntoine, (int)TVaporPressureFormulaType.vpAntione);
            VaporPressureFormulaType.Items.Add(Resources.VaporPressureSuchkov, (int)TVaporPressureFormulaType.vpSuchkov);
            VaporPressureFormulaType.Items.Add(Resources.VaporPressureUser, (int)TVaporPressureFormulaType.vpUser);
            addProperty(VaporPressureFormulaType);

            // Acts both as a report output and, for the user option, as an input. No range is set,
            // so any value entered is used as is.
            CDoubleProperty Pn = new CDoubleProperty("Pn", this, "_Pn")
            {
                DisplayName = Resources.VaporPressure,
                ToolTip = Resources.VaporPressureToolTip,
                Category = "01_Calc",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.mukPa,
                IsVisible = false
            };
            addProperty(Pn);

            // Used only for liquids hotter than the room, in the hot-liquid vapor formula.
            // Accepted range is 200 to 50000.
            CDoubleProperty Ct = new CDoubleProperty("Ct", this, "_Ct")
            {
                DisplayName = Resources.CtLiquid,
                ToolTip = Resources.CtLiquidToolTip,
                Category = "01_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muJPerKgK,
                MinValue = 200,
                MaxValue = 50000,
                isAffectsTheResult = true
            };
            addProperty(Ct);

            // The public property has only a getter, so edits reach the value only through this
            // field binding. It becomes _maxVaporingTime for hot liquids.
            CDoubleProperty HotLiquidVaporingTime = new CDoubleProperty("HotLiquidVaporingTime", this, "_HotLiquidVaporingTime")
            {
                DisplayName = Resources.DurationOfEvaporation,
                isInReport = true,
                IsVisible = false,
                Category = "01_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(HotLiquidVaporingTime);
            // Changing the method presets the switch-off time in SwitchOffMethodUpdate.
            CComboBoxProperty SwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, "_SwitchOffMethod")
            {
                DisplayName = Resources.SwitchOffMethod,
                Category = "02_Calc",
                isAffectsTheResult = true,
                OnChange = x => SwitchOffMethodUpdate()
            };
            SwitchOffMethod.Items.Add(Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
            SwitchOffMethod.Items.Add(Resources.soManual, (int)TSwitchOffMethod.soManual);
            SwitchOffMethod.Items.Add(Resources.soAutomatic120, (int)TSwitchOffMethod.soAutomatic120);
            SwitchOffMethod.Items.Add(Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX);
            addProperty(SwitchOffMethod);

            // Starts read-only; UpdatePropertiesCondition makes it editable only for the
            // automatic-with-given-time method.
            CDoubleProperty SwitchOffTime = new CDoubleProperty("SwitchOffTime", this, "_SwitchOffTime")
            {
                DisplayName = Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "02_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true,
            };
            addProperty(SwitchOffTime);

            CBoolProperty isLimitedByPlacement = new CBoolProperty("isLimitedByPlacement", this, "_isLimitedByPlacement")
            {
                DisplayName = Resources.SquareLimitedByPlacement,
                ToolTip = Resources.SquareLimitedByPlacementToolTip,
                Category = "01_Calc",
                isAffectsTheResult = true
            };
            addProperty(isLimitedByPlacement);

            // Toggling re-evaluates the visibility of the spray mass, the spray time and the
            // aerosol option.
            CBoolProperty bWithSpraying = new CBoolProperty("bWithSpraying", this, "_bWithSpraying")
            {
                DisplayName = Resources.bWithSprayingToolTip,
                Category = "02_Calc",
                isAffectsTheResult = true,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            addProperty(bWithSpraying);

            // Input spray vapor mass, default 0.5 kg. It is added to the total only in the
            // spraying cases that Calc_m_vapor accepts.
            CDoubleProperty m_spray_without_vent = new CDoubleProperty("m_spray_without_vent", this, "_m_spray_without_vent")
            {
                DisplayName = Resources.SprayMassLong,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(m_spray_without_vent);

            // Spraying duration, default 300 s. It replaces _maxVaporingTime when it is longer.
            CDoubleProperty Tspraying = new CDoubleProperty("Tspraying", this, "_Tspraying")
            {
                DisplayName = Resources.SprayingTime,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true
            };
            addProperty(Tspraying);

            // Offered only while spraying and while t is below the flash point. An exception while
            // reading the flash point also makes it visible.
            CBoolProperty isCanBeAerosol = new CBoolProperty("isCanBeAerosol", this, "_isCanBeAerosol")
            {
                DisplayName = Resources.isCanBeAerosol,
                Category = "02_Calc",
                isAffectsTheResult = true,
                OnChange = x => UpdatePropertiesCondition(false)
            };
            addProperty(isCanBeAerosol);

            // ByAppD lets TryCalcZD run the detailed calculation in Calc_ZD. ByTable keeps the
            // value of Z preset in CalculateCategory.
            CComboBoxProperty CalcZMethod = new CComboBoxProperty("CalcZMethod", this, "_CalcZMethod")
            {
                Category = "02_Calc",
                DisplayName = "Определение коэффициента Z",
                OnChange = x => UpdatePropertiesCondition(false),
                isAffectsTheResult = true
            };
            CalcZMethod.Items.Add(ECalcZMethodExtentions.ToLocalizedString(ECalcZMethod.ByAppD), (int)ECalcZMethod.ByAppD);
            CalcZMethod.Items.Add(ECalcZMethodExtentions.ToLocalizedString(ECalcZMethod.ByTable), (int)ECalcZMethod.ByTable);
            addProperty(CalcZMethod);

            // The display labels use decimal commas. The chosen entry sets delta in Calc_ZD, and
            // it is shown only when the detailed Z method is selected.
            CComboBoxProperty QC = new CComboBoxProperty("QC", this, "_QC")
            {
                DisplayName = "Q(C > ̅C)",
                ToolTip = Resources.QCToolTip,
                Category = "02_Calc",
                isAffectsTheResult = true
            };
            QC.Items.Add("0,1", (int)EQC.qc_0_1);
            QC.Items.Add("0,05", (int)EQC.qc_0_05);
            QC.Items.Add("0,01", (int)EQC.qc_0_01);
            QC.Items.Add("0,003", (int)EQC.qc_0_003);
            QC.Items.Add("0,001", (int)EQC.qc_0_001);
            QC.Items.Add("0,000001", (int)EQC.qc_0_000001);
            addProperty(QC);

            // From here on the properties are hidden outputs, filled during the calculation and
            // printed in the report through StrF/Str by these names.
            CDoubleProperty Vapp = new CDoubleProperty("Vapp", this, "_Vapp")
            {
                DisplayName = "Va",
                isInReport = true,
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(Vapp);

            CDoubleProperty V1t = new CDoubleProperty("V1t", this, "_V1t")
            {
                DisplayName = "V1t",
                isInReport = true,
                Format = "0.####",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(V1t);

            CDoubleProperty V2t = new CDoubleProperty("V2t", this, "_V2t")
            {
                DisplayName = "V2t",
                isInReport = true,
                Format = "0.####",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(V2t);

            CDoubleProperty Vsum = new CDoubleProperty("Vsum", this, "_Vsum")
            {
                DisplayName = "Vsum",
                isInReport = true,
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muM3,
                IsVisible = false
            };
            addProperty(Vsum);


            // Bound to the spill-surface object rather than to this load, so the report reads the
            // spill mass straight from _AppLiquidEvaporationSurface.
            CDoubleProperty m_liquid_app = new CDoubleProperty("m_liquid_app", _AppLiquidEvaporationSurface, "_Mass")
            {
                DisplayName = "m_liquid_app",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(m_liquid_app);

            // Also bound to the spill surface; Calc_m writes the clipped spill area there.
            CDoubleProperty square_liquid_app = new CDoubleProperty("square_liquid_app", _AppLiquidEvaporationSurface, "_Square")
            {
                DisplayName = "square_liquid_app",
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muM2,
                IsVisible = false
            };
            addProperty(square_liquid_app);

            CDoubleProperty W = new CDoubleProperty("W", this, "_W")
            {
                DisplayName = "W",
                isInReport = true,
                Format = "0.########",
                MeasureUnit = telrara.Properties.Resources.muKgPerM2s,
                IsVisible = false
            };
            addProperty(W);

            CDoubleProperty Nu = new CDoubleProperty("Nu", this, "_Nu")
            {
                DisplayName = "Nu",
                isInReport = true,
                Format = "0.#",
                IsVisible = false
            };
            addProperty(Nu);

            CDoubleProperty L = new CDoubleProperty("L", this, "_L")
            {
                DisplayName = "L",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muJPerKg,
                IsVisible = false
            };
            addProperty(L);

            CDoubleProperty m_vapor_without_vent = new CDoubleProperty("m_vapor_without_vent", this, "_m_vapor_without_vent")
            {
                DisplayName = "m_vapor_without_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(m_vapor_without_vent);

            CDoubleProperty m_vapor_with_vent = new CDoubleProperty("m_vapor_with_vent", this, "_m_vapor_with_vent")
            {
                DisplayName = "m_vapor_with_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(m_vapor_with_vent);


            CDoubleProperty m_spray_with_vent = new CDoubleProperty("m_spray_with_vent", this, "_m_spray_with_vent")
            {
                DisplayName = "m_spray_with_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(m_spray_with_vent);

            CDoubleProperty msum_without_vent = new CDoubleProperty("msum_without_vent", this, "_msum_without_vent")
            {
                DisplayName = "msum_without_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(msum_without_vent);

            CDoubleProperty msum_with_vent = new CDoubleProperty("msum_with_vent", this, "_msum_with_vent")
            {
                DisplayName = "msum_with_vent",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(msum_with_vent);

            CDoubleProperty A_sec = new CDoubleProperty("A_sec", this, "_A_sec")
            {
                DisplayName = "A_sec",
                isInReport = true,
                Format = "0.######",
                MeasureUnit = telrara.Properties.Resources.muPerS,
                IsVisible = false
            };
            addProperty(A_sec);

            CDoubleProperty maxVaporingTime = new CDoubleProperty("maxVaporingTime", this, "_maxVaporingTime")
            {
                DisplayName = "maxVaporingTime",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                IsVisible = false
            };
            addProperty(maxVaporingTime);

            CDoubleProperty K = new CDoubleProperty("K", this, "_K")
            {
                DisplayName = "K",
                isInReport = true,
                Format = "0.##",
                IsVisible = false
            };
            addProperty(K);

            CDoubleProperty Cn = new CDoubleProperty("Cn", this, "_Cn")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercentOfVolume,
                IsVisible = false
            };
            addProperty(Cn);

            CDoubleProperty C0 = new CDoubleProperty("C0", this, "_C0")
            {
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercentOfVolume,
                IsVisible = false
            };
            addProperty(C0);

            CDoubleProperty K2 = new CDoubleProperty("K2", this, "_K2")
            {
                isInReport = true,
                Format = "0.###",
                IsVisible = false
            };
            addProperty(K2);

            CDoubleProperty K3 = new CDoubleProperty("K3", this, "_K3")
            {
                isInReport = true,
                Format = "0.#####",
                IsVisible = false
            };
            addProperty(K3);

            CDoubleProperty m_for_Z = new CDoubleProperty("m_for_Z", this, "_m_for_Z")
            {
                DisplayName = "m_for_Z",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };
            addProperty(m_for_Z);

            // Called while the substance may still be unset; it returns at once when Liquid is
            // null.
            UpdatePropertiesCondition();

            // The surface is initialized after the two property objects bound to its fields have
            // been created, and it is given the spill-surface display name.
            _AppLiquidEvaporationSurface.initialize();
            _AppLiquidEvaporationSurface.setName(Resources.SpillSurface);
        }

        public override string getDefaultName()
        {
            return Resources.LiquidLoading;
        }

        /// <summary>
        /// Defaults to "not defined". The SwitchOffTime getter refuses that value once the load has
        /// inlet pipelines.
        /// </summary>
        private KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
        public KeyValuePair<string, int> SwitchOffMethod
        {
            get { return _SwitchOffMethod; }
            set { setPropertyValue("SwitchOffMethod", value); }
        }
        /// <summary>
        /// Presets the switch-off time for each method: 300 s for manual, 120 s for the automatic
        /// 120 method, and 3 s as an editable starting value for the automatic-with-given-time
        /// method.
        /// </summary>
        private void SwitchOffMethodUpdate()
        {
            switch ((TSwitchOffMethod)_SwitchOffMethod.Value)
            {
                case TSwitchOffMethod.soManual:
                    SwitchOffTime = 300;
                    break;
                case TSwitchOffMethod.soAutomatic120:
                    SwitchOffTime = 120;
                    break;
                case TSwitchOffMethod.soAutomaticX:
                    SwitchOffTime = 3;
                    break;
                // "Not defined" leaves the stored time unchanged; the refresh below hides the
                // field.
                default:
                    break;
            }
            // Refreshes visibility so that the read-only and visible flags of SwitchOffTime follow
            // the new method.
            UpdatePropertiesCondition(false);
        }

        private double _SwitchOffTime = 300;
        /// <summary>
        /// Read in Calc_Vsum as T in V1t = Σ q·T, so an undefined method stops the calculation with
        /// PropertyIsNotDefinedException.
        /// </summary>
        public double SwitchOffTime
        {
            get
            {
                // The check looks at all IInPipeline children, enabled or not. Calc_Vsum itself
                // uses only the enabled ones.
                var pipelines = getChildsCast<IInPipeline>();
                if(pipelines.Any())
                {
                    if(SwitchOffMethod.Value == (int)TSwitchOffMethod.soNotDefined)
                    {
                        throw new PropertyIsNotDefinedException(getProperty("SwitchOffMethod"));
                    }
                }
                return _SwitchOffTime; 
            }
            set { setPropertyValue("SwitchOffTime", value); }
        }

        private double _V = 50;
        public double V
        {
            get
            {
                return _V;
            }
            set
            {
                setPropertyValue("V", value);
            }
        }

        /// <summary>
        /// Protected, unlike the other volume fields, so derived types can read it directly.
        /// </summary>
        protected double _FullVolume = 50;
        public double FullVolume
        {
            get
            {
                return _FullVolume; 
            }
            set
            {
                setPropertyValue("FullVolume", value);
            }
        }

        /// <summary>
        /// Null when the substance is not an ILiquid. UpdatePropertiesCondition guards against
        /// this, but the calculation methods dereference Liquid without a check.
        /// </summary>
        public ILiquid Liquid { get { return Substance as ILiquid; } }

        private KeyValuePair<string, int> _VaporPressureFormulaType = new KeyValuePair<string, int>(Resources.VaporPressureAntoine, (int)TVaporPressureFormulaType.vpAntione);
        public KeyValuePair<string, int> VaporPressureFormulaType
        {
            get { return _VaporPressureFormulaType; }
            set { _VaporPressureFormulaType = value; }
        }

        /// <summary>
        /// Views the same substance as an IVapor for vapor density, the lower flammability limit
        /// and Z.
        /// </summary>
        public IVapor Vapor { get { return Substance as IVapor; } }

        /// <summary>
        /// Returns the enabled evaporation-surface children. With the flag set, the spill surface
        /// is inserted at index 0, so it comes first in the report tables and vapor sums.
        /// </summary>
        public List<IEvaporationSurface> GetEnabledSurfaces(bool bWithAppLiquid = false)
        {
            var l = getChildsCast<IEvaporationSurface>().Where(c => c.IsEnabled == true).ToList();
            if(bWithAppLiquid)
            {
                l.Insert(0, _AppLiquidEvaporationSurface);
            }
            return l;
        }

        /// <summary>
        /// Picks the first liquid from the model's substance manager, ordered by SubstanceName, and
        /// returns false without changing anything when none exists.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            var s = _model.getFirstObject<ISubstanceManager>()
                .getChildsCast<ILiquid>()
                .OrderBy(x => x.SubstanceName)
                .FirstOrDefault();
            if(s != null)
            {
                Substance = s;
                return true;
            }
            return false;
        }
        private KeyValuePair<string, int> _ClassPUESpecificity = new KeyValuePair<string, int>(Resources.csNone, (int)TClassPUESpecificity.csNone);
        public KeyValuePair<string, int> ClassPUESpecificity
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
        /// Unlike most setters here, it writes the field directly instead of going through
        /// setPropertyValue.
        /// </summary>
        public bool isLimitedByPlacement
        {
            get
            {
                return _isLimitedByPlacement;
            }

            set
            {
                _isLimitedByPlacement = value;
            }
        }

        /// <summary>
        /// Обновление условных свойств
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // иначе, когда у слоя не выбран объект СоединениеВещества, условные позиции будут неверно обновлены
            if (Liquid == null)
            {
                // Without a liquid, the flash-point-based rules below have nothing to evaluate.
                return;
            }
            // Pn is shown only for the user option, where it serves as an input.
            getProperty("Pn").IsVisible = VaporPressureFormulaType.Value == (int)TVaporPressureFormulaType.vpUser;
            // A null room means the load sits inside an apparatus or a similar container, which is
            // handled by the composite rules.
            var room = getObjectCast<IRoom>();
            if(room == null)
            {
                // Если внутри аппарата, то скорее всего нам необходима работа с жидкостями
                UpdatePropertiesConditionWhenInComposite(bWithChilds);
                return;
            }
            // Car parking and car service rooms suppress the fuel and pressure-group options.
            // _IsUsedAsFuel is forced false there, and once cleared it stays false even after the
            // room feature changes.
            bool bRoomFZ = room.RoomFeature == RoomFeature.CarParking || room.RoomFeature == RoomFeature.CarService;
            _IsUsedAsFuel &= !bRoomFZ;
            getProperty("IsUsedAsFuel").IsVisible = !bRoomFZ;
            getProperty("isInGroupDP").IsVisible = !bRoomFZ;

            // In a room the temperature is always visible; it is read-only and synced from the
            // room while T_by_room is set.
            var Property_t = getProperty("t");
            Property_t.IsVisible = true;
            Property_t.IsReadOnly = _T_by_room;
            if (_T_by_room) _t = room.T;

            // The hot-liquid inputs matter only when the liquid is warmer than the room. For
            // example, a liquid at 60 in a room at 20 shows both.
            getProperty("Ct").IsVisible = t > room.T;
            getProperty("HotLiquidVaporingTime").IsVisible = t > room.T;
            // The time is editable only for the automatic-with-given-time method, and it is hidden
            // while the method is not defined.
            getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX;
            getProperty("SwitchOffTime").IsVisible = SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined;

            // If reading the flash point throws, the liquid is treated as having a flash point
            // below 61, which keeps the explosion-related options visible.
            var liquidTvspLess61 = Utils.ExpressionValueOrTrueIfException(() => Liquid.Tvsp < 61);

            // The properties touched here may be absent on some objects; the catch below turns
            // their absence into a no-op.
            try
            {
                getProperty("m_spray_without_vent").IsVisible = bWithSpraying;
                getProperty("Tspraying").IsVisible = bWithSpraying;
                getProperty("isCanBeAerosol").IsVisible = bWithSpraying && Utils.ExpressionValueOrTrueIfException(() => t < Liquid.Tvsp);
                // The Z method is offered only when vapor can form at or below room temperature,
                // either because the flash point is below 61 or through an aerosol from spraying.
                bool b = t <= room.T && (liquidTvspLess61 || bWithSpraying && isCanBeAerosol);
                getProperty("CalcZMethod").IsVisible = b;
                getProperty("QC").IsVisible = b && (_CalcZMethod.Value == (int)ECalcZMethod.ByAppD);
            }
            catch (PropertyIsNotDefinedException)
            {
                // свойства ToxicLoad могут не существовать, если объект - пленум-камера
            }
            // The mixture condition, the laboratory specificity and the exhaust flag are nested:
            // each is shown only when the previous one applies.
            getProperty("ExplosionMixtureCondition").IsVisible = liquidTvspLess61 && !bRoomFZ;
            getProperty("ClassPUESpecificity").IsVisible = liquidTvspLess61 && !bRoomFZ && ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage;
            getProperty("bWithExhaust").IsVisible = liquidTvspLess61 && !bRoomFZ && ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage && ClassPUESpecificity.Value == (int)TClassPUESpecificity.csLaboratory;
            // The base update runs last, after this class has set its own flags.
            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Обновление условных свойств когда нагрузка внутри аппарата
        /// </summary>
        private void UpdatePropertiesConditionWhenInComposite(bool bWithChilds = false)
        {
            // Same rules as the room branch, but with no room temperature to compare with, so the
            // hot-liquid inputs are always shown.
            var Property_t = getProperty("t");
            // Inside an apparatus the temperature field is shown only when it is set explicitly.
            Property_t.IsVisible = !_T_by_room;

            getProperty("Ct").IsVisible = true;
            getProperty("HotLiquidVaporingTime").IsVisible = true;
            getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX;
            getProperty("SwitchOffTime").IsVisible = SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined;

            var liquidTvspLess61 = Utils.ExpressionValueOrTrueIfException(() => Liquid.Tvsp < 61);

            try
            {
                getProperty("m_spray_without_vent").IsVisible = bWithSpraying;
                getProperty("Tspraying").IsVisible = bWithSpraying;
                getProperty("isCanBeAerosol").IsVisible = bWithSpraying && Utils.ExpressionValueOrTrueIfException(() => t < Liquid.Tvsp);
                // Unlike the room branch, there is no t <= room.T test, so the Z options depend
                // only on the flash point and spraying.
                bool b = liquidTvspLess61 || bWithSpraying && isCanBeAerosol;
                getProperty("CalcZMethod").IsVisible = b;
                getProperty("QC").IsVisible = b && (_CalcZMethod.Value == (int)ECalcZMethod.ByAppD);
            }
            catch (PropertyIsNotDefinedException)
            {
                // свойства ToxicLoad могут не существовать, если объект - пленум-камера
            }
            // No car-room suppression applies here, because there is no room feature to check.
            getProperty("ExplosionMixtureCondition").IsVisible = liquidTvspLess61;
            getProperty("ClassPUESpecificity").IsVisible = liquidTvspLess61 && ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage;
            getProperty("bWithExhaust").IsVisible = liquidTvspLess61 && ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage && ClassPUESpecificity.Value == (int)TClassPUESpecificity.csLaboratory;
            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Routed through setPropertyValue.
        /// </summary>
        public bool bWithSpraying
        {
            get { return _bWithSpraying;  }
            set { setPropertyValue("bWithSpraying", value); }
        }

        /// <summary>
        /// The setter writes the field directly; the default is true, so spraying alone implies
        /// aerosol until the user turns it off.
        /// </summary>
        public bool isCanBeAerosol
        {
            get { return _isCanBeAerosol; }
            set { _isCanBeAerosol = value; }
        }

        protected bool _isCanBeAerosol = true;

        /// <summary>
        /// Exposes the ventilation-corrected vapor mass from Calc_m_vapor; it is 0 before any
        /// calculation.
        /// </summary>
        public double m_vapor
        {
            get
            {
                return _m_vapor_with_vent;
            }
        }

        /// <summary>
        /// Ventilation-corrected spray mass, or 0 when spraying does not count.
        /// </summary>
        public double m_spray
        {
            get
            {
                return _m_spray_with_vent;
            }
        }

        /// <summary>
        /// Полная масса для расчёта категории В1-В4.
        /// </summary>
        public override double FullMassForCategoryV
        {
            // (Vsum - Vapp) equals the pipeline volumes V1t + V2t, so the result is (FullVolume +
            // V1t + V2t) * density. For example, FullVolume 5, pipes 0.15 and density 800 give
            // 4120 kg. It needs Calc_Vsum to have run first.
            get
            {
                double m = (_Vsum - _Vapp + _FullVolume) * Liquid.Ro_liquid;
                // Written as !(m > 0) so that a NaN mass is rejected too, not only zero or
                // negative ones.
                if (!(m > 0))
                {
                    throw new ConfigurationNotSupportedException(Name + ". Масса горючей нагрузки должна быть больше нуля.", this);
                }
                return m;
            }
        }

        /// <summary>
        /// Default 20. It is overwritten by the room temperature before calculation whenever
        /// _T_by_room is set.
        /// </summary>
        private double _t = 20;
        public double t
        {
            get { return _t; }
            set { setPropertyValue("t", value); }
        }
        
        private bool _T_by_room = true;

        /// <summary>
        /// Once the parent is known, the room lookup in UpdatePropertiesCondition can succeed, so
        /// visibility is recomputed here.
        /// </summary>
        public override void afterSetParent()
        {
            base.afterSetParent();
            UpdatePropertiesCondition(false);
        }

        /// <summary>
        /// Default 2400, inside the 200–50000 range set on the property.
        /// </summary>
        private double _Ct = 2400;
        public double Ct
        {
            get { return _Ct; }
            set { _Ct = value; }
        }

        /// <summary>
        /// Default 3600 s, the same as the cap used for surfaces below room temperature.
        /// </summary>
        private double _HotLiquidVaporingTime = 3600;
        public double HotLiquidVaporingTime
        {
            get { return _HotLiquidVaporingTime; }
        }

        /// <summary>
        /// Defaults to the detailed method, which TryCalcZD follows when the other conditions hold.
        /// </summary>
        private KeyValuePair<string, int> _CalcZMethod = new KeyValuePair<string, int>(ECalcZMethodExtentions.ToLocalizedString(ECalcZMethod.ByAppD), (int)ECalcZMethod.ByAppD);

        /// <summary>
        /// Default significance level 0.05, which gives delta 1.25 or 1.27 in Calc_ZD.
        /// </summary>
        private KeyValuePair<string, int> _QC = new KeyValuePair<string, int>("0,05", (int)EQC.qc_0_05);

        /// <summary>
        /// Расчёт объёма жидкости.
        /// </summary>
        private void Calc_Vsum()
        {
            // Only enabled pipelines count toward the released volume and appear in the pipeline
            // table.
            List<IInPipeline> inPipelines = getChildsCast<IInPipeline>().Where(p => p.IsEnabled == true).ToList();
            List<IOutPipeline> outPipelines = getChildsCast<IOutPipeline>().Where(p => p.IsEnabled == true).ToList();

            _latexCategory.AddParagraph(@"\textbf{Определение объёма жидкости, вышедшей из аппарата при аварии}");
            // The wording changes only with whether any enabled pipeline exists; the whole
            // apparatus content is assumed released in both cases.
            if (inPipelines.Any() || outPipelines.Any())
            {
                _latexCategory.AddParagraph("Происходит авария аппарата «" + Name.ToLatexValidString() + "». Все содержимое аппарата поступает в окружающее пространство, происходит одновременно утечка жидкости из трубопроводов, питающих аппарат по прямому и обратному потокам.");
            }
            else
            {
                _latexCategory.AddParagraph("Происходит авария аппарата «" + Name.ToLatexValidString() + "». Все содержимое аппарата поступает в окружающее пространство.");
            }
            // The released apparatus volume equals the apparatus volume V, not FullVolume.
            _Vapp = V;
            _latexCategory.AddParagraph("Объём жидкости, вышедшей из аппарата, равен объёму аппарата и составляет $" + this.StrF("Vapp") + "$.");

            // The flow column is added only when inlet pipes exist, so outlet rows get a dash to
            // keep the row width equal to the header count.
            if (inPipelines.Count + outPipelines.Count > 0)
            {
                var headers = new List<string>(new string[] { "Трубопровод", "Внутренний диаметр, м", "Длина, м", "Объем, м³" });
                if (inPipelines.Count > 0)
                {
                    headers.Add("Расход, м³/с");
                }
                using (var tbl = _latexCategory.NewTable("Характеристики трубопроводов:", headers.Count))
                {
                    tbl.AddRow(headers);
                    foreach (var p in inPipelines)
                    {
                        tbl.AddRow(p.Name.ToLatexValidString(), "$" + p.Str("d") + "$", "$" + p.Str("L") + "$", "$" + p.V.ToString("0.####").ToLatexEquationString() + "$", "$" + p.Str("q") + "$");
                    }
                    foreach (var p in outPipelines)
                    {
                        var l = new List<string>(new string[] { p.Name.ToLatexValidString(), "$" + p.Str("d") + "$", "$" + p.Str("L") + "$", "$" + p.V.ToString("0.####").ToLatexEquationString() + "$" });
                        if (inPipelines.Count > 0)
                        {
                            l.Add("–");
                        }
                        tbl.AddRow(l);
                    }
                }
            }

            // Flow times switch-off time for each enabled inlet. One inlet with q = 0.001 and T =
            // 120 gives 0.12. SwitchOffTime throws here if pipelines exist but no method is
            // chosen.
            _V1t = inPipelines.Select(p => p.q * SwitchOffTime).DefaultIfEmpty(0).Sum();
            if (_V1t > 0)
            {
                _latexCategory.AddParagraph("Объём жидкости, вышедшей до отключения трубопроводов, определяется по формуле $V_{1т} = \\sum qT$ и составляет $" + this.StrF("V1t") + "$.");
            }

            // The volumes of all enabled inlet and outlet pipes, which empty after the switch-off.
            // Pipes of 0.01 and 0.02 give 0.03.
            _V2t = inPipelines.Select(p => p.V).DefaultIfEmpty(0).Sum() + outPipelines.Select(p => p.V).DefaultIfEmpty(0).Sum();
            if (_V2t > 0)
            {
                _latexCategory.AddParagraph("Объём жидкости, вышедшей после отключения трубопроводов, определяется по формуле $V_{2т} = \\pi \\sum \\left( r^2 \\cdot L \\right)$ и составляет $" + this.StrF("V2t") + "$.");
            }

            // With V = 2 and the pipe values above, Vsum = 2 + 0.12 + 0.03 = 2.15.
            _Vsum = _Vapp + _V1t + _V2t;

            if (_V1t + _V2t > 0)
            {
                _latexCategory.AddParagraph("Таким образом, объём жидкости, поступившей в окружающее пространство из аппарата и трубопроводов, составляет $" + this.StrF("Vsum") + "$.");
            }
        }

        /// <summary>
        /// Расчёт массы жидкости, вышедшей при аварии
        /// </summary>
        private void Calc_m(IPlacement placement)
        {
            // _m is rebuilt on every call: first from the released liquid, then plus each enabled
            // surface's own mass.
            _m = 0;

            // Example: Vsum 2.15 and density 800 give 1720 kg. This mass becomes the spill
            // surface's mass, which Calc_m_vapor evaporates.
            _m += _Vsum * Liquid.Ro_liquid;
            _AppLiquidEvaporationSurface.Mass = _m;
            // Reading FullMassForCategoryV here throws ConfigurationNotSupportedException when the
            // combustible mass is not positive.
            var m = FullMassForCategoryV.ToString("0.###").ToLatexEquationString() + "~\\text{кг}";

            if (_V1t + _V2t > 0)
            {
                _latexCategory.AddParagraph("При плотности жидкости, равной $" + Liquid.StrF("Ro_liquid") + "$, масса жидкости, вышедшей из аварийного аппарата и трубопроводов, составляет $" + this.StrF("m_liquid_app") + "$.");
                _latexCategory.AddParagraph("Полная масса горючей нагрузки, учитываемая при расчёте категории В1-В4: $(" + this.Str("FullVolume") + " + " + this.Str("V1t") + " + " + this.Str("V2t") + ") \\cdot " + Liquid.Str("Ro_liquid") + " = " + m + "$.");
            }
            else
            {
                _latexCategory.AddParagraph("При плотности жидкости, равной $" + Liquid.StrF("Ro_liquid") + "$, масса жидкости, вышедшей из аварийного аппарата, составляет $" + this.StrF("m_liquid_app") + "$.");
                // Without pipelines, the total mass is reported only when the full volume exceeds
                // the apparatus volume.
                if (FullVolume > V)
                {
                    _latexCategory.AddParagraph("Полная масса горючей нагрузки, учитываемая при расчёте категории В1-В4: $" + this.Str("FullVolume") + " \\cdot " + Liquid.Str("Ro_liquid") + " = " + m + "$.");
                }
            }
            // The other surfaces add their stored masses to _m, which CarService later uses for
            // the permissible volume.
            foreach (var i in GetEnabledSurfaces())
            {
                _m += i.Mass;
            }

            // Spill area = litres × SpecificSquareInRoom; 2.15 m³ with a factor of 1 gives 2150.
            // The cap below then applies.
            _AppLiquidEvaporationSurface.Square = _Vsum * 1000 * Liquid.SpecificSquareInRoom;
            // The limit is the placement's own area when isLimitedByPlacement is set, otherwise
            // the floor area of the room that contains the placement.
            double maxSquare = (isLimitedByPlacement) ? (placement as IPlacement).Square : ((placement as IPlacement).getObjectCast<IRoom>().Square);
            var sLimited = string.Empty;
            if (_AppLiquidEvaporationSurface.Square > maxSquare)
            {
                _AppLiquidEvaporationSurface.Square = maxSquare;
                sLimited = "ограничена площадью " + ((isLimitedByPlacement) ? "участка" : "помещения") + " и ";
            }

            _latexCategory.AddParagraph("Площадь разлива жидкости при аварии " + sLimited + "составляет $" + this.StrF("square_liquid_app") + "$.");
        }

        /// <summary>
        /// Resets all vapor accumulators and then takes one of three paths. For a liquid at or
        /// below room temperature it uses evaporation intensity over time. For one above room
        /// temperature but not above boiling, it uses the hot-liquid formula. Any other case
        /// throws. Both computing paths then add the spray mass where it applies and divide by the
        /// ventilation factor.
        /// </summary>
        private void Calc_m_vapor(IPlacement placement, StringBuilder latexLog)
        {
            latexLog.AddParagraph("\\textbf{Расчёт массы паров жидкости}");
            _m_vapor_with_vent = _m_vapor_without_vent = 0;
            _m_spray_with_vent = 0;
            _msum_with_vent = _msum_without_vent = 0;
            // Needs a concrete CRoom above the placement; room.T is the calculation temperature
            // for air and for η.
            var room = placement.getObjectCast<CRoom>();

            // Расчёт массы паров жидкости
            double t_room = room.T;
            string s_t_room, sr6;
            (t_room).ToLatexString("0.#", out sr6, telrara.Properties.Resources.muDegree, out s_t_room);
            // In the composite case the room is still read here, so this method works only for
            // loads placed in a room.
            if (t <= room.T) // Если температура жидкости не превышает температуру окружающей среды
            {
                // No vapor is computed below the flash point unless spraying with aerosol is
                // allowed; the surfaces keep their earlier Tvaporing and Mvapor.
                if (t >= Liquid.Tvsp || bWithSpraying && isCanBeAerosol)
                {
                    var log = new StringBuilder();
                    // The air-velocity derivation text is collected in a separate buffer and
                    // inserted into the report after the η table.
                    double nu = room.GetAirVelocity(log);
                    string sr, sV0;
                    nu.ToLatexString("0.#", out sV0, telrara.Properties.Resources.muMPerS, out sr);

                    // η is looked up from the air velocity and the room temperature.
                    _Nu = Liquid.getNu(nu, t_room);


                    // For the user option the switch leaves _Pn at the entered value.
                    TVaporPressureFormulaType vpft = (TVaporPressureFormulaType)_VaporPressureFormulaType.Value;
                    switch (vpft)
                    {
                        case TVaporPressureFormulaType.vpAntione:
                            _Pn = Liquid.Pn_Antoine(t);
                            break;
                        case TVaporPressureFormulaType.vpSuchkov:
                            _Pn = Liquid.Pn_Suchkov(t);
                            break;
                        default:
                            break;
                    }
                    // W = 1e-6·η·√M·Pn. For η = 1, M = 100 and Pn = 10, W = 1e-6·1·10·10 = 1e-4.
                    _W = 1e-6 * _Nu * Math.Sqrt(Liquid.M) * _Pn;
                    // Restarted at 0 so that only the surfaces evaluated on this run set the
                    // longest time.
                    _maxVaporingTime = 0;
                    foreach (var evaporationSurface in GetEnabledSurfaces(true))
                    {
                        // Zero-mass surfaces are skipped, so they add no vapor and do not raise
                        // the maximum time.
                        if (evaporationSurface.Mass != 0)
                        {
                            // Time to evaporate the whole mass: 10 kg over 5 m² at W = 1e-4 gives
                            // 20000 s, which the cap below cuts to 3600.
                            evaporationSurface.Tvaporing = evaporationSurface.Mass / evaporationSurface.Square / _W;
                            if (evaporationSurface.Tvaporing > 3600)
                            {
                                // максимальное время испарения жидкости на поверхности в присутствии вентиляции, секунд
                                evaporationSurface.Tvaporing = 3600;
                            }
                            if (evaporationSurface.Tvaporing > _maxVaporingTime)
                            {
                                // самое продолжительное испарение (maxVaporingTime)
                                _maxVaporingTime = evaporationSurface.Tvaporing;
                            }
                            // Evaporated mass = area·W·time, so the example above gives
                            // 5·1e-4·3600 = 1.8 kg.
                            evaporationSurface.Mvapor = evaporationSurface.Square * _W * evaporationSurface.Tvaporing;
                            _m_vapor_without_vent += evaporationSurface.Mvapor;
                        }
                    }
                    // Spraying that outlasts every surface sets the duration used for ventilation
                    // and K2.
                    if (_bWithSpraying && _Tspraying > this._maxVaporingTime)
                    {
                        _maxVaporingTime = _Tspraying;
                    }

                    latexLog.AddParagraph("Поскольку температура жидкости ($" + this.StrF("t") + "$) не превышает температуру окружающей среды ($" + s_t_room + "$), то, согласно формулам (А.11), (А.12) и (А.13), расчёт массы паров жидкости выполняется следующим образом:");
                    latexLog.AddEquation(@"m = m_р + m_{емк} + m_{св.окр.},");
                    latexLog.AddParagraph(@"где: $m_р$ -- масса жидкости, испарившейся с поверхности разлива, кг; $m_{{емк}}$ -- масса жидкости, испарившейся с поверхностей открытых ёмкостей, кг; $m_{{св.окр.}}$ -- масса жидкости, испарившейся с поверхностей, на которые нанесен применяемый состав, кг.");
                    latexLog.AddParagraph(@"При этом каждое из слагаемых определяется по формуле:");
                    latexLog.AddEquation(@"m = W F_и T,");
                    latexLog.AddParagraph(@"где $W$ -- интенсивность испарения, определяемая по формуле:");
                    latexLog.AddEquation(@"W = 10^{-6} \cdot \eta \sqrt{M} \cdot P_н = " + this.StrF("W") + ",");
                    latexLog.AddParagraph(@"где:");
                    using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                    {
                        tbl.AddRow(@"$\eta$~–", "коэффициент, принимаемый по таблице~А.2 СП~12.13130.2009 в зависимости от скорости ($" + sr + "$) и температуры ($" + s_t_room + "$) воздушного потока над поверхностью испарения", "$" + this.StrF("Nu") + "$");
                        tbl.AddRow(@"$M$~–", "молярная масса жидкости", "$" + Liquid.StrF("Mmolar") + "$");
                        tbl.AddRow(@"$P_н$~–", "давление насыщенного пара при расчётной температуре жидкости", "$" + this.StrF("Pn") + "$");
                    }
                    // Inserts the air-velocity derivation collected earlier.
                    latexLog.AppendLine(log.ToString()); // вывод расчёта скорости
                    latexLog.AddParagraph(@"$F_и$ -- площадь испарения, м²; T -- время испарения, с -- приведены в таблице:");
                    using (var tbl = latexLog.NewTable("", new double[] { 0.25, 0.2, 0.3, 0.25 }))
                    {
                        tbl.AddRow("Источники испарения", "Площадь, м²", "Продолжительность испарения, с", "Масса паров жидкости, кг");
                        foreach (var evaporationSurface in GetEnabledSurfaces(true))
                        {
                            tbl.AddRow(evaporationSurface.Name.ToLatexValidString(), "$" + evaporationSurface.StrF("Square") + "$", "$" + evaporationSurface.StrF("Tvaporing") + "$", "$" + evaporationSurface.StrF("Mvapor") + "$");
                        }
                    }
                }

                string msg;
                // Spray vapor is counted unless there is no spraying, or unless the liquid is
                // below its flash point and no aerosol is allowed. A liquid above its flash point
                // counts spray even with the aerosol option off.
                if (!bWithSpraying || (t < Liquid.Tvsp && !isCanBeAerosol))
                {
                    _msum_without_vent = _m_vapor_without_vent + 0;
                    msg = String.Empty;
                    _m_spray_with_vent = 0;
                }
                else
                {
                    _msum_without_vent = _m_vapor_without_vent + _m_spray_without_vent;
                    msg = "с учётом массы жидкости ($" + this.StrF("m_spray_without_vent") + "$), испарившейся в процессе работы распыляющих устройств, ";
                    _m_spray_with_vent = _m_spray_without_vent;
                }
                latexLog.AddParagraph("Итого: масса паров жидкости " + msg + "составляет $" + this.StrF("msum_without_vent") + "$.");

                // Starts as the unventilated value; the ventilation branch divides it.
                _m_vapor_with_vent = _m_vapor_without_vent;


                // Example: A_hour = 8 and T = 3600 give A_sec ≈ 0.00222 and K = 9, so 1.8 kg of
                // vapor becomes 0.2 kg.
                if (room.HaveAutomaticVentilation)
                {
                    latexLog.AddParagraph(Resources.Ventilation_ToReport_1);
                    latexLog.AddParagraph(Resources.Ventilation_ToReport_2);
                    _A_sec = room.A_hour / 3600;
                    _K = _A_sec * _maxVaporingTime + 1;
                    _m_vapor_with_vent /= _K;
                    _m_spray_with_vent /= _K;
                    _msum_with_vent = _m_vapor_with_vent + _m_spray_with_vent;

                    latexLog.AddParagraph("Коэффициент $K$ определяется по формуле:");
                    latexLog.AddEquation(@"K = AT + 1 = " + this.StrF("K") + ",");
                    latexLog.AddParagraph(@"где $А = " + this.StrF("A_sec") + @"$ -- кратность воздухообмена, создаваемого аварийной вентиляцией; $T = " + this.StrF("maxVaporingTime") + @"$ -- продолжительность поступления горючих газов и паров легковоспламеняющихся и горючих жидкостей в объём помещения.");
                    latexLog.AddParagraph("Масса пара, поступившего в помещение, с учётом работы аварийной вентиляции составляет $" + this.StrF("m_vapor_with_vent") + "$.");
                }
                else
                {
                    // Without ventilation, the ventilated totals equal the raw ones.
                    _msum_with_vent = _m_vapor_with_vent + _m_spray_with_vent;
                }
            }
            else
            {
                // Liquids hotter than their boiling point are rejected by the throw at the end.
                if (t <= Liquid.Tkip)
                {
                    // A hot liquid below its flash point skips the vapor calculation, so only
                    // spray mass can contribute.
                    if (t >= Liquid.Tvsp)
                    {
                        // A hot liquid whose flash point is at or below room temperature is
                        // rejected with the same message as boiling.
                        if (Liquid.Tvsp > t_room)
                        {
                            // L = 19173·B·(t+273.2)²/(t+Ca)²/M. With B = 1000, Ca = 230, t = 80
                            // and M = 100, L is about 2.49e5.
                            _L = 19173.0 * Liquid.B * Math.Pow(t + 273.2, 2) / Math.Pow(t + Liquid.Ca, 2) / Liquid.M;
                            // For hot liquids every surface is given the same user-set duration
                            // instead of one derived from W.
                            _maxVaporingTime = HotLiquidVaporingTime;
                            foreach (var evaporationSurface in GetEnabledSurfaces(true))
                            {
                                if (evaporationSurface.Mass != 0)
                                {
                                    evaporationSurface.Tvaporing = _maxVaporingTime;
                                    TVaporPressureFormulaType vpft = (TVaporPressureFormulaType)_VaporPressureFormulaType.Value;
                                    switch (vpft)
                                    {
                                        case TVaporPressureFormulaType.vpAntione:
                                            _Pn = Liquid.Pn_Antoine(t);
                                            break;
                                        case TVaporPressureFormulaType.vpSuchkov:
                                            _Pn = Liquid.Pn_Suchkov(t);
                                            break;
                                        default:
                                            break;
                                    }
                                    // m = 0.02·√M·Pn·Ct·mass/L. With √M = 10, Pn = 20, Ct = 2400,
                                    // 10 kg and L = 2.49e5, m is about 0.39 kg.
                                    evaporationSurface.Mvapor = 0.02 * Math.Sqrt(Liquid.M) * _Pn * _Ct * evaporationSurface.Mass / _L;
                                    _m_vapor_without_vent += evaporationSurface.Mvapor;
                                }


                            }
                            latexLog.AddParagraph("Поскольку жидкость имеет температуру ($" + this.StrF("t") + "$) выше расчётной температуры окружающей среды ($" + s_t_room + "$), но не выше температуры кипения ($" + Liquid.StrF("Tkip") + "$), то, согласно формулам (А.14) и (А.15), расчёт массы паров жидкости выполняется следующим образом:");
                            latexLog.AddEquation(@"m = 0{,}02 \sqrt{M} \cdot P_н \frac{C_ж m_п}{L_{исп}},");
                            latexLog.AddParagraph(@"где:");
                            using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                            {
                                tbl.AddRow("$M$~–", "молярная масса жидкости", "$" + Liquid.StrF("Mmolar") + "$");
                                tbl.AddRow("$P_н$~–", "давление насыщенного пара при расчётной температуре жидкости", "$" + this.StrF("Pn") + "$");
                                tbl.AddRow("$C_ж$~–", "удельная теплоёмкость жидкости при начальной температуре испарения", "$" + this.StrF("Ct") + "$");
                            }

                            latexLog.AddParagraph(@"$L_{исп}$ -- удельная теплота испарения жидкости при начальной температуре испарения:");
                            latexLog.AddEquation(@"L_{исп} = \frac{19{,}173 \cdot 10^3 B (T_a + 273{,}2)^2}{(T_a + C_a)^2 \cdot M} = " + this.StrF("L") + "");
                            latexLog.AddParagraph(@"где:");
                            using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                            {
                                tbl.AddRow("$B$~–", "константа Антуана", "$" + Liquid.Str("B") + "$");
                                tbl.AddRow("$C_a$~–", "константа Антуана", "$" + Liquid.Str("Ca") + "$");
                                tbl.AddRow("$M$~–", "молярная масса жидкости", "$" + Liquid.StrF("Mmolar") + "$");
                                tbl.AddRow("$T_a$~–", "начальная температура нагретой жидкости", string.Format("${0:0.#}$~{1}", t, telrara.Properties.Resources.muDegree));
                            }

                            latexLog.AddParagraph(@"$m_п$ -- масса жидкости, вышедшей в окружающее пространство:");
                            using (var tbl = latexLog.NewTable("", new double[] { 0.8, 0.2 }))
                            {
                                tbl.AddRow("Источники испарения", "Масса жидкости, кг");
                                foreach (var evaporationSurface in GetEnabledSurfaces(true))
                                {
                                    tbl.AddRow(evaporationSurface.Name.ToLatexValidString(), "$" + evaporationSurface.Str("Mass") + "$");
                                }
                            }

                            // The spray-duration override is applied only on the computed hot
                            // path, after the surfaces are filled.
                            if (_bWithSpraying && _Tspraying > _maxVaporingTime)
                            {
                                _maxVaporingTime = _Tspraying;
                            }
                        }
                        else
                        {
                            // The message combines the placement name, this load's name and three
                            // resource texts; it is also used for the boiling case below.
                            string msg1 = getName();
                            msg1 = (placement as IPlacement).Name + ". " + msg1;
                            msg1 = msg1 + ":\n" + Resources.NotSupported29Exception + "\n" + Resources.NotSupported29Exception2 + "\n" + Resources.NotSupported29Exception3;
                            throw new ConfigurationNotSupportedException(msg1, this);
                        }
                    }

                    // Same spray and ventilation handling as in the room-temperature branch, now
                    // using the hot-liquid durations.
                    string msg;
                    if (!bWithSpraying || (t < Liquid.Tvsp && !isCanBeAerosol))
                    {
                        _msum_without_vent = _m_vapor_without_vent + 0;
                        msg = String.Empty;
                        _m_spray_with_vent = 0;
                    }
                    else
                    {
                        _msum_without_vent = _m_vapor_without_vent + _m_spray_without_vent;
                        msg = "с учётом массы жидкости ($" + this.StrF("m_spray_without_vent") + "$), испарившейся в процессе работы распыляющих устройств, ";
                        _m_spray_with_vent = _m_spray_without_vent;
                    }
                    latexLog.AddParagraph("Итого: масса паров жидкости " + msg + "составляет $" + this.StrF("msum_without_vent") + "$.");

                    _m_vapor_with_vent = _m_vapor_without_vent;


                    if (room.HaveAutomaticVentilation)
                    {
                        latexLog.AddParagraph(Resources.Ventilation_ToReport_1);
                        latexLog.AddParagraph(Resources.Ventilation_ToReport_2);
                        _A_sec = room.A_hour / 3600;
                        _K = _A_sec * _maxVaporingTime + 1;
                        _m_vapor_with_vent /= _K;
                        _m_spray_with_vent /= _K;
                        _msum_with_vent = _m_vapor_with_vent + _m_spray_with_vent;

                        latexLog.AddParagraph("Коэффициент $K$ определяется по формуле:");
                        latexLog.AddEquation(@"K = AT + 1 = " + this.StrF("K") + ",");
                        latexLog.AddParagraph(@"где $А = " + this.StrF("A_sec") + @"$ -- кратность воздухообмена, создаваемого аварийной вентиляцией; $T = " + this.StrF("maxVaporingTime") + @"$ -- продолжительность поступления горючих газов и паров легковоспламеняющихся и горючих жидкостей в объём помещения.");
                        latexLog.AddParagraph("Масса пара, поступившего в помещение, с учётом работы аварийной вентиляции составляет $" + this.StrF("m_vapor_with_vent") + "$.");
                    }
                    else
                    {
                        _msum_with_vent = _m_vapor_with_vent + _m_spray_with_vent;
                    }
                }
                else
                {
                    string msg1 = getName();
                    msg1 = (placement as IPlacement).Name + ". " + msg1;
                    msg1 = msg1 + ":\n" + Resources.NotSupported29Exception + "\n" + Resources.NotSupported29Exception2 + "\n" + Resources.NotSupported29Exception3;
                    throw new ConfigurationNotSupportedException(msg1, this);
                }

            }
        }

        /// <summary>
        /// Обработка жидкости
        /// </summary>
        private bool TryCalcZD(CRoom room, StringBuilder calc_Z_log)
        {
            // Returns true only when Calc_ZD has set _Zresult. False means the caller keeps the
            // preset table value of Z.
            if (t > room.T)
            {
                calc_Z_log.AddParagraph("Жидкость нагрета выше температуры окружающей среды.");
                return false;
            }

            // The flash-point text is written before the method check, so it appears even when the
            // table method is chosen.
            if (t >= Liquid.Tvsp)
            {
                calc_Z_log.AddParagraph("Жидкость нагрета до температуры вспышки или выше.");
            }
            else
            {
                calc_Z_log.AddParagraph("Жидкость нагрета ниже температуры вспышки.");
                if (bWithSpraying && isCanBeAerosol)
                {
                    calc_Z_log.AddParagraph("Однако при распылении имеется возможность образования аэрозоля. Давление взрыва определяется, исходя из того, что во взрыве участвуют только пары, образуемые при работе распыляющих устройств ($m = " + this.StrF("m_for_Z") + "$).");
                }
            }

            // The table method stops here, after the explanatory text.
            if(_CalcZMethod.Value == (int)ECalcZMethod.ByTable)
            {
                return false;
            }

            // Same vapor-forming condition as in Calc_m_vapor; otherwise there is nothing to
            // distribute in the room.
            if (t >= Liquid.Tvsp || bWithSpraying && isCanBeAerosol)
            {
                double Ro = Vapor.getRo(room.T);
                string Ro2, s2;
                Ro.ToLatexString("0.###", out Ro2, telrara.Properties.Resources.muKgPerM3, out s2);
                // Mean concentration in percent. m = 1, ρ = 3 and Vsv = 250 give 100·1/3/250 ≈
                // 0.133.
                double K7 = 100 * _m_for_Z / Ro / room.Vsv;
                string K72;
                K7.ToLatexString("0.##", out K72);
                // Half the lower flammability limit; with Clow = 1.2 the bound is 0.6, so the
                // example above passes.
                double _2NKPR = 0.5 * Vapor.Clow;
                string _2NKPR2;
                _2NKPR.ToLatexString("0.##", out _2NKPR2);
                bool bK7l2NKPR = K7 < _2NKPR;
                calc_Z_log.AddParagraph("Проверка условия Д.1:");
                calc_Z_log.AddEquation(@"\frac{100m}{\rho_п V_{св}} < 0{{,}}5 C_{{НКПР}},");
                calc_Z_log.AddParagraph(@"где:");
                using (var tbl = calc_Z_log.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                {
                    tbl.AddRow(@"$m$~–", "масса паров ЛВЖ", "$" + this.StrF("m_for_Z") + "$");
                    tbl.AddRow(@"$\rho_п$~–", "плотность паров ЛВЖ при расчётной температуре", "$" + s2 + "$");
                    tbl.AddRow(@"$V_{св}$~–", "свободный объём помещения", "$" + room.StrF("Vsv") + "$");
                    tbl.AddRow(@"$C_{НКПР}$~–", "нижний концентрационный предел распространения пламени", "$" + Vapor.Str("Clow") + "$ \\% об.");
                }
                if (bK7l2NKPR)
                {
                    calc_Z_log.AddParagraph("$" + K72 + " < " + _2NKPR2 + "$ -- условие Д.1 выполняется.");

                    // Aspect ratio of the room; 10 by 3 gives about 3.33, which passes the ≤ 5
                    // test. The detailed method needs both conditions.
                    double HLS = Math.Max(room.Length, room.Width) / Math.Min(room.Width, room.Length);
                    var bHLS = HLS <= 5;
                    if (bHLS)
                    {
                        calc_Z_log.AddParagraph(string.Format("Отношение длины помещения к ширине составляет {0:0.##} ≤ 5. Условие выполняется.", HLS));
                        // Calc_ZD reads _Pn and _maxVaporingTime, so Calc_m_vapor must have run
                        // first.
                        Calc_ZD(room, _m_for_Z, calc_Z_log);
                        return true;
                    }
                    else
                    {
                        calc_Z_log.AddParagraph(string.Format("Отношение длины помещения к ширине составляет {0:0.##} > 5. Условие не выполняется.", HLS));
                        return false;
                    }
                }
                else
                {
                    calc_Z_log.AddParagraph("$" + K72 + " \\geqslant " + _2NKPR2 + "$ -- условие Д.1 не выполняется.");
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private void Calc_ZD(CRoom room, double mass, StringBuilder latexLog)
        {
            // Air velocity is taken without a log; a velocity of at most 0.079 is treated as still
            // air throughout Calc_ZD.
            double V0 = room.GetAirVelocity();
            double delta;
            string sdV0;
            // Each significance level gives delta for still air or for moving air, for example
            // 1.25 or 1.27 at 0.05. Unlisted values give NaN.
            EQC qCmin = ((EQC)_QC.Value);
            switch (qCmin)
            {
                case EQC.qc_0_1:
                    delta = V0 <= 0.079 ? 1.19 : 1.21;
                    break;
                case EQC.qc_0_05:
                    delta = V0 <= 0.079 ? 1.25 : 1.27;
                    break;
                case EQC.qc_0_01:
                    delta = V0 <= 0.079 ? 1.35 : 1.38;
                    break;
                case EQC.qc_0_003:
                    delta = V0 <= 0.079 ? 1.41 : 1.45;
                    break;
                case EQC.qc_0_001:
                    delta = V0 <= 0.079 ? 1.46 : 1.51;
                    break;
                case EQC.qc_0_000001:
                    delta = V0 <= 0.079 ? 1.68 : 1.75;
                    break;
                default:
                    delta = double.NaN;
                    break;
            }
            delta.ToLatexString("0.##", out sdV0);

            // Fixed K1 for the horizontal reach, as the report table also states.
            double K1 = 1.1958;
            _K2 = _maxVaporingTime / 3600;
            _K3 = V0 <= 0.079 ? 0.04714 : 0.3536;

            latexLog.AddParagraph(@"Определение концентрации насыщенных паров при расчётной температуре воздуха в помещении, \%:");
            // Pn over 101 kPa; Pn = 10.1 gives Cn = 10.
            _Cn = 100 * _Pn / 101;
            latexLog.AddEquation("C_н = 100 \\frac{P_н}{P_0} = " + this.Str("Cn") + ",");
            latexLog.AddParagraph(@"где:");
            using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
            {
                tbl.AddRow("$P_н$~–", "давление насыщенных паров при расчётной температуре", "$" + this.StrF("Pn") + "$");
                tbl.AddRow("$P_0$~–", "атмосферное давление", "$101$~кПа");
            }

            latexLog.AddParagraph(@"Определение предэкспоненциального множителя $C_0$:");
            double Ro = Vapor.getRo(room.T);
            string Ro2, s2;
            Ro.ToLatexString("0.###", out Ro2, telrara.Properties.Resources.muKgPerM3, out s2);
            // C0 = Cn·(100·m/(Cn·ρ·Vsv))^k with k = 0.41 for still air. Cn = 10, m = 1, ρ = 3 and
            // Vsv = 250 give 10·0.01333^0.41 ≈ 1.70.
            _C0 = _Cn * Math.Pow(mass * 100 / (_Cn * Ro * room.Vsv), V0 <= 0.079 ? 0.41 : 0.46);

            latexLog.AddEquation(string.Format("C_0 = C_н \\left( \\frac{{m \\cdot 100}}{{C_н \\rho_п V_{{св}}}} \\right)^{{{0}}} = {1},", V0 <= 0.079 ? 0.41 : 0.46, this.Str("C0")));
            latexLog.AddParagraph(@"где:");
            using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
            {
                tbl.AddRow(@"$C_н$~–", "концентрация насыщенных паров", "$" + this.Str("Cn") + "$~\\% об.");
                tbl.AddRow(@"$m$~–", "масса паров ЛВЖ", "$" + this.StrF("m_for_Z") + "$");
                tbl.AddRow(@"$\rho_п$~–", "плотность паров ЛВЖ", "$" + s2 + "$");
                tbl.AddRow(@"$V_{св}$~–", "свободный объём помещения", "$" + room.StrF("Vsv") + "$");
            }

            // Ratio inside the logarithm; with delta 1.25, C0 1.70 and Clow 1.2 it is about 1.77.
            double V = delta * _C0 / Vapor.Clow;
            double Li, Lw, Lh;
            // A ratio at or below 1 (a logarithm ≤ 0) means the concentration never reaches the
            // limit, so all three reaches are 0 and Z becomes 0.
            if (V <= 0)
            {
                Li = 0;
                Lw = 0;
                Lh = 0;
            }
            else
            {
                double VLn = Math.Log(V);
                if (VLn <= 0)
                {
                    Li = 0;
                    Lw = 0;
                    Lh = 0;
                }
                else
                {
                    // kk = √(K2·ln V); with K2 = 1 and ln 1.77 ≈ 0.572, kk ≈ 0.756. A 10 m length
                    // then gives Li ≈ 9.04 and a 3 m height with still air gives Lh ≈ 0.107.
                    double kk = Math.Pow(_K2 * VLn, 0.5);
                    Li = K1 * room.Length * kk;
                    Lw = K1 * room.Width * kk;
                    Lh = _K3 * room.Height * kk;
                }
            }
            string Li2, Lw2, Lh2, s;
            Li.ToLatexString("0.##", out s, telrara.Properties.Resources.muMeter, out Li2);
            Lw.ToLatexString("0.##", out s, telrara.Properties.Resources.muMeter, out Lw2);
            Lh.ToLatexString("0.##", out s, telrara.Properties.Resources.muMeter, out Lh2);
            latexLog.AddParagraph("Определение расстояний $Х_{НКПР}$, $Y_{НКПР}$ и $Z_{НКПР}$:");
            latexLog.AddEquation(@"Х_{НКПР} = K_1 L \left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)^{0{,}5} = " + Li2 + ",");
            latexLog.AddEquation(@"Y_{НКПР} = K_1 S \left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)^{0{,}5} = " + Lw2 + ",");
            latexLog.AddEquation(@"Z_{НКПР} = K_3 H \left( K_2 \ln \frac{\delta C_0}{C_{НКПР}} \right)^{0{,}5} = " + Lh2 + ",");

            latexLog.AddParagraph(@"где:");
            using (var tbl = latexLog.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
            {
                tbl.AddRow(@"$K_1$~–", "коэффициент, принимаемый для паров ЛВЖ равным 1,1958", "$1{,}1958$");
                tbl.AddRow(@"$K_2$~–", "коэффициент, принимаемый для паров ЛВЖ равным T/3600", "$" + this.Str("K2") + "$");
                tbl.AddRow(@"$K_3$~–", "коэффициент, принимаемый равным 0,04714 для паров ЛВЖ при отсутствии подвижности воздушной среды; 0,3536 -- для паров ЛВЖ при подвижности воздушной среды", "$" + this.StrF("K3") + "$");
                tbl.AddRow(@"$L$~–", "длина помещения", "$" + room.StrF("Length") + "$");
                tbl.AddRow(@"$S$~–", "ширина помещения", "$" + room.StrF("Width") + "$");
                tbl.AddRow(@"$H$~–", "высота помещения", "$" + room.StrF("Height") + "$");
                tbl.AddRow(@"$\delta$~–", "допустимые отклонения концентрации при заданном уровне значимости $Q(C > \\overline{C}) = " + _QC.Key.ToLatexEquationString() + "$", "$" + sdV0 + "$");
            }
            latexLog.AddParagraph(@"При отрицательных значениях логарифмов расстояния $Х_{НКПР}$, $Y_{НКПР}$ и $Z_{НКПР}$ принимаются равными 0.");

            // Common factor 0.005·ρ·(C0 + Clow/δ)/m; the example gives 0.015·(1.70 + 0.96) ≈
            // 0.040. It is divided by the mass, so a zero mass is not guarded here.
            _Zresult = 0.005 * Ro * (_C0 + Vapor.Clow / delta) / mass;
            // Both horizontal reaches within half the room use the ellipsoid volume; otherwise the
            // whole floor area times the height reach is used.
            if (Li <= room.Length / 2 & Lw <= room.Width / 2)
            {
                _Zresult *= Math.PI * Li * Lw * Lh;
                string s1 = this.Str("Zresult") + (_Zresult > 1 ? " ≈ 1" : "");
                // The report text is built before the clamp, so it shows the raw value followed by
                // "≈ 1".
                if (_Zresult > 1) _Zresult = 1;

                latexLog.AddParagraph(@"Коэффициент $Z$ участия в горении паров ЛВЖ при $X_{НКПР} \leqslant L/2$ и $Y_{НКПР} \leqslant S/2$ определяется по формуле:");
                latexLog.AddEquation(@"Z = \frac{5 \cdot 10^{-3} \pi }{m} \rho_п \left( C_0 + \frac{C_{НКПР}}{\delta} \right) X_{НКПР} Y_{НКПР} Z_{НКПР} = " + s1 + ".");
            }
            else
            {
                // With the example Li of 9.04 against a 10 m length, this branch applies:
                // 0.040·100·0.107 ≈ 0.43.
                _Zresult *= room.Square * Lh;
                string s1 = this.Str("Zresult") + (_Zresult > 1 ? " ≈ 1" : "");
                if (_Zresult > 1) _Zresult = 1;

                latexLog.AddParagraph(@"Коэффициент $Z$ участия в горении паров ЛВЖ при $X_{НКПР} > L/2$ и~(или) $Y_{НКПР} > S/2$ определяется по формуле:");
                latexLog.AddEquation(@"Z = \frac{5 \cdot 10^{-3}}{m} \rho_п \left( C_0 + \frac{C_{НКПР}}{\delta} \right) F Z_{НКПР} = " + s1 + ",");
                latexLog.AddParagraph(@"где $F = " + room.StrF("Square") + @"$ -- площадь пола помещения.");
            }
        }

        public override string ImageName
        {
            get
            {
                return "LiquidLoading.png";
            }
        }

        /// <summary>
        /// Marks the cloud volume as not yet computed; NaN never equals 0 in the class checks, so a
        /// stale 0 cannot pass as a result.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _cloudVolume = double.NaN;

        }

        /// <summary>
        /// Drives the whole calculation in a fixed order. It syncs the temperature, computes the
        /// volume and mass, and stops early for car parking. Otherwise it computes the vapor, then
        /// Z, then either the permissible volume for car service or the explosion pressure and
        /// cloud volume.
        /// </summary>
        protected override void CalculateCategory(IPlacement placement)
        {
            var room = placement.getObjectCast<CRoom>();
            // The temperature is synced again here because the room temperature may have changed
            // since the last visibility update.
            if (_T_by_room)
            {
                _t = room.T;
            }

            Calc_Vsum();
            Calc_m(placement);

            // Car parking gets no pressure calculation; the pressure and both classes are cleared
            // before returning.
            if (room.RoomFeature == RoomFeature.CarParking)
            {
                _latexCategory.AddParagraph(@"Согласно п.~7.19 СП~551.1311500.2026, помещения хранения транспортных средств, работающих на бензине и дизельном топливе, гибридных и электромобилей следует относить к пожароопасным категориям.");
                _dP = 0;
                ClassPUE = TClassPUE.cpNone;
                ClassFZ = TClassFZ.czNone;
                return;
            }

            StringBuilder calc_Z_log = new StringBuilder();
            // The vapor report goes into a buffer and is added to the report only when Z is not a
            // zero table value.
            Calc_m_vapor(placement, calc_Z_log);

            // Preset Z: 0.3 when spraying can form an aerosol, otherwise the vapor's table value
            // at t. TryCalcZD may replace it.
            _Zresult = this._bWithSpraying && this.isCanBeAerosol ? 0.3 : Vapor.Z(t);

            // Below the flash point only the spray vapor can burn; at or above it, the full
            // ventilated mass is used.
            _m_for_Z = t < Liquid.Tvsp ?
                _m_spray_with_vent
                :
                _msum_with_vent;


            bool bCalcSimpleZ;

            var calcZ_log = new StringBuilder();

            calcZ_log.AddParagraph("\\textbf{Расчёт коэффициента Z участия в горении паров жидкости}");
            // A flash point of 61 or more always uses the table value, and only the explanatory
            // text is written.
            if (Liquid.Tvsp >= 61)
            {

                if (t >= Liquid.Tvsp)
                {
                    calcZ_log.AddParagraph("Жидкость нагрета до температуры вспышки или выше.");
                }
                else
                {
                    calcZ_log.AddParagraph("Жидкость нагрета ниже температуры вспышки.");
                    if (bWithSpraying && isCanBeAerosol)
                    {
                        calcZ_log.AddParagraph("Однако при распылении имеется возможность образования аэрозоля. Давление взрыва определяется, исходя из того, что во взрыве участвуют только пары, образуемые при работе распыляющих устройств ($m = " + this.StrF("m_for_Z") + "$).");
                    }
                }

                bCalcSimpleZ = true;
            }
            else
            {
                bCalcSimpleZ = !TryCalcZD(room, calcZ_log);
            }

            if (bCalcSimpleZ)
            {
                calcZ_log.AddParagraph("Коэффициент $Z$ принимается по таблице А.1 СП~12: $Z = " + this.Str("Zresult") + "$.");
            }

            // A zero table Z omits the vapor-pressure derivation and the vapor-mass report,
            // leaving only the Z explanation.
            if (_Zresult == 0 & bCalcSimpleZ)
            {
                _latexCategory.AppendLine(calcZ_log.ToString());
            }
            else
            {
                // The user option has no case, so no pressure derivation is printed for it.
                switch ((TVaporPressureFormulaType)_VaporPressureFormulaType.Value)
                {
                    case TVaporPressureFormulaType.vpAntione:
                        Liquid.Pn_Antoine(t, _latexCategory);
                        break;
                    case TVaporPressureFormulaType.vpSuchkov:
                        Liquid.Pn_Suchkov(t, _latexCategory);
                        break;
                }
                _latexCategory.AppendLine(calc_Z_log.ToString());
                _latexCategory.AppendLine(calcZ_log.ToString());
            }

            switch (room.RoomFeature)
            {
                case RoomFeature.CarService:
                    _latexCategory.AddParagraph("\\textbf{Расчёт допустимого объёма помещения}");

                    _latexCategory.AddParagraph("Согласно п.6.11 СП~364.1311500, помещение для хранения и обслуживания автомобилей следует относить к пожароопасным категориям. При этом свободный объём помещения должен превышать допустимый.");

                    _dP = 0;
                    // Permissible volume = 100·m·H·Z/5.58, using _m, the liquid mass including
                    // surfaces. m = 1, H = 46 and Z = 0.3 give about 247.3.
                    double Vdop = 100 * _m * Substance.H * _Zresult / 5.58;
                    string sVdop = (Vdop).ToString("0.#").ToLatexEquationString() + "~\\text{" + telrara.Properties.Resources.muM3 + "}";
                    _latexCategory.AddParagraph("Допустимый объём помещения определяется по формуле:");
                    _latexCategory.AddEquation(@"V_{доп} = \frac{100 \cdot m \cdot H_т \cdot Z}{5{,}58} = " + sVdop + ",");
                    _latexCategory.AddParagraph("где:");
                    using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                    {
                        tbl.AddRow(@"$m$~–", "масса паров топлива", "$" + this.StrF("m") + "$");
                        tbl.AddRow(@"$H_т$~–", "удельная теплота сгорания топлива", "$" + Substance.StrF("H") + "$");
                        tbl.AddRow(@"$Z$~–", "коэффициент участия горючего вещества во взрыве", "$" + this.StrF("Zresult") + "$");
                    }

                    // A free volume below the permissible one sets classes V-1a and 2a; otherwise
                    // both are cleared. The pressure stays 0 either way.
                    if (room.Vsv < Vdop)
                    {
                        _latexCategory.AddParagraph("Так как свободный объём помещения ($" + room.StrF("Vsv") + "$) меньше допустимого ($" + sVdop + "$), помещение должно быть оборудовано (п.6.12 СП~364.1311500):");
                        _latexCategory.AddParagraph("– непрерывно действующей системой автоматического контроля загазованности, сблокированной с включением общеобменной и аварийной вентиляции;");
                        _latexCategory.AddParagraph("– аварийной вентиляцией кратностью, определяемой расчётом, но не менее 5 объёмов в час с 100\\% резервированием вентиляторов;");
                        _latexCategory.AddParagraph("– электроснабжением аварийной вентиляции по первой категории надёжности;");
                        _latexCategory.AddParagraph("– взрывозащищённым электрооборудованием, соответствующим зоне 2 класса;");
                        _latexCategory.AddParagraph("– легкосбрасываемыми конструкциями из расчёта 0,05~м² на 1~м³ помещения.");
                        ClassPUE = TClassPUE.cpV1a;
                        ClassFZ = TClassFZ.cz2a;
                    }
                    else
                    {
                        _latexCategory.AddParagraph("Так как свободный объём помещения ($" + room.StrF("Vsv") + "$) больше допустимого ($" + sVdop + "$), мероприятия, перечисленные в п.6.12 СП~364.1311500, допускается не предусматривать.");
                        ClassPUE = TClassPUE.cpNone;
                        ClassFZ = TClassFZ.czNone;
                    }
                    break;
                default:
                    _latexCategory.AddParagraph("\\textbf{Расчёт избыточного давления взрыва}");
                    double Ro;
                    string str_t_room, sr6;
                    // A zero Z or zero mass gives zero pressure with no formula.
                    if (_Zresult * _m_for_Z == 0)
                    {
                        _dP = 0;
                        _latexCategory.AddParagraph("Так как коэффициент $Z$ участия в горении паров жидкости равен нулю, возникновение источника зажигания не приведёт к взрыву, и расчётное давление взрыва будет равно нулю.");
                    }
                    else
                    {
                        room.T.ToLatexString("0.#", out sr6, telrara.Properties.Resources.muDegree, out str_t_room);
                        // A single-component liquid uses Pmax and the stoichiometric
                        // concentration; any other substance uses the heat-of-combustion formula.
                        if (Substance is CSingleLiquid sl)
                        {
                            Ro = Vapor.getRo(room.T);
                            string Ro2, s2;
                            Ro.ToLatexString("0.###", out Ro2, telrara.Properties.Resources.muKgPerM3, out s2);
                            // Example: Pmax 900, m 1, Z 0.3, Vsv 250, ρ 3 and C 2 give
                            // 799·0.3·100/(250·3·2·3) ≈ 5.33.
                            _dP = (sl.Pmax - 101) * _m_for_Z * _Zresult * 100 / (room.Vsv * Ro * sl.C * 3);
                            _latexCategory.AddParagraph(@"Избыточное давление взрыва $\Delta P$ для индивидуальных горючих веществ, состоящих из атомов С, Н, О, N, Сl, Вr, I, F определяется по формуле:");
                            _latexCategory.AddEquation(@"\Delta P = \left( P_{max} - P_0 \right) \frac{mZ}{V_{св}\rho_{г{,}п}} \cdot \frac{100}{C_{ст}} \cdot \frac{1}{K_н} = " + this.StrF("dP") + ",");
                            _latexCategory.AddParagraph("где:");
                            using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                            {
                                tbl.AddRow(@"$P_{max}$~–", "максимальное давление, развиваемое при сгорании стехиометрической газовоздушной или паровоздушной смеси в замкнутом объёме", "$" + sl.StrF("Pmax") + "$");
                                tbl.AddRow(@"$P_0$~–", "начальное давление", "$101 кПа$");
                                tbl.AddRow(@"$m$~–", "масса горючего вещества", "$" + this.StrF("m_for_Z") + "$");
                                tbl.AddRow(@"$Z$~–", "коэффициент участия горючих веществ в горении", "$" + this.StrF("Zresult") + "$");
                                tbl.AddRow(@"$V_{св}$~–", "свободный объём помещения", "$" + room.StrF("Vsv") + "$");
                                tbl.AddRow(@"$\rho_{г{,}п}$~–", "плотность газа или пара при расчётной температуре ($" + str_t_room + "$)", "$" + s2 + "$");
                                tbl.AddRow(@"$C_{ст}$~–", @"стехиометрическая концентрация ГГ или паров ЛВЖ и ГЖ $(100 / (1 + 4{,}84 \cdot " + sl.Str("beta") + @"))$", "$" + sl.Str("C") + "$~\\%~об.");
                                tbl.AddRow(@"$K_н$~–", "коэффициент, учитывающий негерметичность помещения и неадиабатичность процесса горения", "$3$");
                            }
                        }
                        else
                        {
                            // Example: m 1, Z 0.3, H 46, Vsv 250, air density 1.2 and room T 20
                            // give 1.38e7·101/(250·1.2·1010·293·3) ≈ 5.23.
                            _dP = _m_for_Z * _Zresult * Substance.H * 1e6 * 101 / (room.Vsv * room.Ro * 1010 * (room.T + 273) * 3);
                            _latexCategory.AddParagraph(@"Избыточное давление взрыва $\Delta P$ для веществ, не являющихся индивидуальным горючим веществом, состоящим из атомов С, Н, О, N, Сl, Вr, I, F, определяется по формуле:");
                            _latexCategory.AddEquation(@"\Delta P = \frac{m H_т P_0 Z \cdot 10^6}{V_{св}\rho_в C_p (T_0 + 273)} \cdot \frac{1}{K_н} = " + this.StrF("dP") + ",");
                            _latexCategory.AddParagraph("где:");
                            using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                            {
                                tbl.AddRow(@"$m$~–", "масса горючего вещества", "$" + this.StrF("m_for_Z") + "$");
                                tbl.AddRow(@"$H_т$~–", "теплота сгорания", "$" + Substance.StrF("H") + "$");
                                tbl.AddRow(@"$P_0$~–", "начальное давление", "$101 кПа$");
                                tbl.AddRow(@"$Z$~–", "коэффициент участия горючих веществ в горении", "$" + this.StrF("Zresult") + "$");
                                tbl.AddRow(@"$V_{св}$~–", "свободный объём помещения", "$" + room.StrF("Vsv") + "$");
                                tbl.AddRow(@"$\rho_в$~–", "плотность воздуха при расчётной температуре ($" + str_t_room + "$)", "$" + room.StrF("Ro") + "$");
                                tbl.AddRow(@"$C_p$~–", "теплоёмкость воздуха", @"$1010 Дж/(кг \cdot К)$");
                                tbl.AddRow(@"$T_0$~–", "начальная температура воздуха", "$" + str_t_room + "$");
                                tbl.AddRow(@"$K_н$~–", "коэффициент, учитывающий негерметичность помещения и неадиабатичность процесса горения", "$3$");
                            }
                        }
                    }


                    // Определение объёма взрывоопасной смеси
                    if (room.CategoryByUser == TRoomCategory.rcUnknown && room.RoomFeature == RoomFeature.None)
                    {
                        _latexCategory.AddParagraph(@"\textbf{Определение объёма взрывоопасной смеси}");


                        // Returning here also skips the closing break; nothing else follows in the
                        // method.
                        if (_dP == 0)
                        {
                            _latexCategory.AddParagraph(@"Так как коэффициент $Z$ участия в горении паров жидкости равен нулю, взрывоопасная смесь не образуется, её объём принимается равным нулю.");
                            _cloudVolume = 0;
                            return;
                        }
                        else
                        {
                            _latexCategory.AddParagraph(@"Объём пара:");
                            Ro = Vapor.getRo(room.T);
                            string Ro2, s2;
                            Ro.ToLatexString("0.###", out Ro2, telrara.Properties.Resources.muKgPerM3, out s2);
                            // Vapor volume = m·Z/ρ; 1·0.3/3 = 0.1.
                            double Vpar = _m_for_Z * _Zresult / Ro;
                            string s12, s1;
                            Vpar.ToLatexString("0.#", out s1, telrara.Properties.Resources.muM3, out s12);
                            _latexCategory.AddEquation(@"V_п = mZ / \rho_п = " + s12 + ",");
                            _latexCategory.AddParagraph(@"где:");

                            using (var tbl = _latexCategory.NewTable("", new double[] { 0.1, 0.7, 0.2 }))
                            {
                                tbl.AddRow(@"$m$~–", "масса горючего вещества", "$" + this.StrF("m_for_Z") + "$");
                                tbl.AddRow(@"$Z$~–", "коэффициент участия горючих веществ в горении", "$" + this.StrF("Zresult") + "$");
                                tbl.AddRow(@"$\rho_г$~–", "плотность пара при расчётной температуре", "$" + s2 + "$");
                            }
                            _latexCategory.AddParagraph(@"Объём взрывоопасной смеси:");
                            // Cloud volume at the lower limit: 0.1·100/1.2 ≈ 8.33, below 5 % of
                            // 250 (12.5). UpdateClassPUE uses the same comparison.
                            _cloudVolume = Vpar * 100 / Vapor.Clow;
                            _latexCategory.AddEquation(@"V_{В.О.С.} = V_п \cdot 100 / C_{НКПР} = " + this.StrF("CloudVolume") + ",");
                            _latexCategory.AddParagraph(@"где $C_{НКПР} = " + Vapor.Str("Clow") + @"$~\% об. -- нижний концентрационный предел распространения пламени.");
                            _latexCategory.AddParagraph(@"Объём взрывоопасной смеси " + ((_cloudVolume > 0.05 * room.Vsv) ? "превышает" : "не превышает") + " 5\\% свободного объёма помещения.");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides the zone class from the fuel flag, the flash point, the room feature, the cloud
        /// volume and the mixture condition, checked in that order. The first matching rule wins.
        /// </summary>
        public override void UpdateClassPUE(IPlacement placement)
        {
            if (_IsUsedAsFuel)
            {
                ClassPUE = TClassPUE.cpNone;
                return;
            }
            // High-flash liquids below their flash point give no class.
            if(Liquid.Tvsp >= 61 && t < Liquid.Tvsp)
            {
                ClassPUE = TClassPUE.cpNone;
                return;
            }
            var room = placement.getObjectCast<IRoom>();
            // Car rooms keep the class that CalculateCategory already set.
            if(room.RoomFeature == RoomFeature.CarParking || room.RoomFeature == RoomFeature.CarService)
            {
                return;
            }
            // A computed zero cloud means no class. NaN from Reset does not match and falls
            // through to the mixture rules.
            if (_cloudVolume == 0)
            {
                ClassPUE = TClassPUE.cpNone;
            }
            else switch (ExplosionMixtureCondition)
                {
                    case TExplosionMixtureCondition.emcWorking:
                        ClassPUE = TClassPUE.cpV1;
                        break;
                    // Для выставки ClassPUE
                    default:
                        // A laboratory whose cloud is at most 5 % of the free volume gets the
                        // laboratory classes; with exhaust it gets the exhaust variant.
                        if (ClassPUESpecificity.Value == (int)TClassPUESpecificity.csLaboratory && _cloudVolume <= 0.05 * room.Vsv)
                        {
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
                        {
                            ClassPUE = TClassPUE.cpV1a;
                        }
                        break;
                }
            // The description is appended to the same log as the class text that UpdateClassFZ
            // writes.
            _latexClassPUE.AddParagraph(TClassPUEExtentions.GetDescriptionInLatex(ClassPUE));
        }

        /// <summary>
        /// Mirrors UpdateClassPUE, but the laboratory case is decided by an explosion pressure of
        /// at most 5 instead of the cloud share. Working conditions pick 2a for fuel and 1a
        /// otherwise.
        /// </summary>
        public override void UpdateClassFZ(IPlacement placement)
        {
            var room = placement.getObjectCast<IRoom>();
            // Unlike UpdateClassPUE, the car-room check runs before the flash-point check, and the
            // fuel flag matters only under working conditions.
            if (room.RoomFeature == RoomFeature.CarParking || room.RoomFeature == RoomFeature.CarService)
            {
                return;
            }

            if (Liquid.Tvsp >= 61 && t < Liquid.Tvsp)
            {
                ClassFZ = TClassFZ.czNone;
                return;
            }
            if (_cloudVolume == 0)
            {
                ClassFZ = TClassFZ.czNone;
            }
            else switch (ExplosionMixtureCondition)
                {
                    case TExplosionMixtureCondition.emcWorking:
                        if (IsUsedAsFuel)
                        {
                            ClassFZ = TClassFZ.cz2a;
                        }
                        else
                        {
                            ClassFZ = TClassFZ.cz1a;
                        }
                        break;
                    // Для выставки ClassFZ
                    default:
                        if (ClassPUESpecificity.Value == (int)TClassPUESpecificity.csLaboratory && _dP <= 5)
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
                        break;
                }
            _latexClassPUE.AddParagraph(TClassFZExtentions.GetDescriptionInLatex(ClassFZ));
        }

        /// <summary>
        /// Below 11 the result falls linearly as 26 - Hparam, so Hparam 4 gives 22; from 11 upward,
        /// and for NaN, it is 15.
        /// </summary>
        public override double GetLmin(double Hparam = 0)
        {
            if (!(Hparam < 11))
            {
                return 15d;
            }
            else
            {
                return 26d - Hparam;
            }
        }

        /// <summary>
        /// Создание нового объекта проекта путём его клонирования.
        /// </summary>
        /// <param name="copyObject"></param>
        public override void copyPropertyValues(IObject copyObject)
        {
            // Expects copyObject to be a CLiquidLoading, because the spill surface is copied from
            // its surface field.
            CLiquidLoading i = copyObject as CLiquidLoading;
            _AppLiquidEvaporationSurface.copyPropertyValues(i._AppLiquidEvaporationSurface);
            // The two properties bound to the spill surface are excluded here, leaving their
            // values to the surface copy above.
            base.copyPropertyValues(copyObject, new string[] { "m_liquid_app", "square_liquid_app" });
        }

        /// <summary>
        /// Public spill surface, filled by Calc_m with mass and area. It is listed first by
        /// GetEnabledSurfaces(true) and is the target of two bound properties.
        /// </summary>
        public CEvaporationSurface _AppLiquidEvaporationSurface = new CEvaporationSurface();

        /// <summary>
        /// Масса жидкости, испарившейся с поверхности распыления
        /// </summary>
        private double _m_spray_without_vent = 0.5;

        /// <summary>
        /// Default spraying duration in seconds; it competes with the surface times for
        /// _maxVaporingTime.
        /// </summary>
        private double _Tspraying = 300;

    }
}
