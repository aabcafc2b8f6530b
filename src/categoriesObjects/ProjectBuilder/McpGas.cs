/*
 * Input model for a combustible gas, used by both gas and liquefied-gas loadings. The two concrete
 * kinds map to different calculation classes. CSingleGas also takes maximum explosion pressure and
 * beta, while CMixtureGas does not. Each CreateSubstance passes every missing value as NaN,
 * initialises the gas, and then applies the two spill-area values through SetOptional.
 */
using categories.BaseClasses;
using categories.Objects;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    [Description("Горючий газ (для газовой и сжиженно-газовой нагрузки)")]
    public abstract class McpGas : McpSubstance
    {
        [Description("Молярная масса, кг/кмоль")]
        public double? MolarMass { get; set; }

        [Description("Нижний концентрационный предел распространения пламени, % об.")]
        public double? NKPR { get; set; }

        [Description("Максимальное давление взрыва стехиометрической газовоздушной смеси, кПа (для индивидуального вещества)")]
        public double? MaximumExplosionPressure { get; set; }

        [Description("Стехиометрический коэффициент кислорода в реакции сгорания (бета, для индивидуального вещества)")]
        public double? Beta { get; set; }

        [Description("Температура кипения сжиженного газа, °C (только для сжиженного газа)")]
        public double? BoilingPoint { get; set; }

        [Description("Плотность сжиженного газа, кг/м³ (только для сжиженного газа)")]
        public double? LiquefiedGasDensity { get; set; }

        [Description("Молярная теплота испарения, Дж/моль (только для сжиженного газа)")]
        public double? MolarHeatOfVaporization { get; set; }

        [Description("Площадь разлива 1 л сжиженного газа в помещении, м² (только для сжиженного газа)")]
        public double? LiquefiedGasSpecificSquareInRoom { get; set; }

        [Description("Площадь разлива 1 л сжиженного газа на наружной установке, м² (только для сжиженного газа)")]
        public double? LiquefiedGasSpecificSquareOutdoor { get; set; }

        /// <summary>
        /// Called by McpGasLoading and McpLiquefiedGasLoading after they confirm the substance is
        /// an McpGas.
        /// </summary>
        internal abstract CGas CreateSubstance();

        /// <summary>
        /// Runs after initialize in both subclasses, so these two values are set on an already
        /// initialised object.
        /// </summary>
        private protected void ApplyAdditionalProperties(CGas gas)
        {
            // The key strings differ from this class's property names; keep them as written when
            // renaming either side.
            SetOptional(gas, "SUG_SpecificSquareInRoom", LiquefiedGasSpecificSquareInRoom);
            SetOptional(gas, "SUG_SpecificSquareRoomOut", LiquefiedGasSpecificSquareOutdoor);
        }
    }

    [Description("Индивидуальный горючий газ, состоящий только из атомов C, H, O, N, Cl, Br, I, F — например, метан, пропан, бутан, водород, аммиак. Расчет по формуле А.1 СП 12 (через Pmax и бета)")]
    public class McpSingleGas : McpGas
    {
        /// <summary>
        /// Feeds MaximumExplosionPressure and Beta, which the mixture variant does not use.
        /// </summary>
        internal override CGas CreateSubstance()
        {
            var gas = new CSingleGas(
                Name,
                LowerHeatingValue ?? double.NaN,
                CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN,
                MolarMass ?? double.NaN,
                NKPR ?? double.NaN,
                MaximumExplosionPressure ?? double.NaN,
                Beta ?? double.NaN,
                BoilingPoint ?? double.NaN,
                LiquefiedGasDensity ?? double.NaN,
                MolarHeatOfVaporization ?? double.NaN
            );
            // Initialisation comes before the additional properties, matching the order in the
            // mixture variant.
            gas.initialize();
            ApplyAdditionalProperties(gas);
            return gas;
        }
    }

    [Description("Горючий газ — смесь веществ (например, природный газ, коксовый газ, биогаз) или индивидуальное вещество, содержащее атомы, отличные от C, H, O, N, Cl, Br, I, F. Расчет по формуле А.2 СП 12 (через теплоту сгорания)")]
    public class McpMixtureGas : McpGas
    {
        /// <summary>
        /// MaximumExplosionPressure and Beta are ignored here even if they are given in the input.
        /// </summary>
        internal override CGas CreateSubstance()
        {
            var gas = new CMixtureGas(
                Name,
                LowerHeatingValue ?? double.NaN,
                CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN,
                MolarMass ?? double.NaN,
                NKPR ?? double.NaN,
                BoilingPoint ?? double.NaN,
                LiquefiedGasDensity ?? double.NaN,
                MolarHeatOfVaporization ?? double.NaN
            );
            gas.initialize();
            ApplyAdditionalProperties(gas);
            return gas;
        }
    }
}
