/*
 * Result for one room: the computed category, or a note on the missing data when the category
 * stays empty, plus the full path of the project file.
 */
namespace categories.ProjectBuilder;

/// <summary>
/// Результат расчета категории помещения по файлу проекта.
/// </summary>
public class McpProjectFileResult
{
	[System.ComponentModel.Description( "Рассчитанная категория помещения. Пустая, если для расчета не хватило данных — файл проекта при этом все равно создается" )]
	public string Category { get; set; }

	[System.ComponentModel.Description( "Чего не хватило для расчета категории (если категория не определена). Эти данные пользователь дополнит уже в программе" )]
	public string CalculationNote { get; set; }

	[System.ComponentModel.Description( "Полный путь к созданному файлу проекта FireCategories" )]
	public string FileName { get; set; }
}
