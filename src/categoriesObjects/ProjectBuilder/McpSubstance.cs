/*
 * Abstract base for combustible substances in the tool input. The JsonDerivedType attributes let
 * System.Text.Json read and write the six subtypes by their discriminator strings. SetOptional
 * copies a nullable number into a named property of a categories object.
 */
using System.Text.Json.Serialization;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.ProjectBuilder;

/// <summary>
/// Горючее вещество.
/// </summary>
[JsonDerivedType( typeof( McpSolid ), "solid" )]
[JsonDerivedType( typeof( McpDust ), "dust" )]
[JsonDerivedType( typeof( McpSingleLiquid ), "singleLiquid" )]
[JsonDerivedType( typeof( McpMixtureLiquid ), "mixtureLiquid" )]
[JsonDerivedType( typeof( McpSingleGas ), "singleGas" )]
[JsonDerivedType( typeof( McpMixtureGas ), "mixtureGas" )]
public abstract class McpSubstance
{
	[System.ComponentModel.Description( "Наименование" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Name { get; set; }

	[System.ComponentModel.Description( "Низшая теплота сгорания, МДж/кг" )]
	public double? LowerHeatingValue { get; set; }

	[System.ComponentModel.Description( "Критическая плотность теплового потока, кВт/м²" )]
	public double? CriticalDensityOfTheIncidentRadiantFlux { get; set; }

	public bool? FromDatabase { get; set; }

	/// <summary>
	/// Присваивает именованное значение только когда оно задано и не равно NaN.
	/// </summary>
	internal static void SetOptional( IObject substance, string propertyName, double? value )
	{
		// Null and NaN are both skipped, so the object keeps its current value, and SetOptional(x,
		// "psi", null) changes nothing.
		if ( value.HasValue && !double.IsNaN( value.Value ) )
		{
			substance.setPropertyValue( propertyName, value.Value );
		}
	}
}
