namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Internal, so the compiler finds this type without exporting it.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Needed on netstandard2.0 for readonly structs and in parameters.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
    }
}
