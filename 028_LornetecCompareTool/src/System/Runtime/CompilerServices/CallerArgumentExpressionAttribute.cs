/*
 * The compiler recognizes this attribute by name: a string parameter marked with it receives the
 * source text of the argument passed for the named parameter.
 */
#pragma warning disable CS1591
namespace System.Runtime.CompilerServices;

using System;

[AttributeUsage(AttributeTargets.Parameter)]
internal sealed class CallerArgumentExpressionAttribute : Attribute
{
	public CallerArgumentExpressionAttribute(string parameterName) =>
		ParameterName = parameterName;
	public string ParameterName { get; }
}
