/*
 * Defines the constructor-only attribute under its framework namespace, hidden from editor
 * completion.
 */
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Constructor)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute { }
}
