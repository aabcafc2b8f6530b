/*
 * Plain data for one outbound pipeline, read by the McpPipelines out-pipeline helpers. Unlike an
 * inbound pipeline, it has no flow or switch-off time.
 */
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    [Description("Отводящий трубопровод аппарата (обратный поток)")]
    public class McpOutPipeline
    {
        [Description("Наименование (необязательно)")]
        public string Name { get; set; }

        [Description("Внутренний диаметр, м")]
        public double? InnerDiameter { get; set; }

        [Description("Длина, м")]
        public double? Length { get; set; }

        /// <summary>
        /// Given in absolute kPa. When omitted, the pressure in the apparatus is used instead.
        /// </summary>
        [Description("Абсолютное давление газа в трубопроводе, кПа (только для газовой нагрузки; если не указано - принимается равным давлению в аппарате)")]
        public double? Pressure { get; set; }
    }
}
