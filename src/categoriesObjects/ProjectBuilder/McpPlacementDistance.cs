/*
 * Input record that names two neighbouring placements by their Name values and gives the distance
 * between them in metres.
 */
namespace categories.ProjectBuilder;

/// <summary>
/// Расстояние между двумя соседними участками размещения горючей нагрузки.
/// </summary>
[System.ComponentModel.Description( "Расстояние между двумя соседними участками размещения горючей нагрузки" )]
public class McpPlacementDistance
{
	[System.ComponentModel.Description( "Наименование первого участка (значение Name одного из элементов Placements)" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Placement1 { get; set; }

	[System.ComponentModel.Description( "Наименование второго (соседнего) участка (значение Name одного из элементов Placements)" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Placement2 { get; set; }

	/// <summary>
	/// The lower bound double.Epsilon rejects zero and negative distances, so two placements cannot
	/// be given a distance of 0.
	/// </summary>
	[System.ComponentModel.Description( "Расстояние между участками, м" )]
	[System.ComponentModel.DataAnnotations.Range( double.Epsilon, double.MaxValue )]
	public double Distance { get; set; }
}
