/*
 * Declares the DoesNotReturn attribute, which the compiler matches by full name.
 */
namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// Valid on methods only, and not inherited.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
internal sealed class DoesNotReturnAttribute : global::System.Attribute { }
