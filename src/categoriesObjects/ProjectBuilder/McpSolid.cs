namespace categories.ProjectBuilder;

/// <summary>
/// Твердое горючее вещество.
/// </summary>
public class McpSolid : McpSubstance
{
	/// <summary>
	/// Left null, psi is not set on the CSolid.
	/// </summary>
	[System.ComponentModel.Description( "Удельная массовая скорость выгорания, кг/(м²·с)" )]
	public double? MassBurningRate { get; set; }
}
