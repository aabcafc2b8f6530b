using System.Collections.Generic;

namespace categories.ProjectBuilder;

/// <summary>
/// Набор помещений для расчета за один вызов инструмента.
/// </summary>
public class McpRoomBatch
{
	/// <summary>
	/// Required rejects a null list and MinCount(1) an empty one.
	/// </summary>
	[System.ComponentModel.Description( "Помещения: одно помещение - один элемент списка. Если описана таблица, каждая ее строка (кроме шапки) - отдельное помещение" )]
	[System.ComponentModel.DataAnnotations.Required]
	[MinCount( 1 )]
	public List<McpRoom> Rooms { get; set; } = new List<McpRoom>();
}
