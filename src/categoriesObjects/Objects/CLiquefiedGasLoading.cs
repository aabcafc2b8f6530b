/*
 * Models a liquefied-gas loading: it adds a full apparatus volume to the gas loading, computes the
 * released mass and writes a LaTeX report of each step. Calc_m starts from the apparatus volume V
 * and adds the volume that enabled inlet pipelines deliver before switch-off. It also adds the
 * volume held in all enabled pipelines, converts the total to mass with the liquid density, and
 * divides by a ventilation factor K when the room has automatic ventilation. FullMassForCategoryV
 * reuses _Vsum and _Vapp stored by Calc_m, swapping V for FullVolume, so it depends on Calc_m
 * having filled them.
 */
using telrara.Objects;
using telrara.Properties;
using categories.BaseClasses;
using categories.Exceptions;
using categories.Objects;
using LaTeX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace categories.Objects
{
    /// <summary>
    /// Сжиженный газ
    /// </summary>
    public class CLiquefiedGasLoading : CGasLoading, ILiquefiedGasLoading
    {
        /// <summary>
        /// Defaults to 50 m³; the constructor overrides it with fullVolume, or with apparatusVolume
        /// when fullVolume is null.
        /// </summary>
        protected double _FullVolume = 50;        // полный объём, м3


        public CLiquefiedGasLoading() : base()
        {
        }

        public CLiquefiedGasLoading(string name, IGas gas, bool isUsedAsFuel
                , double? apparatusVolume
                , double? fullVolume
                , double? temperature
                , double? gasDiffusionTime
                , double? pipelinesSwitchOffTime
                )
                : base(name, gas, isUsedAsFuel
                , apparatusVolume
                , null
                , temperature
                , gasDiffusionTime
                , pipelinesSwitchOffTime
                )
        {
            // Example: fullVolume null and apparatusVolume 12 gives _FullVolume 12, while both
            // null keeps 50; the base constructor receives null in that argument slot.
            if (fullVolume != null) _FullVolume = fullVolume.Value;
            else
                if (apparatusVolume != null) _FullVolume = apparatusVolume.Value;

        }


        public override void initialize()
        {
            base.initialize();

            {
                var prpty = getProperty("V");
                prpty.ToolTip = categories.Properties.Resources.CrashApparateVolumeToolTip;
            }

            {
                // Assigned after base.initialize(), so this value is the one in place once
                // initialization finishes.
                _P = 1700;     // Па


                var prpty = new CDoubleProperty(nameof(FullVolume), this, nameof(_FullVolume));
                prpty.DisplayName = categories.Properties.Resources.FullVolume;
                prpty.ToolTip = categories.Properties.Resources.FullVolumeToolTip;
                prpty.Category = "01_Calc";
                // Gives FullVolume an order value 5 above V's so it sorts after V; this relies on
                // the V property fetched above being registered.
                prpty.Order = getProperty(nameof(V)).Order + 5;
                prpty.Format = "0.###";
                prpty.MeasureUnit = Resources.muM3;
                prpty.MinValue = 0;
                prpty.isAffectsTheResult = true;
                addProperty(prpty);
            }



        }

        public override string getDefaultName() => categories.Properties.Resources.LiquefiedGasLoading;

        public override string ImageName => "LiquefiedGasLoading.png";

        /// <summary>
        /// Полный объём аппарата, м³
        /// </summary>
        public double FullVolume
        {
            get => _FullVolume;
            // Writes through setPropertyValue rather than the field, so the change goes through
            // the property registered in initialize.
            set => setPropertyValue(nameof(FullVolume), value);
        }

        /// <summary>
        /// Вычисление массы сжиженного газа в аппарате и трубопроводах.
        /// </summary>
        protected override void Calc_m(CRoom room)
        {
            // Only enabled pipelines count toward the volumes and the table; disabled ones are
            // ignored in everything below.
            var inp = getChildsCast<IInPipeline>().Where(p => p.IsEnabled).ToList();
            var outP = getChildsCast<IOutPipeline>().Where(p => p.IsEnabled).ToList();

            _latexCategory.AddParagraph(@"\textbf{Определение массы газа, вышедшего из аппарата при аварии}");

            if (inp.Any() || outP.Any())
                _latexCategory.AddParagraph(
                    string.Format("Происходит авария аппарата «{0}». Все содержимое аппарата поступает в окружающее пространство, " +
                    "происходит одновременно утечка газа из трубопроводов, питающих аппарат по прямому и обратному потокам."
                                , Name.ToLatexValidString()));
            else

                _latexCategory.AddParagraph(string.Format("Происходит авария аппарата «{0}». Все содержимое аппарата поступает в окружающее пространство."
                                , Name.ToLatexValidString()));

            _Vapp = V;
            _latexCategory.AddParagraph(string.Format("Объём сжиженного газа в аппарате составляет ${0}$.", this.StrF("Vapp")));

            List<string> head = new List<string> {
                    "Трубопровод",
                    "Внутренний диаметр, м",
                    "Длина, м",
                    "Объем, м³",
                };
            // The flow column exists only when there is at least one inlet pipeline, since only
            // inlet rows supply a flow rate.
            if (inp.Count > 0) head.Add("Расход, м³/с");

            if (inp.Count + outP.Count > 0)
                using (var table = _latexCategory.NewTable("Характеристики трубопроводов:", head.Count))
                {
                    table.AddRow(head);

                    foreach (var p in inp)
                    {
                        table.AddRow(new string[] { p.Name.ToLatexValidString()
                                        , "$" + p.Str(nameof(p.d)) + "$"
                                        , "$" + p.Str(nameof(p.L)) + "$"
                                        , "$" + p.V.ToString("0.####").ToLatexEquationString() + "$"
                                        , "$" + p.Str(nameof(p.q)) + "$"
                                    });
                    }
                    foreach (var p in outP)
                    {
                        var line = new List<string> {   p.Name.ToLatexValidString()
                                        , "$" + p.Str(nameof(p.d)) + "$"
                                        , "$" + p.Str(nameof(p.L)) + "$"
                                        , "$" + p.V.ToString("0.####").ToLatexEquationString() + "$"
                                    };
                        // Pads outlet rows with a dash so their column count matches the header
                        // whenever the flow column is present.
                        if (inp.Count > 0) line.Add("–");
                        table.AddRow(line);
                    }
                }

            // Example: one inlet with q = 0.01 m³/s and SwitchOffTime 120 s gives V1t = 1.2 m³;
            // with no inlets the sum is 0 and the paragraph is skipped.
            _V1t = inp.Select(p => (p.q * SwitchOffTime)).DefaultIfEmpty(0).Sum();
            if (_V1t > 0)
                _latexCategory.AddParagraph(string.Format("Объём сжиженного газа, вышедший до отключения трубопроводов, определяется по формуле $V_{{1т}} = \\sum qT$ и составляет ${0}$.", this.StrF("V1t")));

            // Sum of the stored volumes of every enabled inlet and outlet pipeline, e.g. 0.2 + 0.1
            // = 0.3 m³.
            _V2t = inp.Select(p => p.V).DefaultIfEmpty(0).Sum() + outP.Select(p => p.V).DefaultIfEmpty(0).Sum();
            if (_V2t > 0)
                _latexCategory.AddParagraph(string.Format("Объём сжиженного газа, вышедшего после отключения трубопроводов, " +
                    "определяется по формуле $V_{{2т}} = \\pi \\sum \\left( r^2 \\cdot L \\right)$ и составляет ${0}$.", this.StrF("V2t")));

            // Continuing the example with V = 10 m³: Vsum = 10 + 1.2 + 0.3 = 11.5 m³.
            _Vsum = _Vapp + _V1t + _V2t;

            if (_V1t + _V2t > 0)
                _latexCategory.AddParagraph(string.Format("Таким образом, суммарный объём сжиженного газа, вышедшего в окружающее пространство, составляет ${0}$."
                                , this.StrF("Vsum")));

            // Both fields take the unventilated mass, and _msum_without_vent keeps it if
            // ventilation later reduces _m; with a liquid density of 530 kg/m³, 11.5 m³ gives 6095
            // kg.
            _m = _msum_without_vent = _Vsum * Gas.Ro_liquid;
            _latexCategory.AddParagraph(string.Format("При плотности сжиженного газа, равной $\\rho_{{СУГ}} = {0}$, масса газа составляет ${1}$."
                            , Gas.StrF("SUG_Ro_liquid"), this.StrF("m")));

            string strRoLiquid = Gas.Str("SUG_Ro_liquid");

            // FullMassForCategoryV is evaluated here unconditionally, so its positivity check can
            // throw during Calc_m even if neither paragraph below is written; it must come after
            // _Vsum and _Vapp are set.
            string strFullMassW = string.Format("{0:0.###}", FullMassForCategoryV).ToLatexEquationString() + "~\\text{кг}";
            if (_V1t + _V2t > 0)
                _latexCategory.AddParagraph(string.Format("Полная масса горючей нагрузки, учитываемая при расчёте категории В1-В4: $({0} + {1} + {2}) \\cdot {3} = {4}$."
                            , this.Str(nameof(FullVolume)), this.Str("V1t"), this.Str("V2t"), strRoLiquid, strFullMassW));
            else
                if (FullVolume > V)
                _latexCategory.AddParagraph(string.Format("Полная масса горючей нагрузки, учитываемая при расчёте категории В1-В4: ${0} \\cdot {1} = {2}$."
                                , this.Str(nameof(FullVolume)), strRoLiquid, strFullMassW));

            if (room.HaveAutomaticVentilation)
            {
                _latexCategory.AddParagraph(categories.Properties.Resources.Ventilation_ToReport_1);
                _latexCategory.AddParagraph(categories.Properties.Resources.Ventilation_ToReport_2);

                // Converts the hourly air exchange rate to a per-second rate, e.g. 8 / 3600 ≈
                // 0.00222.
                _A_sec = room.A_hour / 3600;
                // T is the switch-off time when any inlet exists, otherwise the gas diffusion
                // time.
                _maxVaporingTime = inp.Any() ? SwitchOffTime : _GasDiffusionTime;

                // Example: 0.00222 · 120 + 1 ≈ 1.267, so 6095 kg becomes about 4812 kg; for
                // non-negative A and T, K is at least 1 and the mass is not increased.
                _K = _A_sec * _maxVaporingTime + 1;

                _m = _msum_without_vent / _K;

                _latexCategory.AddParagraph("Коэффициент $K$ определяется по формуле:");
                _latexCategory.AddEquation(string.Format("K = AT + 1 = {0},", this.StrF("K")));
                _latexCategory.AddParagraph(string.Format("где $А = {0}$ -- кратность воздухообмена, создаваемого аварийной вентиляцией; " +
                        "$T = {1}$ -- продолжительность поступления горючих газов и паров " +
                        "легковоспламеняющихся и горючих жидкостей в объём помещения."
                        , this.StrF("A_sec"), this.StrF("maxVaporingTime")));

                _latexCategory.AddParagraph($"Масса газа , поступившего в помещение, с учётом работы аварийной вентиляции составляет ${this.StrF("msum_with_vent")}$.");
            }

        }

        /// <summary>
        /// Масса горючей нагрузки, учитываемая при расчёте категории В1-В4.
        /// </summary>
        public override double FullMassForCategoryV
        {
            get
            {
                // Since Vsum − Vapp removes V, this equals (V1t + V2t + FullVolume) · density;
                // e.g. (1.5 + 50) · 530 = 27295 kg.
                var result = (_Vsum - _Vapp + _FullVolume) * Gas.Ro_liquid;

                // Written as !(result > 0), so a NaN result raises the exception as well as a zero
                // or negative one.
                if (!(result > 0))
                    throw new ConfigurationNotSupportedException(
                            $"{Name}. Масса горючей нагрузки должна быть больше нуля.", this);


                return result;
            }
        }
    }
}
