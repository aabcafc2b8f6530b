/*
 * Models a loading of gas held in an apparatus. GetCategoriesObject checks the substance, requires
 * it to be an McpGas, and creates the calculation substance through CreateSubstance. It then
 * builds and initialises a CGasLoading and attaches the inbound and outbound pipelines through the
 * gas-specific helpers.
 */
using categories.BaseClasses;
using categories.Objects;
using categories.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    public class McpGasLoading : McpExplosionLoading
    {
        internal override string Name => Resources.GasLoading;

        [Description("Объем аппарата с газом, авария которого рассматривается, м³")]
        public double? ApparatusVolume { get; set; }

        [Description("Абсолютное давление газа в аппарате, кПа (не менее 101)")]
        public double? Pressure { get; set; }

        [Description("Температура газа, °C. Если не указана - принимается равной температуре помещения")]
        public double? Temperature { get; set; }

        [Description("Продолжительность поступления газа в помещение, с (используется при наличии аварийной вентиляции, если нет подводящих трубопроводов)")]
        public double? GasDiffusionTime { get; set; }

        [Description("Отводящие трубопроводы аппарата (обратный поток)")]
        public List<McpOutPipeline> OutPipelines { get; set; } = new List<McpOutPipeline>();

        internal override CLoading GetCategoriesObject()
        {
            ThrowExceptionIfNoSubstance();
            // A liquid, dust or solid substance is rejected here with a message naming the allowed
            // $type values.
            if (!(BurnableSubstance is McpGas gas))
                throw new ProjectBuildException($"У нагрузки «{Name}» вещество должно быть газом (\"$type\": \"singleGas\" или \"mixtureGas\")");
            var substance = gas.CreateSubstance();
            // Volume, pressure, temperature and diffusion time are passed through as nullable
            // values, so missing ones stay null rather than becoming NaN as they do in the
            // substance constructors.
            var loading = new CGasLoading(
                Name,
                substance,
                IsUsedAsFuel ?? false,
                ApparatusVolume,
                Pressure,
                Temperature,
                GasDiffusionTime,
                GetPipelinesSwitchOffTime());
            // Initialisation comes before attaching pipelines. Inbound pipelines are attached
            // before outbound ones.
            loading.initialize();
            foreach (var inPipeline in InPipelines)
                McpPipelines.AttachGasInPipeline(loading, inPipeline);
            foreach (var outPipeline in OutPipelines)
                McpPipelines.AttachGasOutPipeline(loading, outPipeline);
            return loading;
        }
    }
}
