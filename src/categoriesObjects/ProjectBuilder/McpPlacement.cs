/*
 * Describes one storage or equipment site of a room with its combustible loadings, with validation
 * attributes for the tool input, and converts the site's own name and sizes into a CPlacement.
 */
using System.Collections.Generic;
using categories.Objects;

namespace categories.ProjectBuilder;

/// <summary>
/// Участок размещения веществ и материалов (стеллаж, место размещения оборудования)
/// с его горючими нагрузками.
/// </summary>
public class McpPlacement
{
	[System.ComponentModel.Description( "Наименование (уникальное в пределах помещения)" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Name { get; set; }

	[System.ComponentModel.Description( "Площадь размещения горючей нагрузки, м². Если она не названа отдельно, это поле не заполняй - сервер примет ее равной площади помещения" )]
	[System.ComponentModel.DataAnnotations.Range( double.Epsilon, double.MaxValue )]
	public double? Square { get; set; }

	[System.ComponentModel.Description( "Максимальная высота горючей нагрузки, м" )]
	public double? Height { get; set; }

	[System.ComponentModel.Description( "Горючие нагрузки участка: отдельная нагрузка на каждый горючий материал" )]
	[System.ComponentModel.DataAnnotations.Required]
	[MinCount( 1 )]
	public List<McpLoading> Loadings { get; set; } = new List<McpLoading>();

	/// <summary>
	/// Builds only the placement itself, and the entries of Loadings are not converted or attached
	/// by this method.
	/// </summary>
	internal CPlacement GetCategoriesObject()
	{
		// A missing area becomes 0.0 and a missing height NaN, so Square null with Height 1.5
		// gives CPlacement(Name, 0.0, 1.5).
		var placement = new CPlacement
			(
			Name,
			Square ?? 0.0,
			Height ?? double.NaN
			);
		placement.initialize();

		return placement;
	}
}
