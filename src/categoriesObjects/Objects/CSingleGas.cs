using categories.BaseClasses;
using telrara.Objects;
using System;
using telrara.Buses;
using categories.Properties;
using telrara.Properties;

namespace categories.Objects
{
    /// <summary>
    /// Горючий пар
    /// </summary>
    public class CSingleGas : CGas, ISingleVapor
    {
        #region Поля
        /// <summary>
        /// Рассчетный коэффициент
        /// </summary>
        protected double _beta;
        /// <summary>
        /// Максимальное давление при взрыве
        /// </summary>
        protected double _Pmax = double.NaN;
        /// <summary>
        /// стехиометрическая концентрация 
        /// </summary>
        protected double _C = double.NaN;
        #endregion
        #region Инициализация
        /// <summary>
        /// Инициализация нового экземпляра класса вещества
        /// </summary>
        public CSingleGas()
            : base()
        {
        }
        /// <summary>
        /// Инициализация нового экземпляра класса вещества
        /// </summary>
        /// <param name="name">
        /// Значение имени
        /// </param>
        /// <param name="lowerHeatingValue">
        /// Энергия сгорания
        /// </param>
        /// <param name="criticalDensityOfTheIncidentRadiantFlux">
        /// Критическая плотность падающего потока
        /// </param>
        /// <param name="molarMass">
        /// Молярная масса
        /// </param>
        /// <param name="nkpr">
        /// НКПР
        /// </param>
        /// <param name="maximumExplosionPressure">
        /// Максимальное давление при взрыве
        /// </param>
        /// <param name="beta">
        /// Рассчетный коэффициент β
        /// </param>
        /// <param name="liquefiedBoilingPoint">
        /// Температура кипения сжиженного газа
        /// </param>
        /// <param name="liquefiedDensity">
        /// Плотность сжиженного газа
        /// </param>
        /// <param name="molarHeatOfVaporization">
        /// Молярная теплота испарения сжиженного газа
        /// </param>
        public CSingleGas(
            string name,
            double lowerHeatingValue,
            double criticalDensityOfTheIncidentRadiantFlux,
            double molarMass,
            double nkpr,
            double maximumExplosionPressure,
            double beta,
            double liquefiedBoilingPoint,
            double liquefiedDensity,
            double molarHeatOfVaporization)
            : base(name, lowerHeatingValue, criticalDensityOfTheIncidentRadiantFlux, molarMass, nkpr, liquefiedBoilingPoint, liquefiedDensity, molarHeatOfVaporization)
        {
            // The constructor writes the fields directly and leaves _C as NaN. _C is filled only
            // when C is read or beta is assigned through its setter.
            _Pmax = maximumExplosionPressure;
            _beta = beta;
        }

        /// <summary>
        /// Инициализация вещества стандартными свойствами
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            // Pmax has a lower bound of 1 kPa. It is marked as affecting the result and is added
            // to the report.
            CDoubleProperty cPmax = new CDoubleProperty("Pmax", this, "_Pmax",
                displayName: categories.Properties.Resources.MaximumExplosionPressure,
                category: "01_Substance",
                format: "0.#",
                measureUnit: telrara.Properties.Resources.mukPa,
                minValue: 1,
                isAffectsTheResult: true);
            cPmax.isInReport =true;
            addProperty(cPmax);
            // C is hidden from the editor but still reported. Its field is overwritten on every
            // read of C, so a stored value never survives.
            CDoubleProperty cC = new CDoubleProperty("C", this, "_C",
                displayName: categories.Properties.Resources.StoichiometricConcentration,
                category: "01_Substance",
                format: "0.##",
                measureUnit: telrara.Properties.Resources.muPercentOfVolume,
                minValue: 0.001,
                isVisible: false,
                isAffectsTheResult: true);
            cC.isInReport = true;
            addProperty(cC);
            // Unlike Pmax and C, beta gets no minValue and no unit here.
            addProperty(new CDoubleProperty("beta", this, "_beta",
                displayName: categories.Properties.Resources.Coefficient_beta,
                category: "01_Substance",
                format: "0.#",
                isAffectsTheResult: true));
        }
        #endregion
        #region Реализация ICObject
        /// <summary>
        /// Получить имя объекта по умолчанию (если <see cref="IObject.Name"/> пустое)
        /// </summary>
        public override string getDefaultName()
        {
            return "CSingleGas";
        }

        #endregion
        #region Свойства
        /// <summary>
        /// Максимальное давление при взрыве.
        /// </summary>
        public double Pmax
        {
            get
            {
                UseProperty("Pmax");
                CheckProperty("Pmax");
                return _Pmax;
            }
            set
            {
                setPropertyValue("Pmax", value);
            }
        }
        /// <summary>
        /// Стехиометрическая концентрация
        /// </summary>
        public double C
        {
            get
            {

                UseProperty("C");
                // Derived from beta on every read, e.g. beta = 5 gives 100 / (1 + 24.2) ≈ 3.97 %
                // by volume, and beta = 0 gives 100. Reading beta also runs its
                // UseProperty/CheckProperty.
                _C = 100 / (1 + 4.84 * beta);
                return _C;
            }
        }

        /// <summary>
        /// Рассчетный коэффициент β
        /// </summary>
        public double beta
        {
            get
            {
                UseProperty("beta");
                CheckProperty("beta");
                return _beta;
            }
            set
            {
                setPropertyValue("beta", value);
                // _C is recomputed from the field rather than from value, so it follows whatever
                // setPropertyValue left in _beta.
                _C = 100 / (1 + 4.84 * _beta);
            }
        }

        #endregion
        #region Методы
        /// <summary>
        /// Расчет температурной поправки к молярному коэфициенту растворимости
        /// </summary>
        /// <param name="t">
        /// Температура в град.С
        /// </param>
        /// <returns>
        /// Температурная поправка к молярному коэфициенту растворимости
        /// </returns>
        public override double Z(double t)
        {
            UseProperty("Z");
            // The match is on the name after ToLower, so any other spelling or name goes to
            // base.Z. In this branch t is ignored and Z is always 1.
            if (SubstanceName.ToLower() == "водород") //специфика для водорода
            {
                _Z = 1;
            }
            else
            {
                // The result is cached in _Z in both branches before it is returned.
                _Z = base.Z(t);
            }
            return _Z;
        }
        #endregion
    }
}
