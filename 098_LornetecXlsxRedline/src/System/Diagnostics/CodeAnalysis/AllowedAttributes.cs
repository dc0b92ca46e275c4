using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

/// <summary>Indicates that a constructor sets all required members for the class.</summary>
/// <remarks>
/// This attribute instructs the compiler to treat all required members as assigned for all instance constructors of the marked type.
/// Apply this attribute to constructors that initialize all required members.
/// </remarks>
[AttributeUsage(AttributeTargets.Constructor)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute;

/// <summary>
/// Specifies that <see langword="null"/> is allowed as an input even if the
/// corresponding type disallows it.
/// </summary>
[AttributeUsage(
    AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
    Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class AllowNullAttribute : Attribute;

/// <summary>
/// Specifies that <see langword="null"/> is disallowed as an input even if the
/// corresponding type allows it.
/// </summary>
[AttributeUsage(
    AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
    Inherited = false)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class DisallowNullAttribute : Attribute;
