/*
 * Inherits all behaviour from telraraFocusObjectExecutor and adds no members of its own.
 */
using telrara;
using telrara.Objects;
using telrara.Buses;
using telrara.Operations;
using telrara.Executors;
using categories.BaseClasses;

namespace categories.Executors
{
	public class FocusObjectExecutor:telraraFocusObjectExecutor
	{
	}
}
