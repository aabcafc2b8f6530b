/*
 * Models a loading of liquefied gas. It accepts the same gas substances as the gas loading but
 * passes a full system volume instead of a pressure, and attaches its pipelines with the liquid
 * helpers rather than the gas ones. The order of steps is the same: check the substance, create
 * it, build and initialise the loading, then attach inbound and outbound pipelines.
 */
using categories.BaseClasses;
using categories.Objects;
using categories.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    public class McpLiquefiedGasLoading : McpExplosionLoading
    {
        internal override string Name => Resources.LiquefiedGasLoading;

        [Description("Объем сжиженного газа в аппарате (емкости), авария которого рассматривается, м³")]
        public double? ApparatusVolume { get; set; }

        [Description("Полный объем сжиженного газа в системе, учитываемый при определении категорий В1-В4, м³. Если не указан - принимается равным объему аппарата")]
        public double? FullVolume { get; set; }

        [Description("Температура, °C. Если не указана - принимается равной температуре помещения")]
        public double? Temperature { get; set; }

        [Description("Продолжительность поступления газа в помещение, с (используется при наличии аварийной вентиляции, если нет подводящих трубопроводов)")]
        public double? GasDiffusionTime { get; set; }

        [Description("Отводящие трубопроводы аппарата (обратный поток)")]
        public List<McpOutPipeline> OutPipelines { get; set; } = new List<McpOutPipeline>();

        internal override CLoading GetCategoriesObject()
        {
            ThrowExceptionIfNoSubstance();
            // Accepts the same two gas kinds as McpGasLoading; any other substance stops the build
            // with ProjectBuildException.
            if (!(BurnableSubstance is McpGas gas))
                throw new ProjectBuildException($"У нагрузки «{Name}» вещество должно быть газом (\"$type\": \"singleGas\" или \"mixtureGas\")");
            var substance = gas.CreateSubstance();
            // FullVolume and the other nullable inputs are passed through as null when absent.
            var loading = new CLiquefiedGasLoading(
                Name,
                substance,
                IsUsedAsFuel ?? false,
                ApparatusVolume,
                FullVolume,
                Temperature,
                GasDiffusionTime,
                GetPipelinesSwitchOffTime());
            loading.initialize();
            // Liquid attach helpers are used here even though the substance is a gas.
            foreach (var inPipeline in InPipelines)
                McpPipelines.AttachLiquidInPipeline(loading, inPipeline);
            foreach (var outPipeline in OutPipelines)
                McpPipelines.AttachLiquidOutPipeline(loading, outPipeline);
            return loading;
        }
    }
}
