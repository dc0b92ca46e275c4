/*
 * Declares the DisallowNull nullable-analysis attribute under the full name by which the compiler
 * recognizes it.
 */
namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Limited to fields, parameters and properties; Inherited is false, so derived members do not pick
/// it up.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.AttributeUsage(global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property, Inherited = false)]
internal sealed class DisallowNullAttribute : global::System.Attribute { }
