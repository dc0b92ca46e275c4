/*
 * Holds the default nullable annotation flag the compiler applies to members inside the marked
 * method or type.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableContextAttribute : Attribute
{
	public NullableContextAttribute(byte flag) => Flag = flag;
}
