/*
 * Declares an empty internal marker attribute for fields, parameters and properties, not inherited
 * by overrides; only its presence can be detected.
 */
#pragma warning disable recommended

using System;

namespace MemberMarkers
{
    [System.Diagnostics.DebuggerNonUserCode]
    [AttributeUsage(
        AttributeTargets.Field |
        AttributeTargets.Parameter |
        AttributeTargets.Property,
        Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class MemberMarkerAttribute : Attribute
    {
    }
}
