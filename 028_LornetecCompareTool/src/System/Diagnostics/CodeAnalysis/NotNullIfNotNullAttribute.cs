/*
 * Marks a return value, property or parameter as non-null whenever the parameter named by
 * ParameterName is non-null.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Parameter, Inherited = false, AllowMultiple = true)]
sealed class NotNullIfNotNullAttribute(string parameterName) : Attribute
{
	public string ParameterName { get; } = parameterName;
}
