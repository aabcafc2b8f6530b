/*
 * Models a loading of liquid held in an apparatus. GetCategoriesObject checks the substance,
 * requires it to be an McpLiquid, and builds and initialises a CLiquidLoading. It then attaches
 * inbound and outbound pipelines and builds each evaporation surface as a child of the loading.
 */
using categories.BaseClasses;
using categories.Objects;
using categories.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    public class McpLiquidLoading : McpExplosionLoading
    {
        internal override string Name => Resources.LiquidLoading;

        [Description("Объем аппарата (емкости) с жидкостью, авария которого рассматривается, м³")]
        public double? ApparatusVolume { get; set; }

        [Description("Полный объем жидкости в системе, учитываемый при определении категорий В1-В4, м³. Если не указан - принимается равным объему аппарата")]
        public double? FullVolume { get; set; }

        [Description("Температура жидкости, °C. Если не указана - принимается равной температуре помещения")]
        public double? Temperature { get; set; }

        [Description("Отводящие трубопроводы аппарата (обратный поток)")]
        public List<McpOutPipeline> OutPipelines { get; set; } = new List<McpOutPipeline>();

        [Description("Поверхности испарения жидкости (открытые емкости, ванны и т.п.)")]
        public List<McpEvaporationSurface> EvaporationSurfaces { get; set; } = new List<McpEvaporationSurface>();

        internal override CLoading GetCategoriesObject()
        {
            ThrowExceptionIfNoSubstance();
            // A gas, dust or solid substance is rejected with a message naming the allowed $type
            // values.
            if (!(BurnableSubstance is McpLiquid liquid))
                throw new ProjectBuildException($"У нагрузки «{Name}» вещество должно быть жидкостью (\"$type\": \"singleLiquid\" или \"mixtureLiquid\")");
            var substance = liquid.CreateSubstance();
            // Unlike the gas loadings, no diffusion time is passed. Missing volumes and
            // temperature stay null.
            var loading = new CLiquidLoading(
                Name,
                substance,
                IsUsedAsFuel ?? false,
                ApparatusVolume,
                FullVolume,
                Temperature,
                GetPipelinesSwitchOffTime());
            // The loading must exist and be initialised before pipelines and surfaces are attached
            // to it.
            loading.initialize();
            foreach (var inPipeline in InPipelines)
                McpPipelines.AttachLiquidInPipeline(loading, inPipeline);
            foreach (var outPipeline in OutPipelines)
                McpPipelines.AttachLiquidOutPipeline(loading, outPipeline);
            // Each surface is given this loading's Name for its error messages. A surface missing
            // its area or mass aborts the whole build with ProjectBuildException.
            foreach (var surface in EvaporationSurfaces)
                surface.GetCategoriesObject(Name).setParent(loading);
            return loading;
        }
    }
}
