/*
 * Declared by name so the compiler can mark members that need a language feature consumers must
 * understand, such as required members.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class CompilerFeatureRequiredAttribute(string featureName)
    : Attribute
{}
