/*
 * Compiler-recognized marker placed on types and members declared with the required keyword;
 * declaring it here lets that keyword compile.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class RequiredMemberAttribute : Attribute
{}
