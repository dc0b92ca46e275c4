using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Suppress decompilation of this assembly
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute { }
}
