using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
#pragma warning disable CS1591 // Ignore "Missing XML comment for publicly visible type or member 'Type_or_Member'" for this file only

#if !INTERNAL_BUILD

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks the assembly so that it is not disassembled by ildasm.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute {
    }
}

#endif
