#if !(NETCOREAPP || NETSTANDARD2_1_OR_GREATER)
using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the compiler can emit the attributes necessary for C# language updates.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute { }
}
#endif
