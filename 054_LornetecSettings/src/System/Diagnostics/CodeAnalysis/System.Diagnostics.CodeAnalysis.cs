/*
 * Declares the attribute that tells the C# compiler a constructor sets every required member.
 */
namespace System.Diagnostics.CodeAnalysis
{
	[AttributeUsage(AttributeTargets.Constructor), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class SetsRequiredMembersAttribute : Attribute;
}
