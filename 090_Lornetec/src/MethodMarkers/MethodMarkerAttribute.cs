/*
 * Declares a data-free internal marker attribute for methods only, not inherited by overrides.
 */
#pragma warning disable recommended

using System;

namespace MethodMarkers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.Diagnostics.DebuggerNonUserCode]
    [AttributeUsage(
        AttributeTargets.Method,
        Inherited = false)]
    internal sealed class MethodMarkerAttribute : Attribute
    {
    }
}
