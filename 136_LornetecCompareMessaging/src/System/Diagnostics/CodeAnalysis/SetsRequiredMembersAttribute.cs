using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>Specifies that this constructor sets all required members for the current type, and callers do not need to set any required members themselves.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Constructor)]
	public sealed class SetsRequiredMembersAttribute : Attribute
	{
	}
}
