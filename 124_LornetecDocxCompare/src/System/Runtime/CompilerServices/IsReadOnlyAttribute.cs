// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Internal copy of a compiler-recognised attribute so the compiler can emit it on a target
    /// that lacks it.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
