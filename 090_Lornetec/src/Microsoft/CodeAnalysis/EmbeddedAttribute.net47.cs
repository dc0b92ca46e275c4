#if !NET6_0 && !NET5_0_OR_GREATER && NETSTANDARD2_0
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute;
}
#endif
