/*
 * Converts a solid combustible loading into a CSolidLoading that holds a new CSolid built from the
 * loading's substance.
 */
using categories.Objects;
using categories.Properties;

namespace categories.ProjectBuilder;

/// <summary>
/// Горючая нагрузка твердого горючего вещества.
/// </summary>
public class McpSolidLoading : McpSingleSubstanceLoading
{
	internal override string Name => Resources.SolidLoading;

	[System.ComponentModel.Description( "Масса, кг" )]
	[System.ComponentModel.DataAnnotations.Required]
	[System.ComponentModel.DataAnnotations.Range( double.Epsilon, double.MaxValue )]
	public double? Mass { get; set; }

	internal override CLoading GetCategoriesObject()
	{
		// The guard runs first because BurnableSubstance is dereferenced right after it.
		ThrowExceptionIfNoSubstance();
		var substance = new CSolid
			(
			BurnableSubstance.Name,
			BurnableSubstance.LowerHeatingValue ?? double.NaN,
			BurnableSubstance.CriticalDensityOfTheIncidentRadiantFlux ?? double.NaN
			);
		substance.initialize();

		// Необязательные параметры заполняются, только если они заданы.
		if ( BurnableSubstance is McpSolid solid )
			McpSubstance.SetOptional( substance, "psi", solid.MassBurningRate );

		// A missing fuel flag becomes false and a missing mass 0.0, while a missing heat value or
		// critical flux was already passed to CSolid as NaN.
		var loading = new CSolidLoading( Name, substance, IsUsedAsFuel ?? false, Mass ?? 0.0 );
		loading.initialize();

		return loading;
	}
}
