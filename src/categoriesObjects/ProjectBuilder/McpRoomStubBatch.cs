using System.Collections.Generic;

namespace categories.ProjectBuilder;

/// <summary>
/// Набор помещений, заданных перечнем или таблицей, за один вызов инструмента.
/// </summary>
public class McpRoomStubBatch
{
	/// <summary>
	/// Required rejects a null list and MinCount(1) an empty one.
	/// </summary>
	[System.ComponentModel.Description( "Помещения: одно помещение - один элемент списка. Если вставлен нумерованный перечень или таблица, каждая его строка (кроме шапки таблицы) - отдельное помещение" )]
	[System.ComponentModel.DataAnnotations.Required]
	[MinCount( 1 )]
	public List<McpRoomStub> Rooms { get; set; } = new List<McpRoomStub>();
}
