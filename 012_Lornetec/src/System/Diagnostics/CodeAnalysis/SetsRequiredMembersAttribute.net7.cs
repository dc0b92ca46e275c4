#if !NET7_0_OR_GREATER
#pragma warning disable IDE0130
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Specifies that this constructor sets all required members for the current type,
/// and callers do not need to set any required members themselves.
/// </summary>
/// <remarks>
/// This is provided for compatibility in projects targeting TargetFrameworks before .NET 7.
/// </remarks>
[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute
{
}
#endif
