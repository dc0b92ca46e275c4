/*
 * Declares an empty sealed attribute that serves only as a marker.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// Lacking AttributeUsage, it applies once per element, any target.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
    }
}
