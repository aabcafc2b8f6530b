/*
 * Estimates a compound's lower heating value from its atom counts and molar mass, and writes a
 * LaTeX derivation next to the number. initialize exposes the ten atom counts and M as editable
 * properties and gives the result an MJ/kg unit. afterSetParent may replace an untouched M with
 * the parent's "Mmolar" value. Calculate computes the value in kJ/kg, renders the equation with
 * the numbers substituted, and then divides by 1000. The defaults describe a molecule with one
 * carbon and four hydrogens, and Default_M equals 12.011 + 4·1.008 = 16.043.
 */
using System;
using System.Linq;

using telrara;
using telrara.Objects;

using categories.BaseClasses;

using LaTeX;

namespace categories.Objects.AdditionalCalculation
{
    /// <summary>
    /// Расчет теплоты сгорания на основе приближенных формул
    /// с использованием состава вещества
    /// Источник:
    /// - Земский Г.Т. Физико-химические и огнеопасные свойства органических химических соединений : (справочник : [в 2 кн.]) / Г. Т. Земский. - Москва : ФГУ ВНИИПО МЧС России, 2009.
    /// </summary>
    public class CLowerHeatingValueCalculation : CAdditionalCalculation
    {
        /// <summary>
        /// Молекулярная масса
        /// </summary>
        protected double M = Default_M;
        /// <summary>
        /// This also serves as a marker. afterSetParent only takes the parent's molar mass while M
        /// still equals this value, so an entered 16.043 is treated as untouched.
        /// </summary>
        private const double Default_M = 16.043;

        public CLowerHeatingValueCalculation()
            : base()
        { }

        #region Количество атомов элементов в соединении

        /// <summary>
        /// Atom counts per molecule, stored as doubles. initialize exposes each one with a lower
        /// bound of 0, and together the defaults match Default_M.
        /// </summary>
        protected double nC = 1;
        protected double nH = 4;
        protected double nN = 0;
        protected double nS = 0;
        protected double nP = 0;
        protected double nSe = 0;
        protected double nTe = 0;
        protected double nSi = 0;
        protected double nB = 0;
        protected double nO = 0;

        #endregion

        #region Молекулярные массы

        //отн. атомные массы
        private const double C = 12.011;
        /// <summary>
        /// N through O enter the computed Result directly. C and H appear there only
        /// pre-multiplied, as 81·12.011 = 972.891 and 246·1.008 = 247.968, and are read here for
        /// the displayed substitution.
        /// </summary>
        private const double H = 01.008;
        private const double N = 14.007;
        private const double S = 32.06;
        private const double P = 30.974;
        private const double Se = 78.971;
        private const double Te = 127.60;
        private const double Si = 28.085;
        private const double B = 10.811;
        private const double O = 15.999;

        #endregion

        public override string getDefaultName()
        {
            return typeof(CLowerHeatingValueCalculation).Name;
        }

        public override string Title => "Расчет теплоты сгорания";

        public override void initialize()
        {
            base.initialize();

            getProperty("Name").IsVisible = false;

            addProperty(new CDoubleProperty(
                "nC",
                this,
                "nC",
                (x) =>
                {
                    x.DisplayName = "Количество атомов углерода C";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nH",
                this,
                "nH",
                (x) =>
                {
                    x.DisplayName = "Количество атомов водорода H";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nN",
                this,
                "nN",
                (x) =>
                {
                    x.DisplayName = "Количество атомов азота N";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nS",
                this,
                "nS",
                (x) =>
                {
                    x.DisplayName = "Количество атомов серы S";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nP",
                this,
                "nP",
                (x) =>
                {
                    x.DisplayName = "Количество атомов фосфора P";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nSe",
                this,
                "nSe",
                (x) =>
                {
                    x.DisplayName = "Количество атомов селена Se";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nTe",
                this,
                "nTe",
                (x) =>
                {
                    x.DisplayName = "Количество атомов теллура Te";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nSi",
                this,
                "nSi",
                (x) =>
                {
                    x.DisplayName = "Количество атомов кремния Si";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nB",
                this,
                "nB",
                (x) =>
                {
                    x.DisplayName = "Количество атомов бора B";
                    x.MinValue = 0;
                }));

            addProperty(new CDoubleProperty(
                "nO",
                this,
                "nO",
                (x) =>
                {
                    x.DisplayName = "Количество атомов кислорода O";
                    x.MinValue = 0;
                }));

            //M
            addProperty(new CDoubleProperty(
                "M",
                this,
                "M",
                (x) =>
                {
                    x.DisplayName = "Молярная масса";
                    // The editor's lower bound of 1 keeps the divisor in Calculate positive for
                    // typed-in values.
                    x.MinValue = 1;
                    x.MeasureUnit = telrara.Properties.Resources.muKgPerkmol;
                }));

            //Result
            ResultProperty.DisplayName = "Теплота сгорания";
            // The result is shown to three decimals in MJ/kg, which is why Calculate divides its
            // kJ/kg value by 1000 before it finishes.
            ResultProperty.Format = "0.###";
            ResultProperty.MeasureUnit = telrara.Properties.Resources.muMJPerKg;
        }

        public override void Calculate()
        {
            Clear();

            _latex.AddParagraph(
                "Расчет теплоты сгорания произведен по преобразованной формуле Менделеева, приведенной в справочнике [Физико-химические и огнеопасные свойства органических химических соединений~: (справочник~: [в~2~кн.]) / Г.~Т.~Земский.~-- Москва~: ФГУ ВНИИПО МЧС России, 2009], имеющей вид:"
                );

            // The displayed equation keeps the coefficients 81 and 246 on C·nC and H·nH. The
            // Result line folds them into 972.891 and 247.968, so the text and the number agree
            // only while C and H keep their declared values.
            _latex.AddEquation(
                "Q_н = 418⋅(81⋅C⋅nC + 246⋅H⋅nH +");

            _latex.AddEquation(
                "+ 26⋅(N⋅nN + S⋅nS + P⋅nP + Se⋅nSe + Te⋅nTe + Si⋅nSi + B⋅nB - O⋅nO)) / M," );

            _latex.AddParagraph("где:");

            _latex.AddParagraph("$Q_н$ -- низшая теплота сгорания, кДж/кг;");

            _latex.AddParagraph("$C, H, N, S, P, Se, Te Si, B, O$ -- атомные массы соответственно углерода, водорода, азота, серы, фосфора, селена, теллура, кремния, бора, кислорода;");

            _latex.AddParagraph("$nC, nH, nN, nS, nP, nSe, nTe, nSi, nB, nO$ -- количество атомов соответственно углерода, водорода, азота, серы, фосфора, селена, теллура, кремния, бора, кислорода в молекуле вещества;");

            _latex.AddParagraph("$M$ -- молярная масса.");

            //Основная формула расчета теплоты сгорания
            Result = 418 * (972.891 * nC + 247.968 * nH + 26 * (N * nN + S * nS + P * nP + Se * nSe + Te * nTe + Si * nSi + B * nB - O * nO)) / M;

            //наглядный расчет
            var sC = "" + C.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nC");
            var sH = "" + H.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nH");
            // Each optional atom gets a term only when its count is positive, so absent elements
            // drop out of the substituted equation; the carbon and hydrogen terms are always
            // shown.
            var sN = (nN > 0) ? "" + N.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nN") : "";
            var sS = (nS > 0) ? "" + S.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nS") : "";
            var sP = (nP > 0) ? "" + P.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nP") : "";
            var sSe = (nSe > 0) ? "" + Se.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nSe") : "";
            var sTe = (nTe > 0) ? "" + Te.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nTe") : "";
            var sSi = (nSi > 0) ? "" + Si.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nSi") : "";
            var sB = (nB > 0) ? "" + B.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nB") : "";

            // Empty strings from skipped atoms are filtered out before joining, so no empty slots
            // appear between the " + " separators.
            var lst = new[] { sN, sS, sP, sSe, sTe, sSi, sB }.Where(x => !string.IsNullOrEmpty(x));
            var sAdditionalAtomsNumeratorPart = String.Join(" + ", lst);

            // Oxygen is subtracted in the formula, so its term is appended after a minus sign
            // instead of being joined with the others.
            if (nO > 0)
            {
                sAdditionalAtomsNumeratorPart += " - " + O.ToString().ToLatexEquationString() + " ⋅ " + CLatexExtentions.Str(this, "nO");
            }

            // With no positive optional counts and no oxygen, the whole 26·(...) group is left out
            // of the display. Under the property bounds those counts are then zero, so the shown
            // equation still matches the number.
            if (string.IsNullOrEmpty(sAdditionalAtomsNumeratorPart))
            {
                _latex.AddEquation(
                    "Q_н = 418 ⋅ (81 ⋅ " + sC + " + 246 ⋅ " + sH + ")" +
                    " / " + CLatexExtentions.Str(this, "M") + " =");
            }
            else
            {
                _latex.AddEquation(
                    "Q_н = 418 ⋅ (81 ⋅ " + sC + " + 246 ⋅ " + sH + " + 26 ⋅ (" + sAdditionalAtomsNumeratorPart + "))" +
                    " / " + CLatexExtentions.Str(this, "M") + " =");
            }

            string sDef;
            // Result is still in kJ/kg here. For the defaults it is 418·(972.891 +
            // 4·247.968)/16.043 = 418·1964.763/16.043 ≈ 51191.9, which is formatted with one
            // decimal in kJ/kg.
            Result.ToLatexString("0.#", out sDef, telrara.Properties.Resources.mukJPerKg, out string sResMjPerKg);

            //перевод kJ -> MJ
            Result /= 1000;
            // After the division, the stored Result is in MJ/kg (51.192 for the defaults),
            // matching ResultProperty's unit. The kJ/kg string above must be produced before this
            // step.
            Result.ToLatexString("0.###", out sDef, telrara.Properties.Resources.muMJPerKg, out string sResKjPerKg);
            // The final equation line shows the same value twice: first the kJ/kg rendering, then
            // the MJ/kg one.
            _latex.AddEquation("= " + sResMjPerKg + " = " + sResKjPerKg + ".");
        }

        public override void afterSetParent()
        {
            base.afterSetParent();

            // M is replaced only while it still holds the default, so a molar mass the user
            // already changed survives re-parenting.
            if (M == Default_M)
            {
                // M keeps its value if there is no parent, if the parent has no double "Mmolar"
                // property, or if that value is NaN. No other range check is made on the taken
                // value.
                if (_parent?.getProperty("Mmolar") is CDoubleProperty cp)
                {
                    var val = cp.getValue();

                    if (!double.IsNaN(val))
                    {
                        M = val;
                    }
                }
            }
        }
    }
}
