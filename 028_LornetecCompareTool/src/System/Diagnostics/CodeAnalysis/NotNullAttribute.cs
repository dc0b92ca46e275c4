/*
 * Marks a parameter, field, property or return value as non-null after the call, even when its
 * type allows null.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
#pragma warning disable CA1019 // compiler magic attribute
sealed class NotNullAttribute() : Attribute;
#pragma warning restore CA1019
