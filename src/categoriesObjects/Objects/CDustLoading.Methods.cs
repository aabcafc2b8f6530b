/*
 * Registers the editable and report-only properties of the dust load and supplies its default
 * name. Each property is tied to a backing field by a string name, so the calculation reads and
 * writes fields directly while the property layer handles display, limits and report formatting.
 * Change handlers keep linked values in step (β₁ with β₂, cone height with cloud volume) and call
 * UpdatePropertiesCondition to show or hide inputs. initialize calls that method once at the end,
 * so the first display already matches the stored selections.
 */
using telrara.Objects;
using System.Collections.Generic;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;
using telrara.Exceptions;
using categories.Exceptions;

namespace categories.Objects
{
    public partial class CDustLoading : CExplosionLoading, ITechApparateDust
    {
        /// <summary>
        /// Calls the base first, then registers the properties in a fixed order. The field names
        /// passed as strings must match the fields of this class exactly, and
        /// UpdatePropertiesCondition at the end looks properties up by name, so every property it
        /// touches must be added before it runs.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Mdust enters Calc_m as the apparatus part of m_ав = (Mdust + qsum·T)·Kp.
            IDoubleProperty Mdust = new CDoubleProperty("Mdust", this, "_Mdust")
            {
                DisplayName = categories.Properties.Resources.MdustLong,
                Category = "01_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                MinValue = 0,
                isInReport = true,
                isAffectsTheResult = true
            };

            addProperty(Mdust);

            // FullMdust takes the place of Mdust only in FullMassForCategoryV; the pressure
            // calculation never reads it.
            IDoubleProperty FullMdust = new CDoubleProperty("FullMdust", this, "_FullMdust")
            {
                DisplayName = categories.Properties.Resources.FullMdust,
                Category = "01_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                MinValue = 0,
                isInReport = true,
                isAffectsTheResult = true
            };

            addProperty(FullMdust);

            // Disp is the only input Calc_m passes to the Kp helper; it has no change handler and
            // is not flagged for the report.
            IDoubleProperty Disp = new CDoubleProperty("Disp", this, "_Disp")
            {
                DisplayName = categories.Properties.Resources.DustDispersion,
                Category = "01_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.mumkm,
                MinValue = 0
            };
            addProperty(Disp);

            // Item codes are the TSwitchOffMethod values, so the stored pair's Value can be cast
            // straight back to that enum.
            IComboBoxProperty SwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, "_SwitchOffMethod")
            {
                DisplayName = Resources.SwitchOffMethod
            };
            SwitchOffMethod.Items.Add(Resources.soNotDefined, (int)TSwitchOffMethod.soNotDefined);
            SwitchOffMethod.Items.Add(Resources.soManual, (int)TSwitchOffMethod.soManual);
            SwitchOffMethod.Items.Add(Resources.soAutomatic120, (int)TSwitchOffMethod.soAutomatic120);
            SwitchOffMethod.Items.Add(Resources.soAutomaticX, (int)TSwitchOffMethod.soAutomaticX);
            // Choosing a method presets SwitchOffTime through SwitchOffMethodUpdate, which then
            // refreshes which fields are editable.
            SwitchOffMethod.OnChange = SwitchOffMethodUpdate;
            SwitchOffMethod.Category = "01_Calc";
            SwitchOffMethod.isAffectsTheResult = true;
            addProperty(SwitchOffMethod);

            // The time is in seconds and starts read-only, so a new load shows it locked until
            // UpdatePropertiesCondition allows entry.
            IDoubleProperty SwitchOffTime = new CDoubleProperty("SwitchOffTime", this, "_SwitchOffTime")
            {
                DisplayName = Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "01_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                isAffectsTheResult = true,
                isInReport = true
            };
            addProperty(SwitchOffTime);

            // Kfire multiplies the whole deposited mass m_п in Calc_m; the 0..1 range keeps it a
            // fraction.
            IDoubleProperty Kfire = new CDoubleProperty("Kfire", this, "_Kfire")
            {
                DisplayName = Resources.Kfire,
                ToolTip = Resources.KfireLong,
                Category = "01_Calc",
                isInReport = true,
                Format = "0.##",
                MinValue = 0.0,
                MaxValue = 1.0,
                isAffectsTheResult = true
            };

            addProperty(Kfire);

            // DustF sets Z = 0.5·DustF, so its 0..1 range keeps Z between 0 and 0.5; Calc_m and
            // the cloud-volume formula divide by Z.
            IDoubleProperty DustF = new CDoubleProperty("DustF", this, "_DustF")
            {
                DisplayName = Resources.DustFShort,
                ToolTip = Resources.DustFLong,
                Category = "01_Calc",
                Format = "0.##",
                MinValue = 0.0,
                MaxValue = 1.0,
                isInReport = true
            };

            addProperty(DustF);

            // Both cleaning selectors offer the same four items; Kclean turns the selected code
            // into the divisor 0.6, 0.7, 0.7 or 0.9 that scales m1 or m2.
            IComboBoxProperty CleaningType_1 = new CComboBoxProperty("CleaningType_1", this, "_CleaningType_1")
            {
                DisplayName = Resources.CleaningType_1
            };

            CleaningType_1.Items.Add(Resources.ctManual06, (int)TCleaningType.ctManual06);
            CleaningType_1.Items.Add(Resources.ctManual07, (int)TCleaningType.ctManual07);
            CleaningType_1.Items.Add(Resources.ctMechanic09, (int)TCleaningType.ctMechanic09);
            CleaningType_1.Items.Add(Resources.ctMechanic07, (int)TCleaningType.ctMechanic07);
            CleaningType_1.Category = "01_Calc";
            CleaningType_1.isAffectsTheResult = true;
            addProperty(CleaningType_1);

            IComboBoxProperty CleaningType_2 = new CComboBoxProperty("CleaningType_2", this, "_CleaningType_2")
            {
                DisplayName = Resources.CleaningType_2
            };
            CleaningType_2.Items.Add(Resources.ctManual06, (int)TCleaningType.ctManual06);
            CleaningType_2.Items.Add(Resources.ctManual07, (int)TCleaningType.ctManual07);
            CleaningType_2.Items.Add(Resources.ctMechanic09, (int)TCleaningType.ctMechanic09);
            CleaningType_2.Items.Add(Resources.ctMechanic07, (int)TCleaningType.ctMechanic07);
            CleaningType_2.Category = "01_Calc";
            CleaningType_2.isAffectsTheResult = true;
            addProperty(CleaningType_2);

            // From here on, hidden properties expose calculated intermediates such as mav, so that
            // report lines can format them by name through StrF; they are not meant for editing.
            IDoubleProperty mav = new CDoubleProperty("mav", this, "_mav")
            {
                DisplayName = "Расчётная масса пыли, поступившей в помещение в результате аварийной ситуации",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
        };

            addProperty(mav);

            IDoubleProperty qsum = new CDoubleProperty("qsum", this, "_qsum")
            {
                DisplayName = "Производительность, с которой продолжается поступление пылевидных веществ в аварийный аппарат по трубопроводам до момента их отключения",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerS
            };

            addProperty(qsum);

            // Kp and Kvz are hidden yet marked as affecting the result; Calc_m overwrites both on
            // every run.
            IDoubleProperty Kp = new CDoubleProperty("Kp", this, "_Kp")
            {
                DisplayName = "Коэффициент пыления",
                isInReport = true,
                IsVisible = false,
                Format = "0.##",
                isAffectsTheResult = true
            };

            addProperty(Kp);

            IDoubleProperty Kvz = new CDoubleProperty("Kvz", this, "_Kvz")
            {
                DisplayName = "Доля отложившейся в помещении пыли, способной перейти во взвешенное состояние в результате аварийной ситуации",
                isInReport = true,
                IsVisible = false,
                Format = "0.##",
                isAffectsTheResult = true
            };

            addProperty(Kvz);

            IDoubleProperty mvz = new CDoubleProperty("mvz", this, "_mvz")
            {
                DisplayName = "Масса взвихрившейся пыли",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
            };

            addProperty(mvz);

            IDoubleProperty mp = new CDoubleProperty("mp", this, "_mp")
            {
                DisplayName = "Масса отложившейся в помещении пыли к моменту аварии",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
            };

            addProperty(mp);

            // Code 0 selects formula A.22 (M, β inputs) and code 1 selects A.23 (G, F, τ inputs);
            // the tooltip joins four resource strings with line breaks.
            IComboBoxProperty FormulaType = new CComboBoxProperty("FormulaType", this, "_FormulaType")
            {
                DisplayName = Resources.DustFormulaType,
                ToolTip = Resources.DustFormulaTypeToolTip1 + '\n' + Resources.DustFormulaTypeToolTip2 + '\n' + Resources.DustFormulaTypeToolTip3+'\n'+ Resources.DustFormulaTypeToolTip4
            };

            FormulaType.Items.Add("(А.22)", 0);
            FormulaType.Items.Add("(А.23)", 1);
            FormulaType.Category = "01_Calc";
            FormulaType.isAffectsTheResult = true;
            // Switching formula only changes which input groups are visible; nothing is
            // recalculated here.
            FormulaType.OnChange = (c) => UpdatePropertiesCondition();
            addProperty(FormulaType);

            IDoubleProperty m1 = new CDoubleProperty("m1", this, "_m1")
            {
                DisplayName = "Масса пыли, оседающей на труднодоступных для уборки поверхностях в помещении за период времени между генеральными уборками",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
            };

            addProperty(m1);

            IDoubleProperty m2 = new CDoubleProperty("m2", this, "_m2")
            {
                DisplayName = "Масса пыли, оседающей на доступных для уборки поверхностях в помещении за период времени между текущими уборками",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg
            };

            addProperty(m2);

            // mroom1 and mroom2 start hidden and are shown by UpdatePropertiesCondition when A.22
            // is selected.
            IDoubleProperty mroom1 = new CDoubleProperty("mroom1", this, "_mroom1")
            {
                DisplayName = "M₁",
                ToolTip = Resources.mroom1ToolTip,
                Category = "02_Calc",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                isAffectsTheResult = true
            };

            addProperty(mroom1);

            IDoubleProperty mroom2 = new CDoubleProperty("mroom2", this, "_mroom2")
            {
                DisplayName = "M₂",
                ToolTip = Resources.mroom2ToolTip,
                Category = "02_Calc",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                isAffectsTheResult = true
            };

            addProperty(mroom2);

            // β₁ and β₂ each rewrite the other on change so the pair keeps summing to 1; entering
            // β₁ = 0.3 sets β₂ = 0.7. The field defaults 1 and 0 already sum to 1.
            IDoubleProperty beta1 = new CDoubleProperty("beta1", this, "_beta1")
            {
                DisplayName = "β₁",
                ToolTip = Resources.DustLoadingBeta1ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.##",
                MinValue = 0,
                MaxValue = 1,
                isAffectsTheResult = true,
                OnChange = (_) => _beta2 = 1.0 - _beta1
            };

            addProperty(beta1);

            IDoubleProperty beta2 = new CDoubleProperty("beta2", this, "_beta2")
            {
                DisplayName = "β₂",
                ToolTip = Resources.DustLoadingBeta2ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.##",
                MinValue = 0,
                MaxValue = 1,
                isAffectsTheResult = true,
                OnChange = (_) => _beta1 = 1.0 - _beta2
            };

            addProperty(beta2);

            // F, G and τ feed formula A.23 and start hidden; they become visible when A.23 is
            // chosen.
            IDoubleProperty Fp1 = new CDoubleProperty("Fp1", this, "_Fp1")
            {
                DisplayName = "F₁",
                ToolTip = Resources.DustLoadingFp1ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Fp1);

            IDoubleProperty Fp2 = new CDoubleProperty("Fp2", this, "_Fp2")
            {
                DisplayName = "F₂",
                ToolTip = Resources.DustLoadingFp2ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM2,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Fp2);

            IDoubleProperty Gp1 = new CDoubleProperty("Gp1", this, "_Gp1")
            {
                DisplayName = "G₁",
                ToolTip = Resources.DustLoadingGp1ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM2h,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Gp1);

            IDoubleProperty Gp2 = new CDoubleProperty("Gp2", this, "_Gp2")
            {
                DisplayName = "G₂",
                ToolTip = Resources.DustLoadingGp2ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM2h,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Gp2);

            IDoubleProperty Tdusting1 = new CDoubleProperty("Tdusting1", this, "_Tdusting1")
            {
                DisplayName = "τ₁",
                ToolTip = Resources.Tdusting1ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muHour,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Tdusting1);

            IDoubleProperty Tdusting2 = new CDoubleProperty("Tdusting2", this, "_Tdusting2")
            {
                DisplayName = "τ₂",
                ToolTip = Resources.Tdusting2ToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muHour,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Tdusting2);

            // α is used by both formulas, so unlike the groups around it, it is not toggled by the
            // formula choice.
            IDoubleProperty alpha = new CDoubleProperty("alpha", this, "_alpha")
            {
                DisplayName = "α",
                ToolTip = Resources.DustLoadingAlphaToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.##",
                MinValue = 0,
                MaxValue = 1,
                isAffectsTheResult = true
            };

            addProperty(alpha);

            // CleaningK1 and CleaningK2 receive the divisors Kclean returns and exist only for the
            // report.
            IDoubleProperty CleaningK1 = new CDoubleProperty("CleaningK1", this, "_CleaningK1")
            {
                DisplayName = Resources.CleaningK1ToolTip,
                isInReport = true,
                IsVisible = false,
                Format = "0.##"
            };

            addProperty(CleaningK1);

            IDoubleProperty CleaningK2 = new CDoubleProperty("CleaningK2", this, "_CleaningK2")
            {
                DisplayName = Resources.CleaningK2ToolTip,
                isInReport = true,
                IsVisible = false,
                Format = "0.##"
            };

            addProperty(CleaningK2);

            // Codes 0, 1 and 2 stand for unknown, manual entry and cone volume; Calc_m and
            // UpdatePropertiesCondition branch on them through the VdustOption accessor.
            IComboBoxProperty VdustOption = new CComboBoxProperty("VdustOption", this, "_VdustOption")
            {
                DisplayName = "Объём облака",
                ToolTip = Resources.VdustIsKnownToolTip,
                Category = "02_Calc",
                isAffectsTheResult = true
            };
            VdustOption.Items.Add(telrara.Properties.Resources.NoValue, 0);
            VdustOption.Items.Add(Resources.ceManual, 1);
            VdustOption.Items.Add(Resources.ByConeVolume, 2);
            // Picking the cone option recomputes Vdust from the current height at once, so the
            // read-only volume shown already matches the cone before any calculation.
            VdustOption.OnChange = (_) =>
            {
                if ((this.VdustOption == TVdustOption.ByCone)) OnConeHeightChanged();
                UpdatePropertiesCondition();
            };
            addProperty(VdustOption);

            // Setting this hidden flag true forces the manual cloud-volume option; setting it
            // false leaves the option as it is.
            IBoolProperty VdustIsKnown = new CBoolProperty("VdustIsKnown", this, "_VdustIsKnown")
            {
                IsVisible = false,
                OnChange = (_) => { if (_VdustIsKnown) _VdustOption = new KeyValuePair<string, int>(Resources.ceManual, 1); }
            };
            addProperty(VdustIsKnown);

            // Every height change recomputes Vdust = 1.05·h³; the 0.1 lower bound keeps the cone
            // volume above zero.
            IDoubleProperty VdustConeHeight = new CDoubleProperty("VdustConeHeight", this, "_VdustConeHeight")
            {
                DisplayName = "Высота конуса",
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 0.1,
                isAffectsTheResult = true,
                OnChange = (_) => OnConeHeightChanged()
            };
            addProperty(VdustConeHeight);

            // Vdust is editable under manual entry and read-only under the cone option, where
            // OnConeHeightChanged writes it.
            IDoubleProperty Vdust = new CDoubleProperty("Vdust", this, "_Vdust")
            {
                DisplayName = Resources.Vdust,
                ToolTip = Resources.VdustToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM3,
                MinValue = 0,
                isAffectsTheResult = true
            };

            addProperty(Vdust);

            // Code 0 takes ro as typed; otherwise Calc_m computes it from the heat of combustion
            // when RhoOption is ByDiagram. The change handler hides the ro field in that case.
            IComboBoxProperty RhoOption = new CComboBoxProperty("RhoOption", this, "_RhoOption")
            {
                DisplayName = Resources.DustRoShort,
                ToolTip = Resources.DustRoToolTip,
                Category = "02_Calc",
                isAffectsTheResult = true
            };

            RhoOption.Items.Add(Resources.ceManual, 0);
            RhoOption.Items.Add(Resources.Calculate, 1);
            RhoOption.OnChange = (_) => UpdatePropertiesCondition();

            addProperty(RhoOption);

            // Calc_m divides by ro, and the lower bound of 0.001 keeps a typed value above zero;
            // under the computed option Calc_m overwrites it.
            IDoubleProperty ro = new CDoubleProperty("ro", this, "_ro")
            {
                DisplayName = Resources.DustRoShort,
                ToolTip = Resources.DustRoToolTip,
                Category = "02_Calc",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                MinValue = 0.001,
                MaxValue = 1,
                isAffectsTheResult = true
            };

            addProperty(ro);

            // m_18 and m_by_volume are the two candidate masses Calc_m compares once a cloud
            // volume is given or capped.
            IDoubleProperty m_18 = new CDoubleProperty("m_18", this, "_m_18")
            {
                DisplayName = "Масса пыли без сравнения (А.18)",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };

            addProperty(m_18);

            IDoubleProperty m_by_volume = new CDoubleProperty("m_by_volume", this, "_m_by_volume")
            {
                DisplayName = "Масса пыли по объёму пылевоздушного облака",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };

            addProperty(m_by_volume);

            // msum_with_vent and m_for_Z are two names bound to the same field _m, so report lines
            // can label the final mass differently.
            IDoubleProperty m = new CDoubleProperty("msum_with_vent", this, "_m")
            {
                DisplayName = "msum",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };

            addProperty(m);

            IDoubleProperty m_for_Z = new CDoubleProperty("m_for_Z", this, "_m")
            {
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKg,
                IsVisible = false
            };

            addProperty(m_for_Z);

            // Applies the visibility rules once, so the stored formula, cloud option and
            // switch-off method are reflected before any user change.
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Returns the resource text used as the name of a dust load.
        /// </summary>
        public override string getDefaultName()
        {
            return Resources.DustLoading;
        }
    }
}
