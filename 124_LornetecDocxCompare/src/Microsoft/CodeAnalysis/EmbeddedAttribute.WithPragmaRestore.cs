#pragma warning restore IDE1006 // Naming Styles

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicate that a type should be embedded into the consuming
    /// assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
