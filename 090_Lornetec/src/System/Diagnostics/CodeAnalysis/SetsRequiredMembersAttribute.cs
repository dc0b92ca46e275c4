/*
 * Defines the constructor attribute the C# compiler recognises for required members, hidden from
 * editors.
 */
namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Constructor)]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute;
