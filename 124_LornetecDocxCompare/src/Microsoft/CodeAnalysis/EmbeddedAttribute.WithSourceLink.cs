namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Polyfill attribute allowing type forwarding of embedded attributes.
    /// </summary>
    /// <remarks>
    /// Source: https://github.com/dotnet/roslyn/blob/ece1c553f8086f5318bf3821d1daaa252b8d2473/src/Dependencies/SharedCollections/Embedded.cs.
    /// </remarks>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
