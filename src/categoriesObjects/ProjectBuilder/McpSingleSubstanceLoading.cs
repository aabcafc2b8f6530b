/*
 * Base for loadings tied to one combustible substance, adding the substance and fuel flag.
 * Subclasses get a guard that throws ObjectIsEmptyException when the substance is missing.
 */
using categories.BaseClasses;

namespace categories.ProjectBuilder;

/// <summary>
/// Горючая нагрузка, связанная с одним горючим веществом.
/// </summary>
public abstract class McpSingleSubstanceLoading : McpLoading
{
	[System.ComponentModel.Description( "Горючее вещество" )]
	[System.ComponentModel.DataAnnotations.Required]
	public McpSubstance BurnableSubstance { get; set; }

	[System.ComponentModel.Description( "Используется в качестве топлива" )]
	public bool? IsUsedAsFuel { get; set; }

	protected void ThrowExceptionIfNoSubstance()
	{
		if ( BurnableSubstance is null )
		{
			throw new ObjectIsEmptyException( "У горючей нагрузки не задано горючее вещество" );
		}
	}
}
