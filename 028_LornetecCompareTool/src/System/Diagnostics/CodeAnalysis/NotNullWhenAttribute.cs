/*
 * Lets nullable analysis treat a parameter as non-null when the method returns ReturnValue.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
sealed class NotNullWhenAttribute(bool returnValue) : Attribute
{
	public bool ReturnValue => returnValue;
}
