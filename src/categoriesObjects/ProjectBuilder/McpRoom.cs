/*
 * Holds one room of the MCP tool input, with validation attributes and field descriptions, and
 * converts it to a CRoom. GetCategoriesObject reads only the name, square, length and height. It
 * does not use the placements, the width or the distances.
 */
using System.Collections.Generic;
using categories.Objects;

namespace categories.ProjectBuilder;

/// <summary>
/// Помещение с участками размещения горючей нагрузки — входные данные инструмента MCP
/// (Model Context Protocol) для создания файла проекта FireCategories.
/// </summary>
public class McpRoom
{
	[System.ComponentModel.Description( "Наименование" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Name { get; set; }

	/// <summary>
	/// The lower bound requires at least 1 m², and a null Square is not checked by Range.
	/// </summary>
	[System.ComponentModel.Description( "Площадь, м². Если известны длина и ширина, это поле не заполняй - площадь посчитает сервер" )]
	[System.ComponentModel.DataAnnotations.Range( 1, int.MaxValue )]
	public double? Square { get; set; }

	[System.ComponentModel.Description( "Длина, м" )]
	public double? Length { get; set; }

	[System.ComponentModel.Description( "Ширина, м" )]
	public double? Width { get; set; }

	[System.ComponentModel.Description( "Высота, м" )]
	[System.ComponentModel.DataAnnotations.Required]
	[System.ComponentModel.DataAnnotations.Range( 2, int.MaxValue )]
	public double Height { get; set; }

	[System.ComponentModel.Description( "Участки размещения горючей нагрузки (стеллажи, места размещения оборудования и т.п.)" )]
	[System.ComponentModel.DataAnnotations.Required]
	[MinCount( 1 )]
	public List<McpPlacement> Placements { get; set; } = new List<McpPlacement>();

	[System.ComponentModel.Description( "Расстояния между соседними участками размещения горючей нагрузки, м. Заполняется, только если сервер сообщил, что расстояния не указаны. " + "Не требуется указывать расстояния между всеми парами участков: достаточно, чтобы у каждого участка было указано хотя бы одно расстояние до ближайшего соседнего участка." )]
	public List<McpPlacementDistance> PlacementDistances { get; set; } = new List<McpPlacementDistance>();

	internal CRoom GetCategoriesObject()
	{
		// A missing square is passed as 0.0.
		var room = new CRoom(
			Name, Square ?? 0.0, double.NaN, Height );
		room.initialize();

		// Lifted comparisons with a null Length or Square are false, so the length is set only
		// when 1 ≤ Length ≤ Square. Length 5 with Square 20 sets 5, while Length 30 with Square 20
		// leaves the CRoom default.
		if ( Length >= 1 && Length <= Square )
			room.Length = Length.Value;

		return room;
	}
}
