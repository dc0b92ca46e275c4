#if !(NETCOREAPP || NETSTANDARD2_1_OR_GREATER)

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute is used to represent the 'readonly' modifier as an attribute for types that are not 'struct's.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
#endif
