namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Internal, so the compiler finds this type without exporting it.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

#if !NET // polyfill: net10.0 has it (System.Runtime.CompilerServices.IsReadOnlyAttribute)
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Needed on netstandard2.0 for readonly structs and in parameters.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
    }
}
#endif
