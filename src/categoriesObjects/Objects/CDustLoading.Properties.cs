/*
 * Exposes the dust load's inputs and carries out its calculation. CalculateCategory takes the room
 * from the placement and calls Calc_m, which builds the suspended dust mass step by step while
 * writing each formula into the LaTeX report. It then derives the excess explosion pressure and,
 * when the room category is not set by the user, the explosive cloud volume. Calc_m leaves qsum,
 * Kp and mvz in fields that FullMassForCategoryV reuses later, so that property reflects the last
 * calculation. Here too are the visibility rules, switch-off time handling, class selection by
 * Dust.nkpv and the distance table in GetLmin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using telrara.Objects;
using telrara.Exceptions;
using categories.BaseClasses;
using LaTeX;
using categories.Properties;
using categories.Exceptions;

namespace categories.Objects
{
    public partial class CDustLoading : CExplosionLoading, ITechApparateDust
    {
        /// <summary>
        /// The getter returns the field; the setter goes through setPropertyValue with the
        /// registered property name.
        /// </summary>
        public KeyValuePair<string, int> SwitchOffMethod
        {
            get { return _SwitchOffMethod; }
            set { setPropertyValue("SwitchOffMethod", value); }
        }

        /// <summary>
        /// Change handler for the switch-off method. obj is the combo-box property itself, and its
        /// current code picks a preset time; for the not-defined code no case matches and the time
        /// is kept.
        /// </summary>
        private void SwitchOffMethodUpdate(object obj)
        {
            IProperty prOffTime = getProperty("SwitchOffTime");
            TSwitchOffMethod typeOfOffTime = (TSwitchOffMethod)(obj as CComboBoxProperty).getValue().Value;
            switch (typeOfOffTime)
            {
                case TSwitchOffMethod.soManual:
                    prOffTime.setValue(300); break;
                case TSwitchOffMethod.soAutomatic120:
                    prOffTime.setValue(120); break;
                // This case only seeds 3 s; UpdatePropertiesCondition then unlocks the field so
                // the actual time can be entered.
                case TSwitchOffMethod.soAutomaticX:
                    prOffTime.setValue(3); break; //оценочное для того, чтобы в столбце модели Условия горения хранился не прочерк
            }
            // The read-only and visible state of SwitchOffTime depends on the new method, so the
            // rules are applied again.
            UpdatePropertiesCondition();
        }

        /// <summary>
        /// Время отключения аппарата
        /// </summary>
        public double SwitchOffTime
        {
            // Throws PropertyIsNotDefinedException only when the load has at least one pipeline
            // child and no method is chosen. Without pipelines the stored time is returned even if
            // the method is undefined; in Calc_m it then multiplies a qsum of zero.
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

        /// <summary>
        /// Горючее вещество
        /// </summary>
        public IDust Dust
        {
            // Null when the assigned substance is not an IDust, because of the as cast.
            get { return Substance as IDust; }
        }


        /// <summary>
        /// Масса горючего вещества в аппарате, выбрасываемая в помещение при аварии
        /// </summary>
        public double Mdust
        {
            get { return _Mdust; }
            set { setPropertyValue("Mdust", value); }
        }

        /// <summary>
        /// Picks the dust with the alphabetically first SubstanceName from the model's first
        /// substance manager and returns true; with no dust the substance is left unchanged and
        /// false is returned.
        /// </summary>
        public override bool TrySelectSubstanceFromExisting()
        {
            var dust = _model.getFirstObject<ISubstanceManager>()
                .getChildsCast<IDust>().OrderBy(x => x.SubstanceName)
                .FirstOrDefault();

            if (dust != null)
            {
                Substance = dust;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Дисперсность пыли, используемая при расчете избыточного давления взрыва методом 1 и 2
        /// </summary>
        public double Disp
        {
            get
            {
                return _Disp;
            }
        }

        /// <summary>
        /// Under A.22 the M and β inputs are shown; under A.23 the F, G and τ inputs are shown
        /// instead. Properties are looked up by name, so each must have been registered in
        /// initialize.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            bool Formula22 = _FormulaType.Value == (int)TFormulaType.ft22;

            getProperty("mroom1").IsVisible = Formula22;
            getProperty("mroom2").IsVisible = Formula22;
            getProperty("beta1").IsVisible = Formula22;
            getProperty("beta2").IsVisible = Formula22;

            getProperty("Fp1").IsVisible = !Formula22;
            getProperty("Fp2").IsVisible = !Formula22;
            getProperty("Gp1").IsVisible = !Formula22;
            getProperty("Gp2").IsVisible = !Formula22;
            getProperty("Tdusting1").IsVisible = !Formula22;
            getProperty("Tdusting2").IsVisible = !Formula22;

            // Cone height shows only under the cone option. Vdust is hidden while the volume is
            // unknown and is read-only under the cone, where it is computed.
            getProperty("VdustConeHeight").IsVisible = (VdustOption == TVdustOption.ByCone);
            var prDust = getProperty("Vdust");
            if (prDust != null)
            {
                prDust.IsVisible = VdustOption != TVdustOption.Unknown;
                prDust.IsReadOnly = VdustOption == TVdustOption.ByCone;
            }
            getProperty("RhoOption").IsVisible = (VdustOption != TVdustOption.Unknown);
            // ro is hidden both while the cloud volume is unknown and when it is computed by
            // diagram.
            getProperty("ro").IsVisible = (VdustOption != TVdustOption.Unknown) && RhoOption != TRhoOption.ByDiagram;

            // The time is editable only for the automatic method with an entered time, and it is
            // hidden while the method is undefined.
            getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod.Value != (int)TSwitchOffMethod.soAutomaticX;
            getProperty("SwitchOffTime").IsVisible = SwitchOffMethod.Value != (int)TSwitchOffMethod.soNotDefined;

            // The base call comes last, after this class has set its own fields' state.
            base.UpdatePropertiesCondition(bWithChilds);
        }

        /// <summary>
        /// Casts the stored combo code to TVdustOption; the code must be one of the enum values
        /// registered as items.
        /// </summary>
        protected TVdustOption VdustOption
        {
            get { return (TVdustOption)_VdustOption.Value; }
        }

        /// <summary>
        /// Computes the volume of a cone whose radius equals its height: V = πh³/3, and 1.05 is π/3
        /// (≈ 1.047) rounded. For example, h = 2 gives 8.4. It writes the field directly, so no
        /// Vdust change handler runs.
        /// </summary>
        protected void OnConeHeightChanged()
        {
            _Vdust = 1.05 * Math.Pow(_VdustConeHeight, 3);
        }

        /// <summary>
        /// F - массовая доля частиц пыли размером менее критического
        /// </summary>
        public double DustF
        {
            get
            {
                return _DustF;
            }
        }

        /// <summary>
        /// Computes the suspended dust mass _m and stores every intermediate in fields. The report
        /// text is written as values are computed, and StrF reads the fields, so each report line
        /// must follow the assignment of the value it prints.
        /// </summary>
        private void Calc_m(IRoom room)
        {
            _latexCategory.AddParagraph("\\textbf{Определение массы взвешенной в объёме помещения пыли, образовавшейся в результате аварийной ситуации}");
            // Sums q over enabled pipeline children; DefaultIfEmpty makes the sum 0 when none
            // exist or none are enabled.
            _qsum = getChildsCast<IInPipeline>().Where(p => p.IsEnabled).Select(p => p.q).DefaultIfEmpty().Sum();
            // Local helper: under the ByDiagram option it sets _ro as a side effect and returns
            // report text; otherwise it returns empty text. Both branches below call it before
            // using _ro.
            string getRoByDiagramCalculationLog()
            {
                StringBuilder doc = new StringBuilder();
                if (RhoOption == TRhoOption.ByDiagram)
                {
                    doc.AddParagraph(
                        $"Стехиометрическая концентрация горючей пыли в аэровзвеси определена следующим образом. " +
                        $"Расход воздуха, необходимого для полного сгорания топлива, составляет 1,1~м³ на каждые " +
                        $"1000~ккал (4{{,}}184~МДж) выделенного тепла [Пейсахов~И.Л. Атлас диаграмм и номограмм по газопылевой технике. Металлургиздат, 1965. Диаграмма 9а]." +
                        $" Теплота сгорания пыли составляет " +
                        $"$H_т = {Dust.StrF("H")}$, следовательно, объём воздуха, необходимого для" +
                        $" полного сгорания 1~кг пыли:");

                    // Air volume needed per kg of dust is 1.1 per 4.184 units of heat; for
                    // example, H = 20 gives 20·1.1/4.184 ≈ 5.26, and then ro ≈ 0.19.
                    double Vair = Dust.H * 1.1 / 4.184;
                    string VairStr = Vair.ToString("0.##").ToLatexEquationString(); ;
                    string VairStrUnit = VairStr + "~\\text{м³}";

                    doc.AddEquation($"V_в = \\frac{{{Dust.Str("H")} \\cdot 1{{,}}1}}{{4{{,}}184}} = {VairStrUnit}.");
                    
                    // The stoichiometric concentration is the reciprocal of that air volume.
                    _ro = 1/Vair;

                    doc.AddParagraph("Таким образом, стехиометрическая концентрация составит:");

                    doc.AddEquation($@"\rho_{{ст}} = \frac{{1}}{{{VairStr}}} = {this.StrF("ro")}.");
                }
                return doc.ToString();
            }

            // Kp depends on Disp alone; the rule itself sits in the helper.
            _Kp = CalcHelperDLL.Calc_Kp(Disp);
            // Reading SwitchOffTime here can throw when pipelines exist without a chosen method.
            // With the defaults Mdust = 5 and no pipelines, mav = 5·Kp.
            _mav = (Mdust + _qsum * SwitchOffTime) * _Kp;
            _latexCategory.AddParagraph("Расчётная масса пыли, поступившей в помещение в результате аварийной ситуации, определяется по формуле:");
            _latexCategory.AddEquation($"m_{{ав}} = (m_{{ап}} + qT)K_п = {this.StrF("mav")},");
            _latexCategory.AddParagraph("где:");
            using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                latexTable.AddRow("$m_{{ап}}$~–", "масса горючей пыли, выбрасываемой в помещение из аппарата", $"${this.StrF("Mdust")}$");
                latexTable.AddRow("$q$~–", "производительность, с которой продолжается поступление пылевидных веществ в аварийный аппарат по трубопроводам до момента их отключения", $"${this.StrF("qsum")}$");
                latexTable.AddRow("$T$~–", "время отключения трубопроводов", $"${this.StrF("SwitchOffTime")}$");
                latexTable.AddRow("$K_п$~–", "коэффициент пыления", $"${this.StrF("Kp")}$");
            }

            // Расчёт по формуле А.22
            if (_FormulaType.Value == (int)TFormulaType.ft22)
            {
                // A.22 branch: each surface type uses its own M and β together with the shared α.
                _m1 = CalcHelperDLL.Calc_mА22(_mroom1, _alpha, _beta1);

                _m2 = CalcHelperDLL.Calc_mА22(_mroom2, _alpha, _beta2);
                _latexCategory.AddParagraph("Масса пыли, оседающей на труднодоступных ($m_1$) и доступных ($m_2$) поверхностях в помещении за межуборочный период, определяется по формуле:");
                _latexCategory.AddEquation($"m_1 = M_1(1 - \\alpha) \\beta_1 = {this.StrF("m1")},");
                _latexCategory.AddEquation($"m_2 = M_2(1 - \\alpha) \\beta_2 = {this.StrF("m2")},");
                _latexCategory.AddParagraph("где:");
                using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    latexTable.AddRow("$M_1$~–", "масса пыли, выделяющаяся в объём помещения за период времени между генеральными пылеуборками", $"${this.StrF("mroom1")}$");
                    latexTable.AddRow("$M_2$~–", "масса пыли, выделяющаяся в объём помещения за период времени между текущими пылеуборками", $"${this.StrF("mroom2")}$");
                    latexTable.AddRow("$\\alpha$~–", "доля выделяющейся в объём помещения пыли, которая удаляется вытяжными вентиляционными системами", $"${this.StrF("alpha")}$");
                    latexTable.AddRow("$\\beta_1$~–", "доля выделяющейся в объём помещения пыли, оседающей на труднодоступных для уборки поверхностях помещения", $"${this.StrF("beta1")}$");
                    latexTable.AddRow("$\\beta_2$~–", "доля выделяющейся в объём помещения пыли, оседающей на доступных для уборки поверхностях помещения", $"${this.StrF("beta2")}$");
                }
            }
            // Расчёт по формуле А.23
            else
            {
                // A.23 branch: each surface type uses its own intensity G, area F and dusting time
                // τ with the shared α. The defaults are G = 0.05, F = 10 and 100, and τ = 40 and
                // 8.
                _m1 = CalcHelperDLL.Calc_mА23(_Gp1, _Fp1, _Tdusting1, _alpha);

                _m2 = CalcHelperDLL.Calc_mА23(_Gp2, _Fp2, _Tdusting2, _alpha);
                _latexCategory.AddParagraph("Масса пыли  $m_1$, $m_2$, оседающей на различных поверхностях в помещении за межуборочный период, определяется по формуле:");
                _latexCategory.AddEquation($"m_1 = G_1 F_1 \\tau_1 (1 - \\alpha) = {this.StrF("m1")},");
                _latexCategory.AddEquation($"m_2 = G_2 F_2 \\tau_2 (1 - \\alpha) = {this.StrF("m2")},");
                _latexCategory.AddParagraph("где:");
                using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                {
                    latexTable.AddRow("$G_1$~–", "интенсивность пылеотложений на труднодоступных доступных площадях помещения", $"${this.StrF("Gp1")}$");
                    latexTable.AddRow("$G_2$~–", "интенсивность пылеотложений на доступных доступных площадях помещения", $"${this.StrF("Gp2")}$");
                    latexTable.AddRow("$F_1$~–", "площадь труднодоступных поверхностей", $"${this.StrF("Fp1")}$");
                    latexTable.AddRow("$F_2$~–", "площадь доступных поверхностей", $"${this.StrF("Fp2")}$");
                    latexTable.AddRow("$\\tau_1$~–", "продолжительность пылевыделения между генеральными пылеуборками", $"${this.StrF("Tdusting1")}$");
                    latexTable.AddRow("$\\tau_2$~–", "продолжительность пылевыделения между текущими пылеуборками", $"${this.StrF("Tdusting2")}$");
                    latexTable.AddRow("$\\alpha$~–", "доля выделяющейся в объём помещения пыли, которая удаляется вытяжными вентиляционными системами", $"${this.StrF("alpha")}$");
                }
            }
            
            // Kclean returns 0 for a code outside its four cases.
            _CleaningK1 = Kclean((TCleaningType)_CleaningType_1.Value);

            _CleaningK2 = Kclean((TCleaningType)_CleaningType_2.Value);

            // Example: m1 = 10, m2 = 2, Kfire = 1, K1 = 0.9 and K2 = 0.6 give 11.11 + 3.33 =
            // 14.44.
            _mp = _Kfire * ((_m1 / _CleaningK1) + (_m2 / _CleaningK2));
            _latexCategory.AddParagraph("Масса отложившейся в помещении пыли к моменту аварии определяется по формуле:");
            _latexCategory.AddEquation($@"m_п = K_г \left( \frac{{m_1}}{{K_{{у1}}}} + \frac{{m_2}}{{K_{{у2}}}} \right) = {this.StrF("mp")},");
            _latexCategory.AddParagraph("где:");
            using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                latexTable.AddRow("$K_г$~–", "доля горючей пыли в общей массе отложений пыли", $"${this.StrF("Kfire")}$");
                latexTable.AddRow("$K_{{у1}}$~–", "коэффициент эффективности пылеуборки для генеральных уборок", $"${this.StrF("CleaningK1")}$");
                latexTable.AddRow("$K_{{у2}}$~–", "коэффициент эффективности пылеуборки для текущих уборок", $"${this.StrF("CleaningK2")}$");
            }

            // Kvz is reset to 0.9 on every run, so a value set through the property does not
            // survive a calculation.
            _Kvz = 0.9;
            // Continuing the example, mvz = 0.9 · 14.44 ≈ 13.0.
            _mvz = _Kvz * _mp;
            _latexCategory.AddParagraph("Расчётная масса взвихрившейся пыли определяется по формуле:");
            _latexCategory.AddEquation($"m_{{вз}} = K_{{вз}} m_п = {this.StrF("mvz")},");
            _latexCategory.AddParagraph($"где: $K_{{вз}} =  {this.StrF("Kvz")}$ -- доля отложившейся в помещении пыли, способной перейти во взвешенное состояние в результате аварийной ситуации.");

            // m_18 is the uncapped mass; _m starts from it and is replaced below only when a cloud
            // volume limits it.
            _m_18 = _mav + _mvz;
            _m = _m_18;
            // Z is needed here because the cloud formulas divide by it; CalculateCategory sets it
            // again to the same value.
            _Zresult = 0.5 * _DustF;            
            
            // Unknown volume: the cloud volume is estimated from the mass, and the mass is reduced
            // only when that volume exceeds the room's free volume.
            if(VdustOption == TVdustOption.Unknown)
            {
                string AboutRo = getRoByDiagramCalculationLog();
                
                // Despite its name this local is a volume (mass·Z/ro), reported in m³. For
                // example, m_18 = 20, Z = 0.5 and ro = 0.25 give 40.
                double m_by_volume = _m_18 * _Zresult / _ro;
                // Only when that volume exceeds Vsv is the mass recomputed from Vsv; with Vsv = 30
                // it becomes 0.25·30/0.5 = 15. Otherwise _m stays m_18 and _m_by_volume is not
                // written.
                if (m_by_volume > room.Vsv)
                {
                    m_by_volume.ToLatexString("0.##", out string m_by_volume_str, telrara.Properties.Resources.muM3, out string m_by_volume_str_unit);

                    _latexCategory.AddParagraph("Расчётная масса взвешенной в объёме помещения пыли, образовавшейся в результате аварийной ситуации, определяется по формуле:");
                    _latexCategory.AddEquation(@"m = \min \left\{ \begin{matrix} m_{вз} + m_{ав} \\ \rho_{ст} V_{ав} / Z \end{matrix} \right. .");
                    _latexCategory.AddEquation($"m_{{вз}} + m_{{ав}} = {this.StrF("msum_with_vent")}.");
                    _latexCategory.AppendLine(AboutRo);
                    _latexCategory.AddParagraph($"$Z = {this.StrF("Zresult")}$~– коэффициент участия взвешенной пыли в горении.");
                    _latexCategory.AddParagraph("Расчетный объем пылевоздушного облака составит:");
                    _latexCategory.AddEquation($"V_{{ав}} = (m_{{вз}} + m_{{ав}}) " +
                        $"\\cdot Z / \\rho_{{ст}} = {this.Str("m_18")} \\cdot {this.Str("Zresult")} / {this.Str("ro")} = {m_by_volume_str_unit}.");

                    _latexCategory.AddParagraph($"Объем пылевоздушного облака не может превышать свободный объем помещения (${room.StrF("Vsv")}$), поэтому принимается" +
                        $" $V_{{ав}} = {room.StrF("Vsv")}$.");
                    _latexCategory.AddParagraph("Масса пыли в облаке:");
                    _m_by_volume = _ro * room.Vsv/ _Zresult;
                    _m = _m_by_volume;
                    _latexCategory.AddEquation($"m = \\rho_{{ст}} V_{{ав}} / Z = {this.Str("ro")} " +
                        $"\\cdot {room.Str("Vsv")} / {this.Str("Zresult")} = {this.StrF("msum_with_vent")}.");
                }
                else
                {
                    _latexCategory.AddParagraph("Расчётная масса взвешенной в объёме помещения пыли, образовавшейся в результате аварийной ситуации, определена по формуле:");
                    _latexCategory.AddEquation($"m = m_{{вз}} + m_{{ав}} = {this.StrF("msum_with_vent")}.");
                }
            }
            else
            {
                // Known volume (manual or cone): the mass derived from the cloud volume is
                // compared with m_18, and the smaller value is kept.
                string AboutRo = getRoByDiagramCalculationLog();
                _latexCategory.AddParagraph("Расчётная масса взвешенной в объёме помещения пыли, образовавшейся в результате аварийной ситуации, определяется по формуле:");
                _latexCategory.AddEquation(@"m = \min \left\{ \begin{matrix} m_{вз} + m_{ав} \\ \rho_{ст} V_{ав} / Z \end{matrix} \right. .");
                _latexCategory.AddEquation($"m_{{вз}} + m_{{ав}} = {this.StrF("msum_with_vent")}.");

                if (VdustOption == TVdustOption.ByCone)
                {
                    _latexCategory.AddParagraph("Объём пылевоздушного облака принят по объёму конуса с высотой и радиусом основания " +
                        $"$H = R = {this.StrF("VdustConeHeight")}$:");
                    _latexCategory.AddEquation($"V_{{ав}} = \\frac{{1}}{{3}} \\pi R^2 H = 1{{,}}05 " +
                        $"\\cdot {this.Str("VdustConeHeight")}^3 = {this.StrF("Vdust")}.");
                    // A cone volume larger than Vsv is replaced by Vsv before the mass is derived.
                    if (_Vdust > room.Vsv)
                    {
                        _latexCategory.AddParagraph("Объем пылевоздушного облака не может превышать свободный объем помещения " +
                            $"(${room.StrF("Vsv")}$), поэтому принимается" +
                            $" $V_{{ав}} = {room.StrF("Vsv")}$.");
                        _latexCategory.AddParagraph("Масса пыли в облаке:");
                        _m_by_volume = _ro * room.Vsv / _Zresult;
                        _m = _m_by_volume;
                        _latexCategory.AddEquation($"m = \\rho_{{ст}} V_{{ав}} / Z = {this.Str("ro")} \\cdot {room.Str("Vsv")} / {this.Str("Zresult")} = {this.StrF("msum_with_vent")}.");
                    }
                    else
                    {
                        // Example: a cone height of 2 gives Vdust 8.4; with ro 0.25 and Z 0.5 the
                        // cloud mass is 4.2.
                        _m_by_volume = _ro * _Vdust / _Zresult;
                        _m = _m_by_volume;
                        _latexCategory.AddParagraph("Масса пыли в облаке:");
                        _latexCategory.AddEquation($"m = \\rho_{{ст}} V_{{ав}} / Z = {this.Str("ro")} \\cdot {this.Str("Vdust")} / {this.Str("Zresult")} = {this.StrF("msum_with_vent")}.");
                    }
                }
                else
                {
                    _latexCategory.AddParagraph($"Объем пылевоздушного облака $V_{{ав}} = {this.StrF("Vdust")}$.");
                    _m_by_volume = _ro * _Vdust / _Zresult;
                    _m = _m_by_volume;
                    _latexCategory.AddParagraph("Масса пыли в облаке:");
                    _latexCategory.AddEquation($"m = \\rho_{{ст}} V_{{ав}} / Z = {this.Str("ro")} \\cdot {this.Str("Vdust")} / {this.Str("Zresult")} = {this.StrF("msum_with_vent")}.");
                }
                // The ro explanation is appended after the mass lines, although _ro itself was
                // already set when the helper was called.
                if (RhoOption == TRhoOption.ByDiagram)
                {
                    _latexCategory.AppendLine(AboutRo);
                }
                else
                {
                    _latexCategory.AddParagraph($"$\\rho_{{ст}} = {this.StrF("ro")}$ – стехиометрическая концентрация горючей пыли в аэровзвеси.");
                }
                // The assignments to _m above are overwritten here; with m_18 = 20 and a cloud
                // mass of 4.2 the result is 4.2.
                _m = Math.Min(_m_18, _m_by_volume);
                _latexCategory.AddEquation($@"m = \min \left\{{ \begin{{matrix}} {this.StrF("m_18")} \\ {this.StrF("m_by_volume")} \end{{matrix}} \right. = {this.StrF("msum_with_vent")}.");
            }
        }
        
        /// <summary>
        /// Uses qsum, Kp and mvz left by the last Calc_m, with FullMdust in place of Mdust. With
        /// the defaults and no pipelines it gives 50·Kp + mvz.
        /// </summary>
        public override double FullMassForCategoryV
        {
            get
            {
                double mFull = (_FullMdust + _qsum * SwitchOffTime) * _Kp + _mvz;
                // The negated comparison also rejects NaN, not only zero or negative values.
                if (!(mFull > 0)) 
                    throw new ConfigurationNotSupportedException(Name + ". Масса горючей нагрузки должна быть больше нуля.", this);
                return mFull;
            }
        }
        /// <summary>
        /// Sets the cloud volume to NaN; CalculateCategory sets it again only when the room
        /// category is not user-defined.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _cloudVolume = Double.NaN;
        }

        /// <summary>
        /// Calc_m runs first, because the pressure formula needs the mass and Z it produces.
        /// </summary>
        protected override void CalculateCategory(IPlacement placement)
        {
            IRoom room = (placement as IObject).getObjectCast<IRoom>();

            Calc_m(room);

            _Zresult = 0.5 * _DustF;
            _latexCategory.AddParagraph("\\textbf{Определение коэффициента Z участия вещества в горении}");
            _latexCategory.AddParagraph("Коэффициент Z принят согласно п.А.3.1 СП~12.13130.2009:");
            _latexCategory.AddEquation($"Z = 0{{,}}5F = {this.StrF("Zresult")},");
            _latexCategory.AddParagraph($"где: $F = {this.StrF("DustF")}$ -- массовая доля частиц пыли размером менее критического, с превышением которого аэровзвесь становится неспособной распространять пламя.");

            // The constants are the ones listed in the report table: P₀ = 101, C_p = 1010 and K_н
            // = 3, with T converted by +273 and H scaled by 10⁶. Doubling Vsv or air density
            // halves the result.
            _dP = m * Dust.H * 1000000 * 101 * _Zresult /
                        (room.Vsv * room.Ro * 1010 * (room.T + 273) * 3);
            _latexCategory.AddParagraph("Избыточное давление взрыва $\\Delta P$ для веществ, не являющихся индивидуальным горючим веществом, состоящим из атомов С, Н, О, N, Сl, Вr, I, F, определяется по формуле:");
            _latexCategory.AddEquation($"\\Delta P = \\frac{{m H_т P_0 Z \\cdot 10^6}}{{V_{{св}}\\rho_в " +
                                        $"C_p (T_0 + 273)}} \\cdot \\frac{{1}}{{K_н}} = {this.StrF("dP")},");
            _latexCategory.AddParagraph("где:");
            using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
            {
                latexTable.AddRow("$m$~–", "масса горючего вещества", $"${this.StrF("m_for_Z")}$");
                latexTable.AddRow("$H_т$~–", "теплота сгорания", $"${Substance.StrF("H")}$");
                latexTable.AddRow("$P_0$~–", "начальное давление", @"$101 кПа$");
                latexTable.AddRow("$Z$~–", "коэффициент участия горючих веществ в горении", $"${this.StrF("Zresult")}$");
                latexTable.AddRow("$V_{св}$~–", "свободный объём помещения", $"${room.StrF("Vsv")}$");
                latexTable.AddRow("$\\rho_в$~–", "плотность воздуха при расчётной температуре", $"${room.StrF("Ro")}$");
                latexTable.AddRow("$C_p$~–", "теплоёмкость воздуха", @"$1010 Дж/(кг \cdot К)$");
                latexTable.AddRow("$T_0$~–", "начальная температура воздуха", $"${room.StrF("T")}$");
                latexTable.AddRow("$K_н$~–", "коэффициент, учитывающий негерметичность помещения и неадиабатичность процесса горения", @"$3$");
            }
            // The cloud volume is determined only when the user has not fixed the room category.
            if (room.CategoryByUser == TRoomCategory.rcUnknown)
            {
                // Known options take Vdust as it is. The unknown option divides mass·Z by
                // 0.001·nkpv; a mass of 10, Z = 0.5 and nkpv = 50 give 100.
                _cloudVolume = (VdustOption != TVdustOption.Unknown) ? _Vdust : m * _Zresult / (0.001 * Dust.nkpv);
                // The threshold is 5% of the free volume; in this method it only selects the
                // wording of the report sentence.
                bool volumeIsTooLarge = _cloudVolume > 0.05 * room.Vsv;
                if (VdustOption == TVdustOption.Unknown)
                {
                    _latexCategory.AddParagraph("\\textbf{Определение объёма взрывоопасной смеси}");
                    _latexCategory.AddParagraph("Объём взрывоопасной пылевоздушной смеси:");
                    _latexCategory.AddEquation($"V_{{в.о.с.}} = \\frac{{mZ}}{{C_{{НКПР}} \\cdot 10^{{-3}}}} = {this.StrF("CloudVolume")},");
                    _latexCategory.AddParagraph("где:");
                    using (var latexTable = _latexCategory.NewTable("", 0.1, 0.7, 0.2))
                    {
                        latexTable.AddRow("$m$~–", "масса горючего вещества", $"${this.StrF("m_for_Z")}$");
                        latexTable.AddRow("$Z$~–", "коэффициент участия горючих веществ в горении", $"${this.StrF("Zresult")}$");
                        latexTable.AddRow("$C_{{НКПР}}$~–", "нижний концентрационный предел распространения пламени", $"${Dust.StrF("nkpv")}$");
                    }
                }
                _latexCategory.AddParagraph($"Объём взрывоопасной смеси {(volumeIsTooLarge ? "превышает" : "не превышает")} 5\\% свободного объёма помещения.");                
            }
        }

        /// <summary>
        /// Fuel use is checked first and gives no class; otherwise nkpv above 65 gives P2,
        /// emcWorking gives V2 and any other condition gives V2a.
        /// </summary>
        public override void UpdateClassPUE(IPlacement placement)
        {
            if (IsUsedAsFuel) { ClassPUE = TClassPUE.cpNone; }
            else if (Dust.nkpv > 65) { ClassPUE = TClassPUE.cpP2; }
            else
            {
                if (ExplosionMixtureCondition == TExplosionMixtureCondition.emcWorking) { ClassPUE = TClassPUE.cpV2; }
                else { ClassPUE = TClassPUE.cpV2a; }
            }
            _latexClassPUE.AddParagraph(ClassPUE.GetDescriptionInLatex());
        }

        /// <summary>
        /// Here nkpv above 65 is checked before fuel use, so a fuel dust with high nkpv still gets
        /// P2. The description is written to the same report section as the PUE class.
        /// </summary>
        public override void UpdateClassFZ(IPlacement placement)
        {
            if (Dust.nkpv > 65) ClassFZ = TClassFZ.czP2;
            else if (IsUsedAsFuel || ExplosionMixtureCondition == TExplosionMixtureCondition.emcBreakage) ClassFZ = TClassFZ.cz22;
            else ClassFZ = TClassFZ.cz21;
            _latexClassPUE.AddParagraph(ClassFZ.GetDescriptionInLatex());
        }

        /// <summary>
        /// Casts the stored combo code to TRhoOption.
        /// </summary>
        public TRhoOption RhoOption { get {  return (TRhoOption)_RhoOption.Value; } }

        /// <summary>
        /// Maps a cleaning type to its efficiency divisor; ctManual07 and ctMechanic07 share 0.7.
        /// </summary>
        private double Kclean(categories.Objects.TCleaningType ct)
        {
            switch (ct)
            {
                case TCleaningType.ctManual06:
                    return 0.6;
                case TCleaningType.ctManual07:
                    return 0.7;
                case TCleaningType.ctMechanic07:
                    return 0.7;
                case TCleaningType.ctMechanic09:
                    return 0.9;
            }
            // Reached for any code not listed above.
            return 0;
        }

        /// <summary>
        /// Compares the raw code with 1, the A.23 item, while UpdatePropertiesCondition compares
        /// with TFormulaType.ft22.
        /// </summary>
        public bool isUseFormula23
        {
            get
            {
                return _FormulaType.Value == 1;
            }
        }
        public override string ImageName => "DustLoading.png";

        /// <summary>
        /// Piecewise table over d = Substance.q, falling from 12 below d = 5 to 2.8 at 50 and
        /// above, interpolated between the listed breakpoints; for example, d = 3 gives 12 and d =
        /// 60 gives 2.8.
        /// </summary>
        public override double GetLmin(double Hparam=0)
        {
            double lmin, d;
            // An undefined q is treated as 0, which falls into the last branch and gives 12.
            try
            {
                d = Substance.q;
            }
            catch (PropertyIsNotDefinedException)
            {
                d = 0;
            }
            if (d >= 50) lmin = 2.8;
            else if (d >= 40) lmin = Utils.interpolate(d, 40, 50, 3.2, 2.8);
            else if (d >= 30) lmin = Utils.interpolate(d, 30, 40, 3.8, 3.2);
            else if (d >= 25) lmin = Utils.interpolate(d, 25, 30, 4.0, 3.8);
            else if (d >= 20) lmin = Utils.interpolate(d, 20, 25, 5.0, 4.0);
            else if (d >= 15) lmin = Utils.interpolate(d, 15, 20, 6.0, 5.0);
            else if (d >= 10) lmin = Utils.interpolate(d, 10, 15, 8.0, 6.0);
            else if (d >= 5) lmin = Utils.interpolate(d, 5, 10, 12, 8);
            else lmin = 12;

            // Below 11 the shortfall is added: Hparam = 5 adds 6, so d ≥ 50 gives 8.8. The default
            // Hparam = 0 adds 11.
            if (Hparam < 11)
            {
                lmin = lmin + 11.0 - Hparam;
            }

            return lmin;
        }
    }
}
