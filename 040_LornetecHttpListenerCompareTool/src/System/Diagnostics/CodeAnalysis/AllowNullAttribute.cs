/*
 * Declares the AllowNull nullable-analysis attribute under the full name by which the compiler
 * recognizes it.
 */
namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Usable only on fields, parameters and properties, and not inherited.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.AttributeUsage(global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property, Inherited = false)]
internal sealed class AllowNullAttribute : global::System.Attribute { }
