/*
 * Plain data for one pipeline feeding an apparatus. The McpPipelines attach helpers read it, and
 * GetPipelinesSwitchOffTime reads its SwitchOffTime.
 */
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    [Description("Подводящий трубопровод аппарата (питающий по прямому потоку)")]
    public class McpInPipeline
    {
        [Description("Наименование (необязательно)")]
        public string Name { get; set; }

        [Description("Внутренний диаметр, м")]
        public double? InnerDiameter { get; set; }

        [Description("Длина, м")]
        public double? Length { get; set; }

        /// <summary>
        /// The units depend on the loading kind that owns the pipeline: m³/s for liquid and gas,
        /// kg/s for dust.
        /// </summary>
        [Description("Расход: для жидкости и газа - м³/с, для пыли - кг/с. Для газового трубопровода можно не указывать - расход будет рассчитан по давлению и диаметру")]
        public double? Flow { get; set; }

        [Description("Абсолютное давление газа в трубопроводе, кПа (только для газовой нагрузки; если не указано - принимается равным давлению в аппарате)")]
        public double? Pressure { get; set; }

        /// <summary>
        /// Used only when the loading's own value is null, and only from the first pipeline in the
        /// list that has one.
        /// </summary>
        [Description("Время отключения трубопровода при аварии, с. Указывать его следует у нагрузки (PipelinesSwitchOffTime); здесь принимается, только если там не указано")]
        public double? SwitchOffTime { get; set; }
    }
}
