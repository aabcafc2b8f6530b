/*
 * Models pipelines that feed a room from outside. The abstract base stores the flow rate q and
 * registers it as an editable property. The dust, gas and liquid subclasses hide or relabel
 * inherited properties and use castToParent to choose which parent interfaces they attach to. The
 * gas variant adds an outflow pressure and a choice between a user-entered and a calculated q.
 * afterSetParent copies the pressure from a gas apparatus parent when none was given. CalculateQ
 * then derives mass and volume flow from the diameter, that pressure and the parent's gas density,
 * and writes LaTeX report text along the way.
 */
using System;
using System.Collections.Generic;
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using categories.Objects.Properties;
using LaTeX;

namespace categories.Objects
{
    /// <summary>
    /// Класс «Трубопровода, соединяющего внешнее пространство с помещением».
    /// </summary>
    abstract class CInPipeline : CPipeline, IInPipeline, IImagedObject
    {

        /// <summary>
        /// Секундный расход.
        /// </summary>
        protected double _q = 0.001; // кг/с

        /// <summary>
        /// Keeps the field default, so q starts at 0.001.
        /// </summary>
        public CInPipeline() { }

        /// <summary>
        /// A null q means the value was not given, and the 0.001 default stays; diameter and length
        /// go to the base constructor unchanged.
        /// </summary>
        public CInPipeline(string name, double? innerDiameter, double? length, double? q) : base(name, innerDiameter, length)
        {
            if (q != null) _q = (double)q;
        }

        public override void initialize()
        {
            base.initialize();

            // Binds the property to _q by field name. Subclasses later fetch it by the key "q" to
            // relabel it, so it must be registered here inside base.initialize before their code
            // runs.
            CDoubleProperty q = new CDoubleProperty("q", this, nameof(_q))
            {
                Category = "01_Calc",
                Format = "0.####",
                MinValue = 0,
                isAffectsTheResult = true,
            };
            addProperty(q);
        }

        public override string getDefaultName()
        {
            return Resources.InPipeline;
        }

        //**************************************** Computational properties ***********************************

        public double q
        {
            get { return _q; }
            set { _q = value; }
        }

        public string ImageName => "InPipeline.png";
    }

    /// <summary>
    /// Класс «Трубопровода пылеуловителя, соединённого с помещением».
    /// </summary>
    class CInPipelineDust : CInPipeline
    {
        public CInPipelineDust() : base() { }

        /// <summary>
        /// A dust pipeline takes only a flow rate: diameter and length are passed as null, and
        /// their properties are hidden in initialize.
        /// </summary>
        public CInPipelineDust(string name, double? q) : base(name, null, null, q)
        { }

        public override void initialize()
        {
            base.initialize();
            // The inherited d and L properties stay registered but are hidden from the user.
            getProperty("d").IsVisible = false;
            getProperty("L").IsVisible = false;

            // The cast relies on the base initialize having registered "q" as a CDoubleProperty;
            // otherwise q would be null and the next line would throw.
            CDoubleProperty q = getProperty("q") as CDoubleProperty;
            q.DisplayName = Resources.DustFlow;
            q.MeasureUnit = telrara.Properties.Resources.muKgPerS;
        }

        public override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            // Tries the dust loading interface first and falls back to a dust tech apparatus.
            return obj.getObject<IDustLoading>() ?? obj.getObject<ITechApparateDust>();
        }
    }

    /// <summary>
    /// Класс «Трубопровода, соединяющего внешнее пространство с газовым помещением».
    /// </summary>
    class CInPipelineGas : CInPipeline, IInPipelineGas
    {
        /// <summary>
        /// Давление истечения.
        /// </summary>
        protected double _P = double.NaN; // кПа

        /// <summary>
        /// Stored as a display-text/integer pair for the combo box. It defaults to ByUser, so q
        /// counts as user-entered unless the constructor switches it.
        /// </summary>
        protected KeyValuePair<string, int> _QValueOption = new KeyValuePair<string, int>(Properties.PropertyValueOption.ByUser.ToLocalizedString(), (int)Properties.PropertyValueOption.ByUser);

        public CInPipelineGas() { }

        public CInPipelineGas(string name, double? innerDiameter, double? length, double? q, double? pressure) : base(name, innerDiameter, length, q)
        {
            // Omitting q in the constructor marks the flow as Calculated, so CalculateQ is
            // expected to supply it.
            if (q == null) _QValueOption = new KeyValuePair<string, int>(Properties.PropertyValueOption.Calculated.ToLocalizedString(), (int)Properties.PropertyValueOption.Calculated);
            // Without a pressure, _P stays NaN, which afterSetParent reads as "not set yet".
            if (pressure != null) _P = (double)pressure;
        }

        public override void initialize()
        {
            base.initialize();

            // MinValue 101 kPa equals the atmospheric pressure P_a that CalculateQ hardcodes.
            CDoubleProperty p = new CDoubleProperty("P", this, nameof(_P))
            {
                DisplayName = Resources.PressureWithAtm,
                ToolTip = Resources.FullPressureToolTip,
                Category = "01_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.mukPa,
                MinValue = 101, // сделано для правильного заполнения отчета, когда давление по умолчанию
                isAffectsTheResult = true,
        };
            addProperty(p);

            CDoubleProperty q = getProperty("q") as CDoubleProperty;
            q.DisplayName = Resources.GasFlow;
            q.MeasureUnit = telrara.Properties.Resources.muM3PerS;
            // Order 10 lets the option combo box, placed at Order 9, appear directly before q.
            q.Order = 10;

            CComboBoxProperty qvalue = new CComboBoxProperty("QValueOption", this, nameof(_QValueOption))
            {
                Category = "01_Calc",
                Order = (int)q.Order - 1,
                DisplayName = Resources.GasFlow,
                isAffectsTheResult = true,
                OnChange = (_) =>
                {
                    // Hides the numeric q field whenever the option is Calculated, since
                    // CalculateQ then writes q itself.
                    getProperty("q").IsVisible = QValueOption == Properties.PropertyValueOption.ByUser;
                }
            };
            qvalue.Items.Add(Properties.PropertyValueOption.ByUser.ToLocalizedString(), (int)Properties.PropertyValueOption.ByUser);
            qvalue.Items.Add(Properties.PropertyValueOption.Calculated.ToLocalizedString(), (int)Properties.PropertyValueOption.Calculated);
            addProperty(qvalue);
        }

        public override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            // Tries the gas loading interface first and falls back to a gas tech apparatus.
            return obj.getObject<IGasLoading>() ?? obj.getObject<ITechApparateGas>();
        }

        public double P
        {
            get { return _P; }

            set 
            { 
                // The value goes through the registered "P" property rather than straight into _P.
                setPropertyValue("P", value);
            }
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

            // Pressure is inherited only while P is still NaN, so a value from the constructor,
            // the user or an earlier parent is never overwritten.
            if (double.IsNaN(P)) // проверка на первый парент, более приоритетный
            {
                // Only a gas tech apparatus supplies a pressure; with a gas loading parent, P
                // stays NaN.
                ITechApparateGas obj = getObjectCast<ITechApparateGas>();
                if (obj != null) P = obj.P;
            }
        }

        /// <summary>
        /// Converts the stored integer back to the enum.
        /// </summary>
        public Properties.PropertyValueOption QValueOption { get { return (Properties.PropertyValueOption)_QValueOption.Value; } }

        //***************************** Математика ***************************

        public void CalculateQ(System.Text.StringBuilder report)
        {
            // Outflow cross-section F = πd²/4; for example, d = 0.05 gives F ≈ 0.001963.
            double F = Math.PI * d * d / 4;
            string sF = F.ToStringScientific().ToLatexEquationString();

            // The calculation needs a gas apparatus parent for temperature and substance, so a gas
            // loading parent makes it throw.
            ITechApparateGas app = _parent as ITechApparateGas;
            if (app == null) throw new NotImplementedException("_parent as ITechApparateGas");

            string sRo, sPho;
            // Gas density at the apparatus temperature and this pipe's pressure. sRo is its LaTeX
            // text for the formula, and sPho, the density derivation, is appended to the report
            // first.
            double Ro = ((app as IObjectWithSubstance).Substance as CGas).getRo_gas(app.t, this.P, out sRo, out _, out sPho);
            report.Append(sPho);

            double G;
            string s;
            // x = P_a / P_V with P_a fixed at 101 kPa; for example, P = 500 gives x = 0.202.
            double x = 101 / P;
            string sp = this.Str("P");

            // With γ = 1.4 the threshold is (2/2.4)^3.5 ≈ 0.528. x = 0.202 takes the supercritical
            // branch. At P = 101, x = 1 takes this branch and the factor (1 − x^(0.4/1.4)) makes G
            // = 0.
            if (x >= Math.Pow(2 / (1.4 + 1), 1.4 / (1.4 - 1))) // докритическое истечение, условие $\frac{P_a}{P_V} \geqslant {\left( \frac{2}{\gamma + 1} \right)}^{\gamma / (\gamma - 1)}$
            {
                report.AddParagraph($"Массовая скорость истечения сжатого газа из трубопровода «{Name.ToLatexValidString()}» (при $\\frac{{P_a}}{{P_V}} \\geqslant {{\\left( \\frac{{2}}{{\\gamma + 1}} \\right)}}^{{\\gamma / (\\gamma - 1)}}$ -- докритическое истечение):");
                // μ = 0.8, and P is converted from kPa to Pa by ×1000; 2γ/(γ−1) = 7.
                G = F * 0.8 * Math.Pow(P * 1000 * Ro * (2 * 1.4 / (1.4 - 1)) * Math.Pow(x, 2 / 1.4) * (1 - Math.Pow(x, (1.4 - 1) / 1.4)), 0.5);
                s = G.ToStringExToLatex("0.###");
                report.AddEquation($"G = \\frac{{\\pi \\cdot d^2}}{{4}} \\cdot \\mu \\cdot {{\\left[ P_V \\cdot \\rho_V \\cdot \\left( \\frac{{2 \\cdot \\gamma}}{{\\gamma - 1}} \\right) \\cdot {{\\left( \\frac{{P_a}}{{P_V}} \\right)}}^{{2 / \\gamma}} \\cdot \\left( 1 - {{\\left( \\frac{{P_a}}{{P_V}} \\right)}}^{{\\gamma - 1 / \\gamma}} \\right) \\right]}}^{{1/2}} = {sF} \\cdot 0{{{{,}}}}8 \\times");
                // The printed substitution must match the constants used in the computation line
                // above.
                report.AddEquation("\\times {\\left[ " + sp + " \\cdot 10^3 \\cdot " + sRo + " \\cdot \\left( \\frac{2 \\cdot 1{{,}}4}{1{{,}}4 - 1} \\right) \\cdot {\\left( \\frac{101}{" + sp + "} \\right)}^{2/1{{,}}4} \\cdot \\left( 1 - {\\left( \\frac{101}{" + sp + "} \\right)}^{1{{,}}4 - 1 / 1{{,}}4} \\right) \\right]}^{1/2} = " +
                    s + "~\\text{" + telrara.Properties.Resources.muKgPerS + "}.");
            }
            else // сверхкритическое истечение, условие $\frac{P_a}{P_V} < {\left( \frac{2}{\gamma + 1} \right)}^{\gamma / (\gamma - 1)}$
            {
                report.AddParagraph($"Массовая скорость истечения сжатого газа из трубопровода «{Name.ToLatexValidString()}» (при $\\frac{{P_a}}{{P_V}} < {{\\left( \\frac{{2}}{{\\gamma + 1}} \\right)}}^{{\\gamma / (\\gamma - 1)}}$ -- сверхкритическое истечение):");
                // γ·(2/(γ+1))^((γ+1)/(γ−1)) = 1.4·(0.8333)^6 ≈ 0.469, so G =
                // F·0.8·√(P·1000·ρ·0.469).
                G = F * 0.8 * Math.Pow(P * 1000 * Ro * 1.4 * Math.Pow(2 / (1.4 + 1), (1.4 + 1) / (1.4 - 1)), 0.5);
                s = G.ToStringExToLatex("0.###");
                report.AddEquation($"G = \\frac{{\\pi \\cdot d^2}}{{4}} \\cdot \\mu \\cdot {{" +
                    $"\\left[ P_V \\cdot \\rho_V \\cdot \\gamma {{" +
                    $"\\left( \\frac{{2}}{{\\gamma + 1}} \\right)}}^{{(\\gamma + 1 )/(\\gamma - 1)}} \\right]}}^{{1/2}} = ");
                // The printed substitution must match the constants used in the computation line
                // above.
                report.AddEquation("= " + sF + " \\cdot 0{{,}}8 \\cdot {\\left[ " + sp + " \\cdot 10^3 \\cdot " + sRo + " \\cdot 1{{,}}4 {\\left( \\frac{2}{1{{,}}4 + 1} \\right)}^{(1{{,}}4 + 1 )/(1{{,}}4 - 1)} \\right]}^{1/2} = " +
                    s + "~\\text{" + telrara.Properties.Resources.muKgPerS + "}.");
            }

            report.AddParagraph("где:");
            using (var table = report.NewTable("", 0.10, 0.7, 0.2)) // NewTable, чтобы первый столбец был жирным
            {
                // The legend values repeat the hardcoded 101, 1.4 and 0.8, so changing a constant
                // needs matching edits here.
                table.AddRow($"$P_a$~–", "атмосферное давление", $"$101$~{telrara.Properties.Resources.mukPa}");
                table.AddRow($"$P_V$~–", "давление газа", $"${sp}$~{telrara.Properties.Resources.mukPa}");
                table.AddRow($"$\\gamma$~–", "показатель адиабаты газа", $"$1{{,}}4$");
                table.AddRow($"$d$~–", $"диаметр отверстия истечения", $"${this.StrF("d")}$");
                table.AddRow($"$\\mu$~–", "коэффициент истечения ", "$0{,}8$");
            }

            // Density at atmospheric pressure, from scaling ρ by x = 101/P; for example, ρ = 5 and
            // P = 500 give 1.01.
            var rPo = Ro * x;
            var sPo = rPo.ToString("0.###").ToLatexEquationString();
            // Overwrites any user-entered q with the computed volume flow.
            q = G / rPo;
            // StrF("q") formats the value just assigned, so the assignment must come first.
            report.AddParagraph($"Объёмная скорость истечения: $q = G / \\rho = {s} / {sPo} = {this.StrF("q")}$.");
        }
    }

    /// <summary>
    /// Класс «Трубопровода, соединяющего внешнее пространство с помещением, по которой подают жидкость».
    /// </summary>
    class CInPipelineLiquid : CInPipeline, IInPipelineLiquid
    {
        public CInPipelineLiquid() : base() { }

        public CInPipelineLiquid(string name, double? innerDiameter, double? length, double? q) : base(name, innerDiameter, length, q)
        {
        }

        public override void initialize()
        {
            base.initialize();

            // The liquid variant keeps the inherited diameter and length and only relabels q as a
            // volumetric flow.
            CDoubleProperty q = getProperty("q") as CDoubleProperty;
            q.DisplayName = Resources.LiquidFlow;
            q.MeasureUnit = telrara.Properties.Resources.muM3PerS;
        }

        public override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            // Tries liquid loading, liquid apparatus, liquefied-gas loading and liquefied-gas
            // apparatus in that order, returning the first match.
            return obj.getObject<ILiquidLoading>() ?? obj.getObject<ITechApparateLiquid>()
                ?? obj.getObject<ILiquefiedGasLoading>() ?? obj.getObject<ITechApparateLiquefiedGas>();
        }
    }
}
