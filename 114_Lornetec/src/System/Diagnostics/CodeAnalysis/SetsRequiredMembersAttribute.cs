/*
 * Declares an empty marker attribute that only constructors may carry, hidden from editor
 * completion lists.
 */
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Constructor)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute
{
}
