/*
 * Declared by full name so the compiler can recognize constructors that set all required members.
 */
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Constructor)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {}
}
