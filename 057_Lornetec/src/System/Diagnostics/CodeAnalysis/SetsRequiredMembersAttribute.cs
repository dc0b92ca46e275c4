using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

/// <summary>Indicates that a constructor sets all required members for the containing type.</summary>
[AttributeUsage(AttributeTargets.Constructor)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute
{
}
