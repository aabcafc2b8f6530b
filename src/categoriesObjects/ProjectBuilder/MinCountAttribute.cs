using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace categories.ProjectBuilder;

/// <summary>
/// Атрибут проверки: коллекция должна содержать не меньше минимального числа элементов
/// (Required не требует ни одного элемента).
/// </summary>
public sealed class MinCountAttribute : ValidationAttribute
{
	private readonly int _minimum;

	public MinCountAttribute( int minimum )
	{
		_minimum = minimum;
	}

	public override bool IsValid( object? value )
	{
		// Null passes so that only Required decides whether the collection may be absent.
		if ( value is null )
			return true;

		// A value that is not an ICollection always fails; with MinCount(1) an empty list fails
		// too.
		return value is ICollection collection && collection.Count >= _minimum;
	}
}
