/*
 * Holds a string that debuggers show as this object's display text.
 */
using System.Diagnostics;

namespace MelraBex
{
	[DebuggerDisplay("{value}")]
	internal class DebugInfo
	{
		string value;
		public DebugInfo (string value)
		{
			this.value = value;
		}
	}
}
