/*
 * Describes a flammable liquid as a substance with physical constants: molar mass, lower
 * flammability limit, flash and boiling points, liquid density, spill-area coefficients and
 * Antoine constants. Each constant is registered as a report property. The class also provides the
 * calculations built on them: vapour density at a temperature, the participation factor Z,
 * saturated vapour pressure by the Antoine or Suchkov formula with an optional LaTeX log, and a
 * coefficient read from a 5×5 table by interpolation. Getters call UseProperty and CheckProperty
 * with the registered key before returning a field. getRo and Z store their latest result in
 * hidden properties so the report can show it.
 */
using telrara.Common;
using telrara.Objects;
using categories.BaseClasses;
using categories.Properties;
using LaTeX;
using System;
using System.Text;

// Жидкости, нормативный документ «НПБ 105-03 Определение категорий помещений, зданий и наружных установок по взрывопожарной и пожарной опасности. Методика»
// Антуан - https://ru.wikipedia.org/wiki/Уравнение_Антуана (по источнику 1)
namespace categories.Objects
{
    /// <summary>
    /// Concrete substances pass their constants through the long constructor. The Antoine
    /// constants, Z and the vapour density default to NaN, so any calculation that uses them unset
    /// yields NaN.
    /// </summary>
    abstract public class CLiquid : CBurnableSubstance, ILiquid
    {
        /// <summary>
        /// Молярная масса молекул жидкости, кг/кмоль.
        /// </summary>
        protected double _M;
        /// <summary>
        /// Нижний концентрационный предел распространения пламени, % об.
        /// </summary>
        protected double _Clow;
        /// <summary>
        /// Температура вспышки, °C.
        /// </summary>
        protected double _Tvsp;
        /// <summary>
        /// Температура кипения, °C.
        /// </summary>
        protected double _Tkip;
        /// <summary>
        /// Плотность жидкости, кг/м3.
        /// </summary>
        protected double _Ro_liquid;
        /// <summary>
        /// Плотность пара, кг/м3.
        /// </summary>
        protected double _Ro_vapor = double.NaN;
        /// <summary>
        /// Удельная пощадь пролива в помещении, м2/л
        /// </summary>
        protected double _SpecificSquareInRoom = 0.5;
        /// <summary>
        /// Удельная пощадь пролива вне помещения, м2/л
        /// </summary>
        protected double _SpecificSquareRoomOut = 0.1;
        /// <summary>
        /// Константа Антуана, A
        /// </summary>
        protected double _A = double.NaN;
        /// <summary>
        /// Константа Антуана, B
        /// </summary>
        protected double _B = double.NaN;
        /// <summary>
        /// Константа Антуана, C
        /// </summary>
        protected double _Ca = double.NaN;
        /// <summary>
        /// Коэффициент участия горючих веществ во вспышке, приведённый в таблице А.5
        /// </summary>
        protected double _Z = double.NaN;

        /// <summary>
        /// With this constructor the Antoine constants stay NaN and the spill-area coefficients
        /// keep their 0.5 and 0.1 defaults.
        /// </summary>
        public CLiquid() : base() { }

        /// <param name="lowerHeatingValue">Низшая теплота сгорания, в Дж/кг.</param>
        /// <param name="criticalDensityOfTheIncidentRadiantFlux">Критическая плотность падающего лучистого потока, в Вт/м2.</param>
        /// <param name="massBurningRate">Массовая скорость выгорания, в кг/(м2·с).</param>
        /// <param name="molarMass">Молярная масса жидкости, в кг/кмоль.</param>
        /// <param name="nkpr">Нижний концентрационный предел распространения пламени, в % об.</param>
        /// <param name="flashPoint">Температура вспышки, в °C.</param>
        /// <param name="boilingPoint">Температура кипения, в °C.</param>
        /// <param name="liquidDensity">Плотность жидкости, в кг/м3.</param>
        public CLiquid(string name, double lowerHeatingValue, double criticalDensityOfTheIncidentRadiantFlux, double massBurningRate,
            double molarMass, double nkpr, double flashPoint, double boilingPoint, double liquidDensity, 
            double antoineA, double antoineB, double antoineCa) : base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux)
        {
            // The burning rate goes into the inherited _psi field rather than a field of this
            // class.
            _psi = massBurningRate;
            _M = molarMass;
            _Clow = nkpr;
            _Tvsp = flashPoint;
            _Tkip = boilingPoint;
            _Ro_liquid = liquidDensity;

            // Within this class the Antoine constants are used only by Pn_Antoine.
            _A = antoineA;
            _B = antoineB;
            _Ca = antoineCa;
        }

        public override void initialize()
        {
            base.initialize();

            // Hides the inherited "q" property for all liquids.
            getProperty("q").IsVisible = false;

            // The key "Mmolar" differs from the member name M, and the M getter must use this same
            // key.
            CDoubleProperty m = new CDoubleProperty("Mmolar", this, nameof(_M))
            {
                DisplayName = Resources.MolarMass,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerkmol,
                MinValue = 1,
                isAffectsTheResult = true,
            };
            addProperty(m);

            CDoubleProperty Clow = new CDoubleProperty("Clow", this, nameof(_Clow))
            {
                DisplayName = Resources.NKPR,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercentOfVolume,
                MinValue = 0.001,
                isInReport = true,
                isAffectsTheResult = true,
            };
            addProperty(Clow);

            // Температура вспышки
            CDoubleProperty tvsp = new CDoubleProperty("Tvsp", this, nameof(_Tvsp))
            {
                DisplayName = Resources.FlashPoint,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                isAffectsTheResult = true,
            };
            addProperty(tvsp);

            // Температура кипения
            CDoubleProperty tkip = new CDoubleProperty("Tkip", this, nameof(_Tkip))
            {
                DisplayName = Resources.BoilingPoint,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                isAffectsTheResult = true,
            };
            addProperty(tkip);

            CDoubleProperty ro = new CDoubleProperty("Ro_liquid", this, nameof(_Ro_liquid))
            {
                DisplayName = Resources.LiquidDensity,
                Category = "01_Substance",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                MinValue = 0.001,
                isAffectsTheResult = true,
            };
            addProperty(ro);

            CDoubleProperty specificSquareInRoom = new CDoubleProperty("SpecificSquareInRoom", this, nameof(_SpecificSquareInRoom))
            {
                DisplayName = Resources.SpecificSquareInRoom,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muM2PerLitre,
                MinValue = 0.001,
                isAffectsTheResult = true,
            };
            addProperty(specificSquareInRoom);

            CDoubleProperty specificSquareRoomOut = new CDoubleProperty("SpecificSquareRoomOut", this, nameof(_SpecificSquareRoomOut))
            {
                DisplayName = Resources.SpecificSquareRoomOut,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muM2PerLitre,
                MinValue = 0.001,
                isAffectsTheResult = true,
            };
            addProperty(specificSquareRoomOut);

            // The Antoine constants get no MinValue or unit.
            CDoubleProperty antoineA = new CDoubleProperty("A", this, nameof(_A))
            {
                DisplayName = Resources.ConstantAntoine_A,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.######",
                isAffectsTheResult = true,
            };
            addProperty(antoineA);

            CDoubleProperty antoineB = new CDoubleProperty("B", this, nameof(_B))
            {
                DisplayName = Resources.ConstantAntoine_B,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.######",
                isAffectsTheResult = true,
            };
            addProperty(antoineB);

            CDoubleProperty antoineCa = new CDoubleProperty("Ca", this, nameof(_Ca))
            {
                DisplayName = Resources.ConstantAntoine_Ca,
                Category = "01_Substance",
                isInReport = true,
                Format = "0.######",
                isAffectsTheResult = true,
            };
            addProperty(antoineCa);

            // Z and Ro_vapor are hidden and do not affect the result. They are filled only by Z(t)
            // and getRo(t), so the report shows the last value computed.
            CDoubleProperty z = new CDoubleProperty("Z", this, nameof(_Z))
            {
                DisplayName = "Z",
                isInReport = true,
                IsVisible = false,
                Format = "0.##",
            };
            addProperty(z);

            // плотность газа
            CDoubleProperty ro_vapor = new CDoubleProperty("Ro_vapor", this, nameof(_Ro_vapor))
            {
                DisplayName = "Ro_vapor",
                isInReport = true,
                IsVisible = false,
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
            };
            addProperty(ro_vapor);
        }

        public override string ImageName => "Liquid.png";

        //************************************** Properties ******************************
        /// <summary>
        /// Молярная масса молекул жидкости, кг/кмоль.
        /// </summary>
        public double M
        {
            // Each getter uses the key registered in initialize; a mismatched key would refer to a
            // different property.
            get { UseProperty("Mmolar"); CheckProperty("Mmolar"); return _M; }
            set { _M = value; }
        }

        /// <summary>
        /// Нижний концентрационный предел распространения пламени, % об.
        /// </summary>
        public double Clow
        {
            get { UseProperty("Clow"); CheckProperty("Clow"); return _Clow; }
            set { _Clow = value; }
        }

        /// <summary>
        /// Vapour density = M / (22.413·(1 + 0.00367·t)), from molar volume scaled from 0 °C to t.
        /// For example, M = 78 and t = 20 give 78 / 24.058 ≈ 3.242. Each call overwrites _Ro_vapor.
        /// </summary>
        public double getRo(double t)
        {
            UseProperty("Ro_vapor");
            _Ro_vapor = M / (22.413 * (1 + 0.00367 * t));
            return _Ro_vapor;
        }

        /// <summary>
        /// Температура вспышки, °C.
        /// </summary>
        public double Tvsp
        {
            get { UseProperty("Tvsp"); CheckProperty("Tvsp"); return _Tvsp; }
            set { _Tvsp = value; }
        }

        /// <summary>
        /// Температура кипения, °C.
        /// </summary>
        public double Tkip
        {
            get { UseProperty("Tkip"); CheckProperty("Tkip"); return _Tkip; }
            set { _Tkip = value; }
        }

        /// <summary>
        /// Плотность жидкости, кг/м3.
        /// </summary>
        public double Ro_liquid
        {
            get { UseProperty("Ro_liquid"); CheckProperty("Ro_liquid"); return _Ro_liquid; }
            set { _Ro_liquid = value; }
        }

        /// <summary>
        /// Коэффициент участия горючих веществ во вспышке, приведённый в таблице А.5
        /// </summary>
        public double Z(double t)
        {
            UseProperty("Z");
            // Z is 0.3 at or above the flash point and 0 below it; for example, with Tvsp = 28, t
            // = 30 gives 0.3 and t = 25 gives 0.
            _Z = t >= Tvsp ? 0.3 : 0;
            return _Z;
        }

        /// <summary>
        /// Удельная пощадь пролива в помещении, м2/л
        /// </summary>
        public double SpecificSquareInRoom
        {
            get { UseProperty("SpecificSquareInRoom"); CheckProperty("SpecificSquareInRoom"); return _SpecificSquareInRoom; }
            set { _SpecificSquareInRoom = value; }
        }

        /// <summary>
        /// Удельная пощадь пролива вне помещения, м2/л
        /// </summary>
        public double SpecificSquareRoomOut
        {
            get { UseProperty("SpecificSquareRoomOut"); CheckProperty("SpecificSquareRoomOut"); return _SpecificSquareRoomOut; }
            set { _SpecificSquareRoomOut = value; }
        }

        /// <summary>
        /// Константа Антуана, A
        /// </summary>
        public double A
        {
            get { UseProperty("A"); CheckProperty("A"); return _A; }
            set { _A = value; }
        }

        /// <summary>
        /// Константа Антуана, B
        /// </summary>
        public double B
        {
            get { UseProperty("B"); CheckProperty("B"); return _B; }
            set { _B = value; }
        }

        /// <summary>
        /// Константа Антуана, C
        /// </summary>
        public double Ca
        {
            get { UseProperty("Ca"); CheckProperty("Ca"); return _Ca; }
            set { _Ca = value; }
        }

        //***************************************** Математика ***********************

        /// <param name="t">Температура в градусах Цельсия</param>
        public double Pn_Antoine(double t, StringBuilder latexLog = null)
        {
            // p = 10^(A − B/(t + Ca)); for example, A = 6, B = 1200, Ca = 220 and t = 20 give
            // 10^(6 − 5) = 10. Unset constants make p NaN.
            double p = Math.Pow(10, A - B / (t + Ca));

            // The log is written only when a builder is passed; the returned value is the same
            // either way.
            if (latexLog != null)
            {
                latexLog.AddParagraph("\\textbf{Определение давления насыщенного пара жидкости}");
                latexLog.AddParagraph("Давление насыщенного пара жидкости определено по формуле Антуана:");
                // Formats p with the kPa unit into sp for the equation line.
                p.ToLatexString("0.###", out _, telrara.Properties.Resources.mukPa, out string sp);
                latexLog.AddEquation("P_н = 10^{A - B/(t+C_a)} = " + sp + ",");
                latexLog.AddParagraph("где:");
                using (var table = latexLog.NewTable("", 0.1, 0.7, 0.2)) // NewTable, чтобы первый столбец был жирным
                {
                    table.AddRow("$A$ --", "константа Антуана", $"${this.Str("A")}$");
                    table.AddRow("$B$ --", "константа Антуана", $"${this.Str("B")}$");
                    table.AddRow("$C_a$ --", "константа Антуана", $"${this.Str("Ca")}$");
                    table.AddRow("$t$ --", "расчётная температура жидкости", $"${t:0.#}$~{telrara.Properties.Resources.muDegree}");
                }
            }
            return p;
        }

        /// <param name="t">Температура в градусах Цельсия</param>
        public double Pn_Suchkov(double t, StringBuilder latexLog = null)
        {
            // Needs only t and the flash point. For example, Tvsp = 0 and t = 20 give exp(7.885) /
            // 1047 ≈ 2.54.
            double p = Math.Exp(6.908 + 0.0443 * (t - 0.924 * Tvsp + 2.055)) / (1047 + 7.48 * Tvsp);

            if (latexLog != null)
            {
                // The log lines only describe the calculation; p is already final.
                string sp = p.ToString("0.###").ToLatexEquationString();
                latexLog.AddParagraph("\\textbf{Определение давления насыщенного пара жидкости}");
                latexLog.AddParagraph("Давление насыщенного пара жидкости определено по формуле В.П.~Сучкова:");
                latexLog.AddEquation("P_н = \\frac{\\exp \\left[ 6{,}908 + 0{,}0443 \\cdot \\left( t - 0{,}924 t_{всп} + 2{,}055 \\right) \\right]}{1047 + 7{,}48 t_{всп}} = " +
                    sp + "~\\text{" + telrara.Properties.Resources.mukPa + "},");
                latexLog.AddParagraph("где: $t_{всп} = " + this.StrF("Tvsp") + "$ -- температура вспышки жидкости.");
            }
            return p;
        }

        // по источнику 1
        // таблица Б.1. Нормативный документ «НПБ 105-03 Определение категорий помещений, зданий и наружных установок по взрывопожарной и пожарной опасности. Методика».
        public double getNu(double v, double t) // v - удельная площадь пролива (м2/л), t - температура воздуха (°C)
        {
            // Column axis of the matrix, compared against t. Row axis vv follows below, compared
            // against v.
            double[] vt = new double[]{ 10, 15, 20, 30, 35 }; // температура воздуха

            int l_t = 0, r_t = 0;

            // Leaves l_t at the last grid point not above t and r_t at the next one. For example,
            // t = 22 gives 2 and 3, t = 40 gives 4 and 4, and t below 10 leaves both at 0.
            for (int i = 0; i < vt.Length; i++)
            {
                if (t >= vt[i])
                {
                    l_t = i; r_t = (i + 1 < vt.Length) ? i + 1 : i;
                }
            }

            double[] vv = new double[] { 0, 0.1, 0.2, 0.5, 1 }; // удельная площадь пролива, м2/л
            int l_v = 0, r_v = 0;

            // The same scan along the row axis; for example, v = 0.3 gives l_v = 2 and r_v = 3,
            // and v below 0 leaves both at 0.
            for (int i = 0; i < vv.Length; i++)
            {
                if (v >= vv[i])
                {
                    l_v = i; r_v = (i + 1 < vv.Length) ? i + 1 : i;
                }
            }

            // Rows follow vv and columns follow vt; the first row is 1 for every temperature.
            double[,] matrix = //m2/с
            {
            { (double) 1,  (double) 1,  (double) 1,  (double) 1,   (double) 1  },
            { (double) 3,  (double) 2.6,(double) 2.4,(double) 1.8, (double) 1.6},
            { (double) 4.6,(double) 3.8,(double) 3.5,(double) 2.4, (double) 2.3},
            { (double) 6.6,(double) 5.7,(double) 5.4,(double) 3.6, (double) 3.2},
            {(double) 10  ,(double) 8.7,(double) 7.7,(double) 5.6, (double) 4.6},
            };

            // ys and yd interpolate along v in the two bracketing temperature columns, l_t and
            // r_t.
            double ys = Utils.interpolate(v, vv[l_v], vv[r_v], matrix[l_v, l_t], matrix[r_v, l_t]);
            double yd = Utils.interpolate(v, vv[l_v], vv[r_v], matrix[l_v, r_t], matrix[r_v, r_t]);

            // Outside the temperature grid both indices match, so the edge column's value is
            // returned without extrapolation: column 10 for t below 10, column 35 for t above 35.
            if (t < vt[l_t]) return ys;
            if (t > vt[r_t]) return yd;

            // Between grid temperatures, blends the two column results by t.
            double y = Utils.interpolate(t, vt[l_t], vt[r_t], ys, yd); // температурная комбинация
            return y;
        }
    }
}
