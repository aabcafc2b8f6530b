/*
 * Turns a room given only by name and optional sizes into a full McpRoom, filling gaps from a
 * default CRoom. A missing height or one below 2 takes the default height, and the sizes go
 * through ProjectFileBuilder.NormalizeDimensions. A square that is then still missing or below 1
 * is replaced by the default square, and length and width are cleared.
 */
using categories.Objects;

namespace categories.ProjectBuilder;

/// <summary>
/// Помещение, заданное только наименованием и размерами (строка перечня или таблицы).
/// </summary>
public class McpRoomStub
{
	[System.ComponentModel.Description( "Наименование помещения - как в тексте, вместе с ведущим номером: отличить нумерацию списка от номера помещения нельзя, а потерять номер хуже, чем оставить лишний. Убирай только хвостовую запятую и примечания в скобках (\"(пожарная нагрузка по ТХ)\", \"(проект ОВ)\")" )]
	[System.ComponentModel.DataAnnotations.Required]
	public string Name { get; set; }

	[System.ComponentModel.Description( "Площадь, м² - только если она явно указана отдельным числом или колонкой таблицы. Число внутри наименования (\"узловая 125/1\", \"склад аптека 109\") - это номер помещения, а не площадь" )]
	public double? Square { get; set; }

	[System.ComponentModel.Description( "Длина, м - если в таблице есть такая колонка. Площадь по ней не вычисляй, сервер посчитает сам" )]
	public double? Length { get; set; }

	[System.ComponentModel.Description( "Ширина, м - если в таблице есть такая колонка" )]
	public double? Width { get; set; }

	[System.ComponentModel.Description( "Высота, м - только если она явно указана" )]
	public double? Height { get; set; }

	public McpRoom ToRoom()
	{
		// This fresh CRoom serves only as the source of the default height and square.
		var defaultRoom = new CRoom();
		var room = new McpRoom
		{
			Name = Name,
			Square = Square,
			Length = Length,
			Width = Width,
			Height = Height is >= 2.0 ? Height.Value : defaultRoom.Height
		};

		// Normalization runs before the square check, so the check sees any square
		// NormalizeDimensions sets.
		ProjectFileBuilder.NormalizeDimensions( room );

		// Без пригодной площади помещение получает площадь по умолчанию, а длина и ширина сбрасываются.
		if ( room.Square is null or < 1 )
		{
			room.Square = defaultRoom.Square;
			room.Length = null;
			room.Width = null;
		}

		return room;
	}
}
