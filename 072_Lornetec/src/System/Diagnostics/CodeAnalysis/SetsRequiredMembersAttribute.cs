/*
 * Attribute the C# compiler recognizes on constructors that set all required members; it is hidden
 * from editor completion.
 */
using System;
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Constructor)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute
{
    public SetsRequiredMembersAttribute()
    {
    }
}
