#pragma warning restore IDE1006 // Naming Styles

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Reserved to be used by the compiler for tracking metadata.
    /// This attribute should not be used by developers in source code.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
