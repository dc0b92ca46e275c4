/*
 * Holds the nullable annotation flags the compiler emits on declarations, with one byte for each
 * type position.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableAttribute : Attribute
{
	/// <summary>
	/// A single flag is stored as a one-element array so NullableFlags is always an array.
	/// </summary>
	public NullableAttribute(byte flag) => NullableFlags = [ flag ];
	public NullableAttribute(byte[] flags) => NullableFlags = flags;
}
