/*
 * Empty, internal, sealed marker attribute declared in this assembly's Microsoft.CodeAnalysis
 * namespace.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
