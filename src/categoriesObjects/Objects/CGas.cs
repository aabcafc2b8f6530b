/*
 * Describes an abstract gas, or liquefied gas, as a burnable substance with its physical
 * constants: molar mass, lower concentration limit, boiling point, liquid density, heat of
 * vaporization and specific spill areas. Constants start as NaN and are filled by the constructor
 * or through the property system that initialize sets up. Getters call UseProperty and
 * CheckProperty with the registered property name before returning a field. The derived values
 * (vapour density, heat of vaporization per kilogram) are recomputed on each call and also written
 * back into hidden report fields. getRo_gas additionally builds LaTeX text that describes its
 * density calculation step by step.
 */
namespace categories.Objects
{
    using System;
    using System.Text;

    using telrara.Objects;

    using categories.BaseClasses;

    using LaTeX;

    public abstract class CGas : CBurnableSubstance, IGas
    {
        #region Поля

        /// <summary>
        /// Молярная масса, кг/кмоль
        /// </summary>
        protected double _M = Double.NaN;

        /// <summary>
        /// Нижний конценрационный конечный предел распространения пламени
        /// </summary>
        protected double _Clow = Double.NaN;

        /// <summary>
        /// Плотность газа в нормальных условиях, кг/м3
        /// </summary>
        protected double _Ro_vapor = Double.NaN;

        /// <summary>
        /// Степень расширения продуктов сгорания
        /// </summary>
        protected double _Z = 0.5;

        /// <summary>
        /// Temperature, кипения СУГ °С при нормальном атмосферном давлении
        /// </summary>
        protected double _Tkip = Double.NaN;

        /// <summary>
        /// Плотность сжиженного газа при температуре кипения, кг/м3
        /// </summary>
        protected double _Ro_liquid = Double.NaN;

        /// <summary>
        /// Удельная теплота парообразования, Дж/моль
        /// </summary>
        protected double _L_Jpermol = Double.NaN;

        /// <summary>
        /// Удельная теплота парообразования, Дж/кг
        /// </summary>
        protected double _L_Jperkg = Double.NaN;

        /// <summary>
        /// Специфическая площадь в закрытом помещении
        /// </summary>
        protected double _SpecificSquareInRoom = Double.NaN;

        /// <summary>
        /// Специфическая площадь на открытом простарнастве
        /// </summary>
        protected double _SpecificSquareRoomOut = Double.NaN;

        #endregion

        #region Конструкторы

        public CGas() : base()
        {
        }

        /// <summary>
        /// The two specific-area fields and the vapour density are not set here, so they stay NaN
        /// until they are set through their properties. The expansion factor keeps its 0.5 default.
        /// </summary>
        public CGas(
            string name,
            double lowerHeatingValue,
            double criticalDensityOfTheIncidentRadiantFlux,
            double molarMass,
            double nkpr,
            double liquefiedBoilingPoint,
            double liquefiedDensity,
            double molarHeatOfVaporization)
            : base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux)
        {
            this._M = molarMass;
            this._Clow = nkpr;
            this._Tkip = liquefiedBoilingPoint;
            this._Ro_liquid = liquefiedDensity;
            this._L_Jpermol = molarHeatOfVaporization;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Fixes psi at 0.1 and hides the inherited psi and q properties, so a gas does not take
        /// them from user input. The base initialize must run first, because these lines look up
        /// properties that it registers.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            this._psi = 0.1;

            this.getProperty("psi").IsVisible = false;
            this.getProperty("q").IsVisible = false;

            this.addProperty(new CDoubleProperty("Mmolar", this, "_M")
            {
                DisplayName = categories.Properties.Resources.MolarMass,
                Category = "01_Substance",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muKgPerkmol,
                MinValue = 1,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("Clow", this, "_Clow")
            {
                DisplayName = categories.Properties.Resources.NKPR,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muPercentOfVolume,
                MinValue = 0.001,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("SUG_Tkip", this, "_Tkip")
            {
                DisplayName = categories.Properties.Resources.BoilingPointLiquefiedGas,
                Category = "01_Substance",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("SUG_Ro_liquid", this, "_Ro_liquid")
            {
                DisplayName = categories.Properties.Resources.DensityLiquefiedGas,
                Category = "01_Substance",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muKgPerM3,
                MinValue = 1,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("SUG_L_Jpermol", this, "_L_Jpermol")
            {
                DisplayName = categories.Properties.Resources.MolarHeatOfVaporization,
                Category = "01_Substance",
                Format = "0",
                MeasureUnit = telrara.Properties.Resources.muJPerMol,
                MinValue = 0.001,
                isInReport = true,
                isAffectsTheResult = true
            });

            // This property is hidden because its value is derived from the molar heat and molar
            // mass in the L_Jperkg getter.
            this.addProperty(new CDoubleProperty("SUG_L_Jperkg", this, "_L_Jperkg")
            {
                Category = "01_Substance",
                Format = "0",
                MeasureUnit = telrara.Properties.Resources.muJPerKg,
                MinValue = 0.001,
                IsVisible = false,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("SUG_SpecificSquareInRoom", this, "_SpecificSquareInRoom")
            {
                DisplayName = categories.Properties.Resources.SpecificSquareInRoom,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muM2PerLitre,
                MinValue = 0.001,
                isInReport = true,
                isAffectsTheResult = true
            });

            this.addProperty(new CDoubleProperty("SUG_SpecificSquareRoomOut", this, "_SpecificSquareRoomOut")
            {
                DisplayName = categories.Properties.Resources.SpecificSquareRoomOut,
                Category = "01_Substance",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muM2PerLitre,
                MinValue = 0.001,
                isInReport = true,
                isAffectsTheResult = true
            });

            // Z and Ro_vapor are hidden, report-only properties whose fields are filled by the Z
            // and getRo methods rather than typed in.
            this.addProperty(new CDoubleProperty("Z", this, "_Z")
                                 {
                                     DisplayName = "Z",
                                     isInReport = true,
                                     IsVisible=false,
                                     Format = "0.##"
                                 });
            this.addProperty(new CDoubleProperty("Ro_vapor", this, "_Ro_vapor")
                                 {
                                     DisplayName = "Ro_vapor",
                                     isInReport = true,
                                     IsVisible=false,
                                     Format = "0.###",
                                     MeasureUnit = telrara.Properties.Resources.muKgPerM3
                                 });
        }

        #endregion

        #region Свойства и индексаторы

        public override string ImageName
        {
            get
            {
                return "Gas.png";
            }
        }

        #region IGas Members
        
        public double M
        {
            get
            {
                this.UseProperty("Mmolar");
                this.CheckProperty("Mmolar");
                return this._M;
            }

            set
            {
                this._M = value;
            }
        }

        public double Clow
        {
            get
            {
                this.UseProperty("Clow");
                this.CheckProperty("Clow");
                return this._Clow;
            }

            set
            {
                this._Clow = value;
            }
        }

        /// <summary>
        /// Vapour density at temperature t in degrees, computed from molar mass over the molar
        /// volume 22.413 scaled by 1 + 0.00367·t, then stored in _Ro_vapor for the report. For
        /// example, M = 44 and t = 20 give 44 / (22.413 · 1.0734) ≈ 1.829 kg/m3.
        /// </summary>
        public double getRo(double t)
        {
            this.UseProperty("Ro_vapor");
            this._Ro_vapor = this.M / (22.413 * (1.0 + 0.00367 * t));
            return this._Ro_vapor;
        }

        /// <summary>
        /// Returns 0.5 whatever t is and does not read _Z. Subclasses can override it to make the
        /// value depend on temperature.
        /// </summary>
        public virtual double Z(double t)
        {
            this.UseProperty("Z");
            return 0.5;
        }

        /// <summary>
        /// Temperature, кипения СУГ °С при нормальном атмосферном давлении
        /// </summary>
        public double Tkip
        {
            get
            {
                this.UseProperty("SUG_Tkip");
                this.CheckProperty("SUG_Tkip");
                return this._Tkip;
            }

            set
            {
                this._Tkip = value;
            }
        }

        /// <summary>
        /// Плотность сжиженного газа при температуре кипения, кг/м3
        /// </summary>
        public double Ro_liquid
        {
            get
            {
                this.UseProperty("SUG_Ro_liquid");
                this.CheckProperty("SUG_Ro_liquid");
                return this._Ro_liquid;
            }

            set
            {
                this._Ro_liquid = value;
            }
        }

        /// <summary>
        /// Удельная теплота парообразования, Дж/моль
        /// </summary>
        public double L_Jpermol
        {
            get
            {
                this.UseProperty("SUG_L_Jpermol");
                this.CheckProperty("SUG_L_Jpermol");
                return this._L_Jpermol;
            }

            set
            {
                this._L_Jpermol = value;
            }
        }

        /// <summary>
        /// Удельная теплота парообразования, Дж/кг
        /// </summary>
        public double L_Jperkg
        {
            // Converts J/mol to J/kg as L_Jpermol / M · 1000; with M in kg/kmol (the same number
            // as g/mol), the division gives J/g. For example, 15000 J/mol and M = 44 give about
            // 340909 J/kg. Each read overwrites whatever the setter stored, and NaN in either
            // input makes the result NaN.
            get
            {
                this.UseProperty("SUG_L_Jperkg");
                this._L_Jperkg = this.L_Jpermol / this.M * 1000.0;
                return this._L_Jperkg;
            }

            set
            {
                this._L_Jperkg = value;
            }
        }

        public double SpecificSquareInRoom
        {
            get
            {
                this.UseProperty("SUG_SpecificSquareInRoom");
                this.CheckProperty("SUG_SpecificSquareInRoom");
                return this._SpecificSquareInRoom;
            }

            set
            {
                this._SpecificSquareInRoom = value;
            }
        }

        public double SpecificSquareRoomOut
        {
            get
            {
                this.UseProperty("SUG_SpecificSquareRoomOut");
                this.CheckProperty("SUG_SpecificSquareRoomOut");
                return this._SpecificSquareRoomOut;
            }

            set
            {
                this._SpecificSquareRoomOut = value;
            }
        }

        /// <summary>
        /// Uses the same formula as getRo but scales it by p / 101, treating p as kPa against an
        /// atmospheric pressure of 101 kPa. So M = 44, t = 20 and p = 202 give about 3.658 kg/m3.
        /// Unlike getRo, it neither stores the result in _Ro_vapor nor calls UseProperty for it.
        /// The out strings return the number as LaTeX, the number with its unit, and a paragraph
        /// plus an equation for the log.
        /// </summary>
        public double getRo_gas(double t, double p, out string result_, out string result_f, out string log)
        {
            var ro = this.M / (22.413 * (1.0 + 0.00367 * t)) * p / 101.0;
            result_ = ro.ToStringExToLatex("0.###");
            result_f = result_ + @"~\text{" + telrara.Properties.Resources.muKgPerM3 + "}";
            var sb = new StringBuilder();
            sb.AddParagraph(string.Format(@"Плотность газа при температуре {0}~{1} и давлении {2}~{3} составляет:", t, telrara.Properties.Resources.muDegree, p, telrara.Properties.Resources.mukPa));
            // The left part is a plain string, so its braces are literal LaTeX. In the
            // string.Format part, the doubled braces become single ones, and placeholder {0} is
            // filled with the molar mass rendered by Str("Mmolar").
            sb.AddEquation(@"\rho_V = M / \left(22{,}413 \cdot \left( 1 + 0{,}00367 \cdot t \right)\right) \cdot P_V / P_a = " + string.Format(@"{0} / \left(22{{,}}413 \cdot \left( 1 + 0{{,}}00367 \cdot {1} \right)\right) \cdot {2} / 101 = {3}", this.Str("Mmolar"), t, p, result_f));

            log = sb.ToString();
            return ro;
        }

        #endregion
        #endregion
    }
}
