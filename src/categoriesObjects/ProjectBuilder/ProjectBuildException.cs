using System;

namespace categories.ProjectBuilder;

/// <summary>
/// Ошибка, сообщающая пользователю о нарушении требований к проекту помещения.
/// </summary>
public class ProjectBuildException : Exception
{
	/// <summary>
	/// Only a message is kept; no constructor takes an inner exception.
	/// </summary>
	public ProjectBuildException( string message ) : base( message )
	{
	}
}
