/*
 * Input model for a combustible liquid. The single and mixture variants map to CSingleLiquid and
 * CMixtureLiquid. Both pass every missing value as NaN, initialise the liquid, and then apply the
 * two spill-area values through SetOptional. The single variant also takes maximum explosion
 * pressure and beta.
 */
using categories.Objects;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    [Description("Горючая (легковоспламеняющаяся) жидкость")]
    public abstract class McpLiquid : McpSubstance
    {
        [Description("Молярная масса, кг/кмоль")]
        public double? MolarMass { get; set; }

        [Description("Нижний концентрационный предел распространения пламени, % об.")]
        public double? NKPR { get; set; }

        [Description("Температура вспышки, °C")]
        public double? FlashPoint { get; set; }

        [Description("Температура кипения, °C")]
        public double? BoilingPoint { get; set; }

        [Description("Плотность жидкости, кг/м³")]
        public double? LiquidDensity { get; set; }

        [Description("Удельная массовая скорость выгорания, кг/(м²·с)")]
        public double? MassBurningRate { get; set; }

        [Description("Константа уравнения Антуана A")]
        public double? AntoineA { get; set; }

        [Description("Константа уравнения Антуана B")]
        public double? AntoineB { get; set; }

        [Description("Константа уравнения Антуана Ca")]
        public double? AntoineCa { get; set; }

        [Description("Максимальное давление взрыва стехиометрической паровоздушной смеси, кПа (для индивидуального вещества)")]
        public double? MaximumExplosionPressure { get; set; }

        [Description("Стехиометрический коэффициент кислорода в реакции сгорания (бета, для индивидуального вещества)")]
        public double? Beta { get; set; }

        [Description("Площадь разлива 1 л жидкости в помещении, м²")]
        public double? SpecificSquareInRoom { get; set; }

        [Description("Площадь разлива 1 л жидкости на наружной установке, м²")]
        public double? SpecificSquareOutdoor { get; set; }

        /// <summary>
        /// Called by McpLiquidLoading once it has confirmed the substance is an McpLiquid.
        /// </summary>
        internal abstract CLiquid CreateSubstance();

        /// <summary>
        /// Applied after initialize in both subclasses.
        /// </summary>
        private protected void ApplyAdditionalProperties(CLiquid liquid)
        {
            SetOptional(liquid, "SpecificSquareInRoom", SpecificSquareInRoom);
            // The key string differs from the property name SpecificSquareOutdoor; keep it as
            // written when renaming either side.
            SetOptional(liquid, "SpecificSquareRoomOut", SpecificSquareOutdoor);
        }
    }

    [Description("Индивидуальное горючее вещество (жидкость), состоящее только из атомов C, H, O, N, Cl, Br, I, F — например, ацетон, этанол, бензол, толуол. Расчет по формуле А.1 СП 12 (через Pmax и бета)")]
    public class McpSingleLiquid : McpLiquid
    {
        /// <summary>
        /// Mass burning rate is a constructor argument here, unlike dust, where it is set
        /// afterwards as "psi".
        /// </summary>
        internal override CLiquid CreateSubstance()
        {
            var liquid = new CSingleLiquid(
                Name,
                LowerHeatingValue ?? double.NaN,
                CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN,
                MassBurningRate ?? double.NaN,
                MolarMass ?? double.NaN,
                NKPR ?? double.NaN,
                FlashPoint ?? double.NaN,
                BoilingPoint ?? double.NaN,
                LiquidDensity ?? double.NaN,
                AntoineA ?? double.NaN,
                AntoineB ?? double.NaN,
                AntoineCa ?? double.NaN,
                MaximumExplosionPressure ?? double.NaN,
                Beta ?? double.NaN
            );
            // Initialisation comes before the additional spill-area values are set.
            liquid.initialize();
            ApplyAdditionalProperties(liquid);
            return liquid;
        }
    }

    [Description("Жидкость — смесь веществ (например, бензин, керосин, нефть, дизельное топливо) или индивидуальное вещество, содержащее атомы, отличные от C, H, O, N, Cl, Br, I, F. Расчет по формуле А.2 СП 12 (через теплоту сгорания)")]
    public class McpMixtureLiquid : McpLiquid
    {
        /// <summary>
        /// MaximumExplosionPressure and Beta are ignored for mixtures even when they are given.
        /// </summary>
        internal override CLiquid CreateSubstance()
        {
            var liquid = new CMixtureLiquid(
                Name,
                LowerHeatingValue ?? double.NaN,
                CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN,
                MassBurningRate ?? double.NaN,
                MolarMass ?? double.NaN,
                NKPR ?? double.NaN,
                FlashPoint ?? double.NaN,
                BoilingPoint ?? double.NaN,
                LiquidDensity ?? double.NaN,
                AntoineA ?? double.NaN,
                AntoineB ?? double.NaN,
                AntoineCa ?? double.NaN
            );
            liquid.initialize();
            ApplyAdditionalProperties(liquid);
            return liquid;
        }
    }
}
