/*
 * Tells nullable analysis that the named members are non-null once the method or property returns.
 */
namespace System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage, DebuggerNonUserCode, AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
sealed class MemberNotNullAttribute : Attribute
{
	/// <summary>
	/// The single name is wrapped in a one-element array so Members always has one shape.
	/// </summary>
	public MemberNotNullAttribute(string member) => Members = [ member ];

	public MemberNotNullAttribute(params string[] members) => Members = members;

	public string[] Members { get; }
}
