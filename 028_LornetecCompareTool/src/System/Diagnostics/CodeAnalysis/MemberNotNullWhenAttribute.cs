/*
 * Tells nullable analysis that the named members are non-null only when the method or property
 * returns ReturnValue.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
sealed class MemberNotNullWhenAttribute : Attribute
{
	/// <summary>
	/// The single member is wrapped in a one-element array so both constructors fill Members the
	/// same way.
	/// </summary>
	public MemberNotNullWhenAttribute(bool returnValue, string member)
	{
		ReturnValue = returnValue;
		Members = [ member ];
	}

	public MemberNotNullWhenAttribute(bool returnValue, params string[] members)
	{
		ReturnValue = returnValue;
		Members = members;
	}

	public bool ReturnValue { get; }

	public string[] Members { get; }
}
