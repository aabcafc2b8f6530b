/*
 * Models dust as a solid substance with an added lower concentration limit, and turns a dust
 * loading into a CDustLoading. The builder checks the substance, builds and initialises a CDust,
 * sets the optional "psi" value from the mass burning rate, creates and initialises the loading
 * with the resolved pipeline switch-off time, then attaches each inbound pipeline.
 */
using categories.BaseClasses;
using categories.Objects;
using categories.Properties;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace categories.ProjectBuilder
{
    public class McpDust : McpSolid
    {
        [Description("Нижний концентрационный предел воспламенения, г/м³")]
        public double? NKPV { get; set; }
    }

    public class McpDustLoading : McpExplosionLoading
    {
        internal override string Name => Resources.DustLoading;

        internal override CLoading GetCategoriesObject()
        {
            ThrowExceptionIfNoSubstance();
            var dust = BurnableSubstance as McpDust;
            // Missing numeric inputs reach CDust as NaN rather than null.
            var substance = new CDust(
                dust.Name,
                dust.LowerHeatingValue ?? double.NaN,
                dust.CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN,
                dust.NKPV ?? double.NaN);
            // The substance is initialised before the optional "psi" value is applied, the same
            // order used for gases and liquids.
            substance.initialize();
            // Mass burning rate goes through SetOptional here, whereas liquids pass it to their
            // constructor.
            McpSubstance.SetOptional(substance, "psi", dust.MassBurningRate);
            var loading = new CDustLoading(Name, substance, IsUsedAsFuel ?? false, GetPipelinesSwitchOffTime());
            // The loading is initialised before any pipeline is attached to it.
            loading.initialize();
            foreach (var pipeline in InPipelines)
                McpPipelines.AttachDustInPipeline(loading, pipeline);
            return loading;
        }
    }
}
