/*
 * Shared base for loadings that can be fed by inbound pipelines. It resolves one switch-off time
 * that applies to all of those pipelines.
 */
using categories.BaseClasses;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    public abstract class McpExplosionLoading : McpSingleSubstanceLoading
    {
        [Description("Время отключения трубопроводов при аварии, с. Обязательно при наличии подводящих трубопроводов: 300 - ручное отключение, 120 - автоматическое отключение")]
        public double? PipelinesSwitchOffTime { get; set; }

        /// <summary>
        /// The loading's own value wins. Otherwise the first pipeline that has a SwitchOffTime
        /// supplies it: pipelines with null, 120 and 300 give 120. With no value anywhere, or a
        /// null list, the result is null.
        /// </summary>
        internal double? GetPipelinesSwitchOffTime() =>
            PipelinesSwitchOffTime ??
            InPipelines?.Select(pipeline => pipeline.SwitchOffTime).FirstOrDefault(time => time.HasValue);

        /// <summary>
        /// Starts empty, so a loading without pipelines needs no entry in the JSON.
        /// </summary>
        [Description("Подводящие трубопроводы аппарата (питающие по прямому потоку)")]
        public List<McpInPipeline> InPipelines { get; set; } = new List<McpInPipeline>();
    }
}
