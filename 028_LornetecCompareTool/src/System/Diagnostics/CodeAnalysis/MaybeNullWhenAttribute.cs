/*
 * Lets nullable analysis treat a parameter as possibly null when the method returns ReturnValue.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
sealed class MaybeNullWhenAttribute(bool returnValue) : Attribute
{
	public bool ReturnValue => returnValue;
}
