/*
 * Declares an empty internal marker attribute for fields, parameters and properties; holding no
 * data, it conveys only its presence.
 */
#pragma warning disable recommended

using System;

namespace FieldMarkers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.Diagnostics.DebuggerNonUserCode]
    [AttributeUsage(
        AttributeTargets.Field |
        AttributeTargets.Parameter |
        AttributeTargets.Property,
        Inherited = false)]
    internal sealed class FieldMarkerAttribute : Attribute
    {
    }
}
